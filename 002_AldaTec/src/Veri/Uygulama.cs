using AldaTec.Veri.OrtakSinav;

namespace AldaTec.Veri;

/// <summary>
/// Açık okul veritabanı ve etkin program. Servisler buradan okur; <see cref="Hazir"/> false iken
/// boş döner ve yazmaz. Bütün depolar aynı dosya üzerinde çalışır.
/// </summary>
public static class Uygulama
{
    /// <summary>Bir veritabanı açık ve <see cref="VeriDeposu.Aktif"/>'e yüklenmiş.</summary>
    public static bool Hazir { get; private set; }

    public static int AktifProgramNo { get; private set; }

    /// <summary>Lisanstaki okul numarası; 0 tekil kurulum demektir.</summary>
    public static int MusteriId { get; private set; }

    public static string VeritabaniYolu { get; private set; } = "";

    public static GunlukDeposu Gunluk { get; private set; } = null!;
    public static NobetDonemDeposu NobetDonemleri { get; private set; } = null!;
    public static SinavDeposu Sinavlar { get; private set; } = null!;

    /// <summary>Seçilen okul dosyasını açar ve etkin programı yükler.</summary>
    public static void Ac(VeritabaniCozucu.Secim secim)
    {
        Hazir = false;
        VeritabaniYolu = secim.Yol;
        MusteriId = secim.MusteriId;
        Gunluk = new GunlukDeposu(secim.Yol);
        NobetDonemleri = new NobetDonemDeposu(secim.Yol);
        Sinavlar = new SinavDeposu(secim.Yol);
        YenidenYukle();
    }

    /// <summary>Etkin programı dosyaya yazar.</summary>
    public static void Kaydet()
    {
        if (!Hazir) return;
        new SqliteDeposu(VeritabaniYolu).Kaydet(AktifProgramNo, VeriDeposu.Aktif);
    }

    /// <summary>
    /// Şemayı tamamlar, program yoksa varsayılanı (No = 1) yazar, etkin programı seçer ve
    /// <see cref="VeriDeposu.Aktif"/>'e yükler. Dosya silinmişse yenisi kurulur.
    /// </summary>
    public static void YenidenYukle()
    {
        Hazir = false;
        var depo = new SqliteDeposu(VeritabaniYolu);
        depo.EminOlVeritabaniHazir();
        var program = depo.AktifProgramiBul() ?? depo.ProgramlariListele().FirstOrDefault();
        if (program is null)
        {
            var veri = new VeriDeposu();
            veri.TumProgramlar[1] = program = new OkulProgrami
            {
                No = 1, KayitNo = 1, Adi = "HAFTALIK DERS PROGRAMI", AktifMi = 1, OlusturmaTarihi = DateTime.Now,
            };
            depo.Kaydet(1, veri);
        }
        AktifProgramNo = program.No;
        depo.Yukle(AktifProgramNo, VeriDeposu.Aktif);
        Hazir = true;
    }
}
