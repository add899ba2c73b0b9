namespace AldaTec.Servisler;

using AldaTec.Veri;
using AldaTec.Veri.Algoritma;

/// <summary>
/// Onaylanmış nöbet dönemleri: o anki nöbet tablosu bir yıl/ay için
/// mühürlenip tarihçeye eklenir; tarihçe listelenir, silinir ve otomatik
/// dağılımın geçmiş hesabına verilir. Sonraki dönemi tarihçedeki en son
/// dönem önerir.
/// </summary>
public static class NobetDonemIslemleri
{
    private static VeriDeposu D => VeriDeposu.Aktif;
    public static bool Hazir => Uygulama.Hazir;

    // === LİSTELE ve SİL ========================================================

    /// <summary>Aktif programın onaylanmış dönemleri (en fazla <paramref name="enFazla"/>).</summary>
    public static IReadOnlyList<NobetDonemi> Listele(int enFazla = 120)
        => Hazir ? Uygulama.NobetDonemleri.Listele(Uygulama.AktifProgramNo, enFazla) : Array.Empty<NobetDonemi>();

    /// <summary>Tarihçedeki en son onaylanan dönem; hazır değilse null.</summary>
    public static NobetDonemi SonDonem()
        => Hazir ? Uygulama.NobetDonemleri.SonDonem(Uygulama.AktifProgramNo) : null;

    public static int Sayi() => Hazir ? Uygulama.NobetDonemleri.Sayi(Uygulama.AktifProgramNo) : 0;

    /// <summary>Bu yıl/ay için onaylanmış dönem var mı?</summary>
    public static bool VarMi(int yil, int ay)
        => Hazir && Uygulama.NobetDonemleri.VarMi(Uygulama.AktifProgramNo, yil, ay);

    public static void Sil(long no) { if (Hazir) Uygulama.NobetDonemleri.Sil(no); }

    // === ONAYLA ================================================================

    /// <summary>Mevcut nöbet tablosunun fotoğrafı o yıl/ay için mühürlenir.
    /// Aynı yıl+ay için ikinci bir onaylanmış dönem olamaz.</summary>
    public static long Onayla(int yil, int ay, string onaylayan = "", string memo = "")
    {
        if (!Hazir) return 0;
        // Out-of-range months are clamped, not rejected: 0 becomes January and 13 becomes
        // December.
        ay = Math.Clamp(ay, 1, 12);
        // The duplicate check runs after clamping, so month 13 collides with an existing December.
        if (VarMi(yil, ay)) throw new InvalidOperationException($"{yil} {NobetDonemi.AyAdi(ay)} dönemi zaten onaylanmış.");

        var donem = new NobetDonemi
        {
            ProgramNo = Uygulama.AktifProgramNo, Yil = yil, Ay = ay,
            OnayTarihi = DateTime.Now, Onaylayan = onaylayan.Trim(), Memo = memo.Trim(),
            Satirlar = FotografCek(),
        };
        return Uygulama.NobetDonemleri.Ekle(donem);
    }

    private static List<NobetDonemSatiri> FotografCek()
        => D.TumNobetler.Where(n => n.OgretmenNo > 0)
            .OrderBy(n => n.Gun).ThenBy(n => D.NobetYeriIle(n.NobetYeriNo)?.KayitNo ?? int.MaxValue)
            .ThenBy(n => n.Sira)
            .Select(n => new NobetDonemSatiri
            {
                Gun = n.Gun, NobetYeriNo = n.NobetYeriNo, OgretmenNo = n.OgretmenNo,
                YerAdi = D.NobetYeriIle(n.NobetYeriNo)?.Adi ?? "",
                OgretmenAdi = D.OgretmenIle(n.OgretmenNo)?.AdiSoyadi ?? "",
            }).ToList();

    /// <summary>Bir sonra onaylanacak dönemi önerir — tarihçedeki en son dönem
    /// + 1 ay; geçmiş yoksa bu ay.</summary>
    public static (int Yil, int Ay) SonrakiDonem()
    {
        var son = SonDonem();
        // With no history the current month is suggested, based on local time.
        if (son == null) return (DateTime.Now.Year, DateTime.Now.Month);
        // December rolls over to the next year: 2024/12 gives 2025/1.
        return son.Ay < 12 ? (son.Yil, son.Ay + 1) : (son.Yil + 1, 1);
    }

    // === GEÇMİŞ ================================================================

    /// <summary>Onaylanmış dönemlerin okul geneli geçmişi — otomatik dağılım
    /// bunu hesaba katar; "gözet" ayarı kapalıysa boş döner.</summary>
    public static NobetGecmisi Gecmis()
        => Hazir && D.Ayarlar.Nobet.GecmisiGozet
            ? NobetGecmisi.Kur(Listele(), D.NobetYeriListesi.Select(y => y.No).ToList())
            : NobetGecmisi.Bos;
}
