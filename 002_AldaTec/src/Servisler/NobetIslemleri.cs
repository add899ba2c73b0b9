/*
 * Keeps the active store's duty places and duty rows consistent. Each place has a per-day need and
 * a KayitNo display order that is renumbered to 1..n after a delete or a sort. Rows are keyed by
 * day, place and Sira. Ata reuses an empty row before appending a new one, and the cleanup methods
 * drop rows by lock flag or by references that no longer resolve.
 */
namespace AldaTec.Servisler;

using AldaTec.Veri;

/// <summary>Nöbet işlemleri — nöbet yerleri, günlük ihtiyaç, atama, kilit
/// ve temizleme.</summary>
public static class NobetIslemleri
{
    private static VeriDeposu D => VeriDeposu.Aktif;
    /// <summary>
    /// The configured day count is clamped to 1..Sabitler.GunSayisi, so a setting of 0 still counts
    /// as one day, and days past the limit are ignored by every per-day loop here.
    /// </summary>
    private static int AktifGun => Math.Clamp(D.Ayarlar.GunSayisi, 1, Sabitler.GunSayisi);
    /// <summary>
    /// A culture-aware, case-insensitive comparer, so names sort by Turkish alphabet rules rather
    /// than by raw character codes.
    /// </summary>
    private static readonly StringComparer TurkceKarsilastirici =
        StringComparer.Create(System.Globalization.CultureInfo.GetCultureInfo("tr-TR"), true);

    // === NÖBET YERİ LİSTESİ ====================================================

    /// <summary>Yeni nöbet yeri ekler — günlük ihtiyaç sayısı her etkin güne
    /// yazılır.</summary>
    public static NobetYeri NobetYeriEkle(string adi, string kisaAdi = "", int binaNo = 0,
                                          int gunlukIhtiyac = 1)
    {
        int no = KayitYardimcisi.YeniNobetYeriNo();
        // KayitNo is the current count plus one, which places the new place at the end of the
        // display order.
        var yer = new NobetYeri
        {
            ProgramNo = Uygulama.AktifProgramNo, No = no, KayitNo = D.NobetYeriSayisi + 1,
            Adi = adi.Trim(), KisaAdi = kisaAdi.Trim(), BinaNo = binaNo,
        };
        // A negative need is stored as 0, and only days 1..AktifGun receive a value.
        for (int g = 1; g <= AktifGun; g++) yer.GunlukIhtiyac[g] = Math.Max(0, gunlukIhtiyac);
        return D.TumNobetYerleri[no] = yer;
    }

    public static void NobetYeriSil(int yerNo)
    {
        // Rows and teachers' closed-place entries for this place are removed before the place
        // itself. The remaining places are then renumbered in their old order, so KayitNo 1, 2, 4
        // becomes 1, 2, 3.
        D.TumNobetler.RemoveAll(n => n.NobetYeriNo == yerNo);
        foreach (var ogretmen in D.TumOgretmenler.Values) ogretmen.NobetKapaliYerler.Remove(yerNo);
        D.TumNobetYerleri.Remove(yerNo);
        int kayit = 1;
        foreach (var yer in D.TumNobetYerleri.Values.OrderBy(y => y.KayitNo).ToList())
            yer.KayitNo = kayit++;
    }

    public static void NobetYerleriniAlfabetikSirala()
    {
        int kayit = 1;
        // KayitNo is rewritten to follow alphabetical name order; the ToList snapshot is taken
        // before any renumbering.
        foreach (var y in D.TumNobetYerleri.Values.OrderBy(y => y.Adi, TurkceKarsilastirici).ToList())
            y.KayitNo = kayit++;
    }

    public static int HaftalikIhtiyac(NobetYeri yer)
    {
        int t = 0;
        // Negative daily needs count as zero, so needs of 2, -1 and 1 give a weekly total of 3.
        for (int g = 1; g <= AktifGun; g++) t += Math.Max(0, yer.GunlukIhtiyac[g]);
        return t;
    }

    public static int ToplamIhtiyac() => D.TumNobetYerleri.Values.Sum(HaftalikIhtiyac);

    // === ATAMA =================================================================

    public static List<Nobet> Hucre(int gun, int yerNo)
        => D.TumNobetler.Where(n => n.Gun == gun && n.NobetYeriNo == yerNo).OrderBy(n => n.Sira).ToList();

    public static List<Nobet> OgretmeninNobetleri(int ogretmenNo)
        => D.TumNobetler.Where(n => n.OgretmenNo == ogretmenNo).OrderBy(n => n.Gun).ThenBy(n => n.NobetYeriNo).ToList();

    public static int NobetSayisi(int ogretmenNo) => D.TumNobetler.Count(n => n.OgretmenNo == ogretmenNo);
    public static bool GunundeNobetVarMi(int ogretmenNo, int gun) => D.TumNobetler.Any(n => n.Gun == gun && n.OgretmenNo == ogretmenNo);

    /// <summary>Öğretmeni hücreye yerleştirir — aynı hücrede zaten varsa hiç
    /// eklemez; boş satır açıksa onu doldurur, değilse yeni satır.</summary>
    public static Nobet? Ata(int gun, int yerNo, int ogretmenNo, bool kilitli = false)
    {
        // Null covers three cases: unknown teacher, unknown place, or teacher already in the cell.
        if (D.OgretmenIle(ogretmenNo) == null || D.NobetYeriIle(yerNo) == null) return null;
        var hucre = Hucre(gun, yerNo);
        if (hucre.Any(n => n.OgretmenNo == ogretmenNo)) return null;
        var bos = hucre.FirstOrDefault(n => n.OgretmenNo == 0);
        // An empty row (OgretmenNo 0) keeps its Sira and only receives the teacher and lock flag.
        if (bos != null) { bos.OgretmenNo = ogretmenNo; bos.Kilitli = kilitli; return bos; }
        // Sira is the current maximum plus one, so gaps are not refilled: rows with Sira 1 and 3
        // give a new Sira of 4.
        var yeni = new Nobet
        {
            ProgramNo = Uygulama.AktifProgramNo, Gun = gun, NobetYeriNo = yerNo,
            Sira = hucre.Count == 0 ? 1 : hucre.Max(n => n.Sira) + 1,
            OgretmenNo = ogretmenNo, Kilitli = kilitli,
        };
        D.TumNobetler.Add(yeni);
        return yeni;
    }

    /// <summary>
    /// The remaining rows are not renumbered, which leaves a gap in Sira.
    /// </summary>
    public static void Kaldir(int gun, int yerNo, int sira)
        => D.TumNobetler.RemoveAll(n => n.Gun == gun && n.NobetYeriNo == yerNo && n.Sira == sira);

    public static void KilidiDegistir(int gun, int yerNo, int sira)
    {
        var n = D.TumNobetler.FirstOrDefault(x => x.Gun == gun && x.NobetYeriNo == yerNo && x.Sira == sira);
        if (n != null) n.Kilitli = !n.Kilitli;
    }

    // === TEMİZLİK ==============================================================

    /// <summary>Nöbet satırlarını siler; kilitliKoru ise kilitli satırlar
    /// kalır — silinen satır sayısı.</summary>
    public static int Temizle(bool kilitliKoru = false)
    {
        int once = D.TumNobetler.Count;
        // When kilitliKoru is false every row is removed; when it is true, only unlocked rows are
        // removed.
        D.TumNobetler.RemoveAll(n => !kilitliKoru || !n.Kilitli);
        return once - D.TumNobetler.Count;
    }

    /// <summary>Gün/yer/öğretmen numarası artık geçerli olmayan kalıntı
    /// satırları temizler.</summary>
    public static int TutarsizlariTemizle()
        => D.TumNobetler.RemoveAll(n => n.Gun < 1 || n.Gun > AktifGun || D.NobetYeriIle(n.NobetYeriNo) == null
                                        || (n.OgretmenNo != 0 && D.OgretmenIle(n.OgretmenNo) == null));
}
