/*
 * Tests for the timetable engine on a KucukOkul school: full automatic distribution, stopping a
 * run, reducing teachers' empty hours, and recovery suggestions for lessons that do not fit. Each
 * test starts from a fresh OkulDosyasi. Each test ends with KucukOkul.TutarliMi, which checks that
 * every placed cell is held by all of its teachers, classes and rooms and that each counter
 * matches its cells.
 */
using AldaTec.Servisler;
using AldaTec.Veri;
using AldaTec.Veri.Algoritma;

namespace AldaTec.Tests;

/// <summary>
/// Same serial collection as the other tests that use the static school data.
/// </summary>
[Collection(nameof(OkulDosyasi))]
public sealed class DagitimTestleri
{
    [Fact]
    public async Task HepsiniDagit_HerSaatiYerlestirir_KapaliVeKilitliHucrelereDokunmaz()
    {
        using var dosya = new OkulDosyasi();
        var okul = new KucukOkul();
        var mat9A = okul.Dersler[0];
        // One hour of 9-A Matematik is placed on day 3, hour 3 and locked as not movable. The run
        // must fill the remaining 3 hours around it and leave this cell as it is.
        HucreIslemleri.HucreyiYerlestir(3, 3, mat9A.No);
        HucreIslemleri.OrtakDersKilidi(3, 3, mat9A.No, hareketli: false);
        var servis = new DagitimServisi(new ProgramOturumu());

        var sonuc = await servis.HepsiniDagitAsync();

        Assert.Equal(0, sonuc.Kalan);
        // Every lesson ends with its full weekly hours: Matematik 4 per class, Fizik 3, Edebiyat 5
        // and Din Kültürü 2.
        Assert.All(okul.Dersler, c => Assert.Equal(c.HaftalikDersSaati, c.YerlesmisSaat));
        KucukOkul.TutarliMi();
        Assert.Equal(mat9A.No, okul.A9.OrtakDersNoMatrisi[3, 3]);
        Assert.False(okul.Mat.HareketliMatrisi[3, 3]);
        // Zeynep Ak's Monday (day 1) was closed by KucukOkul, so none of its 6 hours may hold a
        // lesson after the run.
        for (var saat = 1; saat <= 6; saat++)
        {
            Assert.True(okul.Edb.KapaliMatrisi[1, saat]);
            Assert.Equal(0, okul.Edb.OrtakDersNoMatrisi[1, saat]);
        }
        // Blocks follow the placement pattern: Physics sits in one 3-hour block.
        var fiz = okul.Dersler[2];
        Assert.Contains(Enumerable.Range(1, 5), g => fiz.GunlukYerlesen[g] == 3);
    }

    [Fact]
    public async Task SigmayanDers_YerlesmemisKalir_PanoTutarliKalir()
    {
        using var dosya = new OkulDosyasi();
        var okul = new KucukOkul();
        // The music teacher is open only on day 2, hour 1, but the lesson's pattern "2" needs a
        // 2-hour block, so both hours stay unplaced and Kalan is 2.
        var (_, sigmayan) = okul.TekSaatiAcikDers(gun: 2, saat: 1);

        var sonuc = await new DagitimServisi(new ProgramOturumu()).HepsiniDagitAsync();

        Assert.Equal(2, sonuc.Kalan);
        Assert.Equal(0, sigmayan.YerlesmisSaat);
        KucukOkul.TutarliMi();
    }

    [Fact]
    public async Task Durdur_CalisaniBitirir()
    {
        using var dosya = new OkulDosyasi();
        new KucukOkul();
        // A 2-second delay per step keeps the run going long enough for Durdur to reach it
        // mid-way.
        var servis = new DagitimServisi(new ProgramOturumu()) { AdimGecikmesiMs = 2000 };

        var calisan = servis.HepsiniDagitAsync();
        while (Istatistik.Hesapla().Yerlesen == 0 && !calisan.IsCompleted) await Task.Delay(10);
        servis.Durdur();
        // WaitAsync bounds the wait to 10 seconds, so a stop that does not end the run fails with
        // a timeout instead of hanging the test run.
        var sonuc = await calisan.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.True(sonuc.Kalan > 0);
        Assert.False(servis.Calisiyor);
        KucukOkul.TutarliMi();
    }

    [Fact]
    public void BosluklariAzalt_OgretmeninBosSaatiniKapatir()
    {
        using var dosya = new OkulDosyasi();
        var okul = new KucukOkul();
        HucreIslemleri.DagitimOncesiHesapla();
        // 9-A Matematik at day 2, hour 1 and 9-B Matematik at day 2, hour 4 leave Ayşe Yılmaz
        // empty in hours 2 and 3, so BoslukSaati starts at 2.
        HucreIslemleri.HucreyiYerlestir(2, 1, okul.Dersler[0].No);
        HucreIslemleri.HucreyiYerlestir(2, 4, okul.Dersler[1].No);
        Assert.Equal(2, ProgramDuzenleyici.BoslukSaati(okul.Mat));

        var sonuc = ProgramDuzenleyici.BosluklariAzalt(0, okul.Mat.No);

        Assert.Equal(0, ProgramDuzenleyici.BoslukSaati(okul.Mat));
        Assert.True(sonuc.HedefeUlasildi);
        KucukOkul.TutarliMi();
    }

    [Fact]
    public void BosluklariAzalt_Madde9KapaliykenAyniSinifaAyniGunIkinciDersKoymaz()
    {
        using var dosya = new OkulDosyasi();
        var okul = new KucukOkul();
        // A 2-hour Geometri with pattern "1+1" is added for 9-A with the same teacher, so both of
        // her day-2 hours belong to 9-A.
        var geo = okul.Ata(okul.A9, KayitIslemleri.DersEkle("Geometri", "GEO", 2, "1+1"), okul.Mat);
        var op = VeriDeposu.Aktif.Ayarlar.OtomatOpsiyonlari;
        // With AyniSinifFarkliDers at 1 and no relaxation, the gap stays at 2. After
        // IkinciDersGevsemesi is set to 1, the same call brings it to 0.
        op[OtomatAyarlari.AyniSinifFarkliDers] = 1;
        op[OtomatAyarlari.IkinciDersGevsemesi] = 0;
        HucreIslemleri.DagitimOncesiHesapla();
        HucreIslemleri.HucreyiYerlestir(2, 1, okul.Dersler[0].No);
        HucreIslemleri.HucreyiYerlestir(2, 4, geo.No);

        ProgramDuzenleyici.BosluklariAzalt(0, okul.Mat.No);
        Assert.Equal(2, ProgramDuzenleyici.BoslukSaati(okul.Mat));

        op[OtomatAyarlari.IkinciDersGevsemesi] = 1;
        ProgramDuzenleyici.BosluklariAzalt(0, okul.Mat.No);
        Assert.Equal(0, ProgramDuzenleyici.BoslukSaati(okul.Mat));
        KucukOkul.TutarliMi();
    }

    [Fact]
    public async Task YeniOkulunOtomatAyarlari_IlkDagitimdaKorunur()
    {
        using var dosya = new OkulDosyasi();
        var okul = new KucukOkul();
        var op = VeriDeposu.Aktif.Ayarlar.OtomatOpsiyonlari;
        // These settings and the teacher's own Bosluk option are set on a new school before its
        // first run, which must not replace them.
        op[OtomatAyarlari.GunlukMaksSaat] = 2;
        op[OtomatAyarlari.GrupFarkliGun] = 1;
        op[OtomatAyarlari.GunAraVer] = 1;
        okul.Mat.OzelOpsiyonAyarla(OtomatAyarlari.Bosluk, true);

        await new DagitimServisi(new ProgramOturumu()).HepsiniDagitAsync();

        // The range spans GunlukMaksSaat through GunAraVer and must give three items, 2, 1 and 1,
        // so the three settings sit next to each other in that order.
        Assert.Equal([2, 1, 1], op[OtomatAyarlari.GunlukMaksSaat..(OtomatAyarlari.GunAraVer + 1)]);
        Assert.True(okul.Mat.OzelOpsiyonVarMi(OtomatAyarlari.Bosluk));
    }

    [Fact]
    public async Task YerlesimKurtarma_OneriBulurVeUygulayincaDersYerlesir()
    {
        using var dosya = new OkulDosyasi();
        var okul = new KucukOkul();
        // The music teacher is open only in the last hour of day 5, so the 2-hour block cannot fit
        // even after a full run.
        var (muzik, ders) = okul.TekSaatiAcikDers(gun: 5, saat: 6);
        await new DagitimServisi(new ProgramOturumu()).HepsiniDagitAsync();

        var oneriler = YerlesimKurtarma.Bul();
        // Exactly one suggestion opens a teacher hour. It targets the music teacher and would
        // place both missing hours.
        var acma = Assert.Single(oneriler, o => o.Cins == YerlesimKurtarma.Tur.OgretmenSaatiAc);
        Assert.Equal(muzik.No, acma.HedefNo);
        Assert.Equal(2, acma.KazanilanSaat);
        Assert.Equal(0, ders.YerlesmisSaat);

        // Uygula returns the hours it placed, 2 here. The cell the suggestion names is then no
        // longer closed for the teacher.
        Assert.Equal(2, YerlesimKurtarma.Uygula([acma]));
        Assert.Equal(2, ders.YerlesmisSaat);
        Assert.False(muzik.KapaliMatrisi[acma.Gun, acma.Saat]);
        KucukOkul.TutarliMi();
    }
}
