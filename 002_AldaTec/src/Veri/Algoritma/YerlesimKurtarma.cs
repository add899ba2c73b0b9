/*
 * Finds changes that would let more hours of under-placed course groups be placed, and applies the
 * ones chosen. For each course group with teachers that still lacks hours, Bul tries three kinds
 * of candidate: setting DevamliMi, opening one closed teacher or class slot, and moving a class's
 * daily last hour one later. Each candidate is written into the shared data, measured with
 * DenemeYerlestir and then undone, so only its gain is kept as an Oneri. DenemeYerlestir places
 * through a YerlesimGunlugu and rolls it back. Uygula later applies selected suggestions for good
 * and places through KaliciYerlestir without rollback.
 */
namespace AldaTec.Veri.Algoritma;

/// <summary>
/// Yerleşmeyen bir ortak dersi, yerleştirmek için atılabilecek bir sonraki adımı söyler.
/// </summary>
/// <remarks>
/// Adaylar: bloğu bölünebilir yapmak, bir öğretmenin ya da sınıfın kapalı bir saatini
/// açmak, bir sınıfın günlük son saatini bir saat uzatmak.
///
/// Her aday için "bu değişiklik yapılırsa kaç saat yerleşirdi?" sorusu cevaplanır;
/// kazanç yoksa aday listeye alınmaz.
///
/// Cevap verilirken (<see cref="DenemeYerlestir"/>) yerleşme kaydedilip sonra geri
/// oynatıldığı için hücre matrisleri kalıcı değişmez; bir aday seçilip
/// <see cref="Uygula"/> ile uygulanana kadar veriler eski hâline döner.
/// </remarks>
public static class YerlesimKurtarma
{
    /// <summary>
    /// Deneme yerleştirmelerinde kullanılan zincirleme kaydırma derinliği.
    /// </summary>
    private const int DenemeDerinligi = 8;
    /// <summary>
    /// Deneme yerleştirmelerinde kullanılan deneme bütçesi.
    /// </summary>
    private const int DenemeButcesi = 20000;

    /// <summary>
    /// Returns suggestions grouped by course in ascending missing-hours order; an empty list means
    /// no candidate gained anything or cancellation came first.
    /// </summary>
    public static List<Oneri> Bul(CancellationToken iptal = default)
    {
        var oneriler = new List<Oneri>();

        // Önce eksik saati az olan derslere bakılır.
        IEnumerable<OrtakDers> adaylar = VeriDeposu.Aktif.TumOrtakDersler.Values
            .Where(c => c.OgretmenSayisi > 0 && c.YerlesmisSaat < c.HaftalikDersSaati)
            .OrderBy(c => c.HaftalikDersSaati - c.YerlesmisSaat);

        // The filtered query is copied to a list so the trials below, which change placement
        // counts, do not disturb the enumeration.
        foreach (var c in adaylar.ToList())
        {
            // Cancellation is checked only between courses here; the two slot searches also check
            // it inside their loops.
            if (iptal.IsCancellationRequested)
                break;

            BlokBolmeyiDene(c, oneriler);
            KapaliSaatleriDene(c, oneriler, iptal);
            DersAraliginiDene(c, oneriler, iptal);
        }

        return oneriler;
    }

    /// <summary>
    /// Dersin bloğu bölünebilir yapılırsa kaç saat yerleşeceğini dener.
    /// </summary>
    private static void BlokBolmeyiDene(OrtakDers c, List<Oneri> oneriler)
    {
        // Already DevamliMi: this candidate cannot change anything.
        if (c.DevamliMi)
            return;

        // A next block of one hour or less gives nothing to gain, so no trial is run.
        if (OtoDagitim.SonrakiBlokUzunlugu(c) <= 1)
            return;

        // The flag is set only for the trial and reset right after, so the course is unchanged
        // unless Uygula applies the suggestion.
        c.DevamliMi = true;
        int kazanc = DenemeYerlestir(c);
        c.DevamliMi = false;

        if (kazanc <= 0)
            return;

        string bicim = YerlesmeBicimiYardimcisi.EtkinBicimMetni(c);
        // Target, day and hour are zero because this kind touches only the course itself.
        oneriler.Add(new Oneri(Tur.BlogunuBol, c.No, 0, 0, 0, kazanc,
            $"{Ad(c)} — bloğu bölünebilir yapılırsa {kazanc} saat yerleşir " +
            $"(yerleşme biçimi \"{bicim}\" bozulabilir)."));
    }

    /// <summary>
    /// Dersin öğretmenlerinin ve sınıflarının kapalı saatlerinden biri açılırsa kaç saat
    /// yerleşeceğini dener; öğretmen ve sınıf için ilk kazançlı saat önerilir.
    /// </summary>
    private static void KapaliSaatleriDene(OrtakDers c, List<Oneri> oneriler, CancellationToken iptal)
    {
        // Scanning is bounded by the active day and hour counts, so settings larger than Sabitler
        // limits are not visited.
        int gunSayisi = AktifGun();
        int saatSayisi = AktifSaat();

        bool ogretmenBulundu = false;
        bool sinifBulundu = false;

        // Day-major scan that stops as soon as both a teacher and a class suggestion exist, so
        // each course yields at most one of each, at the earliest slot that gains.
        for (int gun = 1; gun <= gunSayisi && !(ogretmenBulundu && sinifBulundu); gun++)
        for (int saat = 1; saat <= saatSayisi && !(ogretmenBulundu && sinifBulundu); saat++)
        {
            if (iptal.IsCancellationRequested)
                return;

            // Teacher numbers are read from index 1 up to OgretmenSayisi.
            for (int i = 1; i <= c.OgretmenSayisi && !ogretmenBulundu; i++)
            {
                var ogretmen = VeriDeposu.Aktif.OgretmenIle(c.OgretmenNolari[i]);

                // A closed teacher hour is only worth opening when every class of the course is
                // free at that slot; otherwise the trial could not use it.
                if (ogretmen != null && ogretmen.KapaliMatrisi[gun, saat] && SiniflarBosMu(c, gun, saat))
                {
                    // The old movable flag is saved because opening sets it to true, and it must
                    // be put back exactly after the trial.
                    bool eskiHareketli = ogretmen.HareketliMatrisi[gun, saat];
                    ogretmen.KapaliMatrisi[gun, saat] = false;
                    ogretmen.HareketliMatrisi[gun, saat] = true;

                    int kazanc = DenemeYerlestir(c);
                    
                    // Closed is restored to true without reading it first because the enclosing
                    // check already proved it was true.
                    ogretmen.KapaliMatrisi[gun, saat] = true;
                    ogretmen.HareketliMatrisi[gun, saat] = eskiHareketli;

                    if (kazanc > 0)
                    {
                        ogretmenBulundu = true;
                        oneriler.Add(new Oneri(Tur.OgretmenSaatiAc, c.No, ogretmen.No, gun, saat, kazanc,
                            $"{Ad(c)} — {ogretmen.AdiSoyadi} öğretmenin {GunAdi(gun)} {saat}. saatindeki " +
                            $"kapatma kaldırılırsa {kazanc} saat yerleşir."));
                    }
                }
            }

            // Same search for classes, mirrored: the class slot is opened only where all teachers
            // of the course are free.
            for (int i = 1; i <= c.SinifSayisi && !sinifBulundu; i++)
            {
                var sinif = VeriDeposu.Aktif.SinifIle(c.SinifNolari[i]);

                if (sinif != null && sinif.KapaliMatrisi[gun, saat] && OgretmenlerBosMu(c, gun, saat))
                {
                    bool eskiHareketli = sinif.HareketliMatrisi[gun, saat];
                    sinif.KapaliMatrisi[gun, saat] = false;
                    sinif.HareketliMatrisi[gun, saat] = true;

                    int kazanc = DenemeYerlestir(c);
                    
                    sinif.KapaliMatrisi[gun, saat] = true;
                    sinif.HareketliMatrisi[gun, saat] = eskiHareketli;

                    if (kazanc > 0)
                    {
                        sinifBulundu = true;
                        oneriler.Add(new Oneri(Tur.SinifSaatiAc, c.No, sinif.No, gun, saat, kazanc,
                            $"{Ad(c)} — {sinif.Adi} sınıfının {GunAdi(gun)} {saat}. saatindeki " +
                            $"kapatma kaldırılırsa {kazanc} saat yerleşir."));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Dersin sınıflarından birinin bir günkü son saati bir saat uzatılırsa kaç saat
    /// yerleşeceğini dener; ilk kazançlı uzatma önerilir.
    /// </summary>
    private static void DersAraliginiDene(OrtakDers c, List<Oneri> oneriler, CancellationToken iptal)
    {
        int gunSayisi = AktifGun();
        int saatSayisi = AktifSaat();

        for (int i = 1; i <= c.SinifSayisi; i++)
        {
            var sinif = VeriDeposu.Aktif.SinifIle(c.SinifNolari[i]);
            if (sinif == null) continue;

            for (int gun = 1; gun <= gunSayisi; gun++)
            {
                if (iptal.IsCancellationRequested) return;

                // A last hour of 0 is skipped, as is one already at the active hour count, since
                // one more hour would leave the grid; e.g. last hour 6 with 8 active hours tries
                // 7.
                byte eskiSon = sinif.GunlukSonSaat[gun];
                if (eskiSon == 0 || eskiSon >= saatSayisi)
                    continue;

                sinif.GunlukSonSaat[gun] = (byte)(eskiSon + 1);
                // The precomputation is rerun after the change and again after the restore so its
                // derived data matches the last hour in effect for each placement.
                HucreIslemleri.DagitimOncesiHesapla();
                int kazanc = DenemeYerlestir(c);
                sinif.GunlukSonSaat[gun] = eskiSon;
                HucreIslemleri.DagitimOncesiHesapla();

                if (kazanc > 0)
                {
                    oneriler.Add(new Oneri(Tur.DersAraliginiGenislet, c.No, sinif.No, gun, eskiSon + 1, kazanc,
                        $"{Ad(c)} — {sinif.Adi} sınıfının {GunAdi(gun)} günü {eskiSon + 1}. saate açılırsa " +
                        $"{kazanc} saat yerleşir."));
                    // Returns on the first gaining extension, so a course gets at most one such
                    // suggestion.
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Applies each selected suggestion permanently and returns the total hours placed by all of
    /// them together.
    /// </summary>
    public static int Uygula(IEnumerable<Oneri> secilenler)
    {
        int toplam = 0;

        foreach (var oneri in secilenler)
        {
            var c = VeriDeposu.Aktif.OrtakDersIle(oneri.OrtakDersNo);
            // A course filled by an earlier suggestion in the same call is skipped, so several
            // suggestions for one course do not all apply.
            if (c == null || c.YerlesmisSaat >= c.HaftalikDersSaati)
                continue;

            switch (oneri.Cins)
            {
                case Tur.BlogunuBol:
                    c.DevamliMi = true;
                    break;

                case Tur.OgretmenSaatiAc:
                {
                    var ogretmen = VeriDeposu.Aktif.OgretmenIle(oneri.HedefNo);
                    // Inside the switch, continue moves to the next suggestion and skips placement
                    // when the target no longer exists.
                    if (ogretmen == null) continue;
                    ogretmen.KapaliMatrisi[oneri.Gun, oneri.Saat] = false;
                    ogretmen.HareketliMatrisi[oneri.Gun, oneri.Saat] = true;
                    break;
                }

                case Tur.SinifSaatiAc:
                {
                    var sinif = VeriDeposu.Aktif.SinifIle(oneri.HedefNo);
                    if (sinif == null) continue;
                    sinif.KapaliMatrisi[oneri.Gun, oneri.Saat] = false;
                    sinif.HareketliMatrisi[oneri.Gun, oneri.Saat] = true;
                    break;
                }

                case Tur.DersAraliginiGenislet:
                {
                    var sinif = VeriDeposu.Aktif.SinifIle(oneri.HedefNo);
                    if (sinif == null) continue;
                    // The last hour is only raised, never lowered, if it was already moved past
                    // the suggested hour.
                    if (sinif.GunlukSonSaat[oneri.Gun] < oneri.Saat)
                        sinif.GunlukSonSaat[oneri.Gun] = (byte)oneri.Saat;
                    HucreIslemleri.DagitimOncesiHesapla();
                    break;
                }
            }

            // The change above stays even when this placement adds no hours.
            toplam += KaliciYerlestir(c);
        }

        return toplam;
    }

    /// <summary>
    /// Yerleşmeyi dener ve ardından günlükten geri alır; mevcut yerleşme bozulmaz.
    /// </summary>
    /// <returns>Deneme sırasında kaç yeni saatin yerleştiği (yoksa &lt;=0).</returns>
    internal static int DenemeYerlestir(OrtakDers c)
    {
        // A fresh journal holds only this trial's records, so GeriAl(0) replays all of them in
        // reverse.
        var gunluk = new YerlesimGunlugu();
        int onceki = c.YerlesmisSaat;

        YerlestirmeyeCalis(c, gunluk);

        // The gain is read before rollback, while the trial placements are still in the cells.
        int kazanc = c.YerlesmisSaat - onceki;
        gunluk.GeriAl(0);
        return kazanc;
    }

    /// <summary>Yerleşmeyi kalıcı olarak yapar ve kaç yeni saatin yerleştiğini döndürür.</summary>
    internal static int KaliciYerlestir(OrtakDers c)
    {
        // The journal is dropped without GeriAl, so its placements remain.
        var gunluk = new YerlesimGunlugu();
        int onceki = c.YerlesmisSaat;

        YerlestirmeyeCalis(c, gunluk, kalici: true);

        return c.YerlesmisSaat - onceki;
    }

    private static void YerlestirmeyeCalis(OrtakDers c, YerlesimGunlugu gunluk, bool kalici = false)
    {
        // Trials use depth 8 and a budget of 20000; permanent runs use depth 20 and an unbounded
        // budget. CancellationToken.None means the placer itself is not cancelled.
        var yerlestirici = new KaydirmaliYerlestirici(
            gunluk, AktifGun(), AktifSaat(), CancellationToken.None)
        {
            Tur = 1,
            ZincirDerinligi = kalici ? 20 : DenemeDerinligi,
            DenemeButcesi = kalici ? int.MaxValue : DenemeButcesi,
        };

        // Blocks are placed one at a time until the weekly hours are reached, no block length
        // remains, or the placer fails.
        while (c.YerlesmisSaat < c.HaftalikDersSaati)
        {
            int uzunluk = OtoDagitim.SonrakiBlokUzunlugu(c);
            if (uzunluk <= 0 || !yerlestirici.Yerlestir(c.No, uzunluk))
                break;
        }
    }

    /// <summary>
    /// True when every existing class of the course can take this slot: inside its daily first-last
    /// range, empty, not closed and movable; a course with no classes returns true.
    /// </summary>
    internal static bool SiniflarBosMu(OrtakDers c, int gun, int saat)
    {
        for (int i = 1; i <= c.SinifSayisi; i++)
        {
            var sinif = VeriDeposu.Aktif.SinifIle(c.SinifNolari[i]);
            if (sinif == null) continue;

            int ilk = sinif.GunlukIlkSaat[gun];
            int son = sinif.GunlukSonSaat[gun];
            // A first or last hour of 0 or below counts as no teaching on that day.
            if (ilk <= 0 || son <= 0 || saat < ilk || saat > son)
                return false;

            if (sinif.OrtakDersNoMatrisi[gun, saat] != 0)
                return false;

            if (sinif.KapaliMatrisi[gun, saat])
                return false;

            if (!sinif.HareketliMatrisi[gun, saat])
                return false;
        }

        return true;
    }

    /// <summary>
    /// Same as SiniflarBosMu for teachers, without a daily range check; missing teachers are
    /// skipped.
    /// </summary>
    private static bool OgretmenlerBosMu(OrtakDers c, int gun, int saat)
    {
        for (int i = 1; i <= c.OgretmenSayisi; i++)
        {
            var ogretmen = VeriDeposu.Aktif.OgretmenIle(c.OgretmenNolari[i]);
            if (ogretmen == null) continue;

            if (ogretmen.OrtakDersNoMatrisi[gun, saat] != 0)
                return false;

            if (ogretmen.KapaliMatrisi[gun, saat])
                return false;

            if (!ogretmen.HareketliMatrisi[gun, saat])
                return false;
        }

        return true;
    }

    internal static int AktifGun()
    {
        // The smaller of the configured count and the Sabitler limit is used; e.g. settings 6 and
        // limit 7 give 6, and a result of 0 or below falls back to 5.
        int toplam = Math.Min(VeriDeposu.Aktif.Ayarlar.GunSayisi, Sabitler.GunSayisi);
        return toplam > 0 ? toplam : 5;
    }

    internal static int AktifSaat()
    {
        int toplam = Math.Min(VeriDeposu.Aktif.Ayarlar.SaatSayisi, Sabitler.SaatSayisi);
        // Same rule for hours, falling back to 8.
        return toplam > 0 ? toplam : 8;
    }

    internal static string GunAdi(int gun)
    {
        string[] adlar = VeriDeposu.Aktif.Ayarlar.GunAdlari;
        // A configured name is used when the index is within the array and the entry is not empty;
        // otherwise built-in names cover days 1 to 7.
        if (gun < adlar.Length && !string.IsNullOrEmpty(adlar[gun]))
            return adlar[gun];

        return gun switch
        {
            1 => "Pazartesi",
            2 => "Salı",
            3 => "Çarşamba",
            4 => "Perşembe",
            5 => "Cuma",
            6 => "Cumartesi",
            7 => "Pazar",
            _ => $"{gun}. gün",
        };
    }

    /// <summary>
    /// Ortak dersin ilk sınıfının ve dersin adından oluşan kısa adı.
    /// </summary>
    public static string Ad(OrtakDers c)
    {
        // Only the first class, at index 1, is named; a missing class or course shows as "?".
        string sinif = c.SinifSayisi > 0
            ? VeriDeposu.Aktif.SinifIle(c.SinifNolari[1])?.Adi ?? "?"
            : "?";

        string ders = VeriDeposu.Aktif.DersIle(c.DersNo)?.Adi ?? "?";

        return sinif + " " + ders;
    }

    /// <summary>
    /// HedefNo is the teacher or class number and is 0 for BlogunuBol; for DersAraliginiGenislet,
    /// Saat is the new last hour.
    /// </summary>
    public sealed record Oneri(
        Tur Cins,
        int OrtakDersNo,
        int HedefNo,
        int Gun,
        int Saat,
        int KazanilanSaat,
        string Metin);

    /// <summary>
    /// Tells Uygula which data a suggestion changes.
    /// </summary>
    public enum Tur
    {
        BlogunuBol,
        OgretmenSaatiAc,
        SinifSaatiAc,
        DersAraliginiGenislet,
    }
}
