using AldaTec.Servisler;
using AldaTec.Veri;
using AldaTec.Veri.Algoritma;

namespace AldaTec.Tests;

/// <summary>A small school made through the program's own record calls: 5 days of 6 hours.</summary>
public sealed class KucukOkul
{
    public Sinif A9 { get; } = KayitIslemleri.SinifEkle("9-A");
    public Sinif B9 { get; } = KayitIslemleri.SinifEkle("9-B");
    public Sinif A10 { get; } = KayitIslemleri.SinifEkle("10-A");
    public Ogretmen Mat { get; } = KayitIslemleri.OgretmenEkle("Ayşe Yılmaz", "AY", "Matematik");
    public Ogretmen Fiz { get; } = KayitIslemleri.OgretmenEkle("Ali Kaya", "AK", "Fizik");
    public Ogretmen Edb { get; } = KayitIslemleri.OgretmenEkle("Zeynep Ak", "ZA", "Edebiyat");
    public Derslik Lab { get; } = KayitIslemleri.DerslikEkle("Fizik Laboratuvarı", "LAB");
    public List<OrtakDers> Dersler { get; } = [];

    public KucukOkul()
    {
        VeriDeposu.Aktif.Ayarlar.GunSayisi = 5;
        VeriDeposu.Aktif.Ayarlar.SaatSayisi = 6;
        var mat = KayitIslemleri.DersEkle("Matematik", "MAT", 4, "2+2");
        var fiz = KayitIslemleri.DersEkle("Fizik", "FİZ", 3, "3");
        var edb = KayitIslemleri.DersEkle("Edebiyat", "EDB", 5, "2+2+1");
        var din = KayitIslemleri.DersEkle("Din Kültürü", "DİN", 2, "1+1");
        Ata(A9, mat, Mat); Ata(B9, mat, Mat);
        Ata(A9, fiz, Fiz, Lab); Ata(A10, fiz, Fiz, Lab);
        Ata(A10, edb, Edb); Ata(B9, din, Edb); Ata(A9, din, Edb);
        // Zeynep Ak does not work on Mondays.
        for (var saat = 1; saat <= 6; saat++) Edb.KapaliMatrisi[1, saat] = true;
    }

    public OrtakDers Ata(Sinif sinif, Ders ders, Ogretmen ogretmen, Derslik? derslik = null)
    {
        var od = OrtakDersIslemleri.SinifaDersAta(sinif.No, ders.No);
        OrtakDersIslemleri.OgretmeneAta(od.No, ogretmen.No);
        if (derslik is not null) OrtakDersIslemleri.DersligeAta(od.No, derslik.No);
        Dersler.Add(od);
        return od;
    }

    /// <summary>A 2-hour block for 9-A whose teacher is closed in every hour but one.</summary>
    public (Ogretmen Ogretmen, OrtakDers Ders) TekSaatiAcikDers(int gun, int saat)
    {
        var muzik = KayitIslemleri.OgretmenEkle("Can Er", "CE", "Müzik");
        for (var g = 1; g <= 5; g++)
            for (var s = 1; s <= 6; s++)
                muzik.KapaliMatrisi[g, s] = !(g == gun && s == saat);
        return (muzik, Ata(A9, KayitIslemleri.DersEkle("Müzik", "MÜZ", 2, "2"), muzik));
    }

    /// <summary>
    /// Every placed cell of every lesson is held by all of its teachers, classes and rooms, and
    /// each lesson's counter matches its cells: a clash would have overwritten one of them.
    /// </summary>
    public static void TutarliMi()
    {
        var d = VeriDeposu.Aktif;
        foreach (var c in d.TumOrtakDersler.Values)
        {
            var hucre = 0;
            for (var g = 1; g <= 7; g++)
                for (var s = 1; s <= 18; s++)
                {
                    if (!HucreIslemleri.OrtakDersYerlesikMi(c, g, s)) continue;
                    hucre++;
                    for (var i = 1; i <= c.OgretmenSayisi; i++) Assert.Equal(c.No, d.OgretmenIle(c.OgretmenNolari[i])!.OrtakDersNoMatrisi[g, s]);
                    for (var i = 1; i <= c.SinifSayisi; i++) Assert.Equal(c.No, d.SinifIle(c.SinifNolari[i])!.OrtakDersNoMatrisi[g, s]);
                    for (var i = 1; i <= c.DerslikSayisi; i++) Assert.Equal(c.No, d.DerslikIle(c.DerslikNolari[i])!.OrtakDersNoMatrisi[g, s]);
                }
            Assert.Equal(c.YerlesmisSaat, hucre);
        }
    }
}
