/*
 * Round-trip tests for the school database: records, a change-log entry and exam data are saved,
 * the in-memory store is cleared, and a reload must bring them back. One test also saves a second
 * programme in the same file and checks that saving the first leaves it intact.
 */
using AldaTec.Servisler;
using AldaTec.Veri;
using AldaTec.Veri.Algoritma;
using AldaTec.Veri.OrtakSinav;

namespace AldaTec.Tests;

[Collection(nameof(OkulDosyasi))]
public sealed class VeriTestleri
{
    [Fact]
    public void KayitlarKaydedilipYenidenYuklenince_Bulunur()
    {
        using var okul = new OkulDosyasi();
        Assert.True(Uygulama.Hazir);
        var sinif = KayitIslemleri.SinifEkle("9-A");
        var ogretmen = KayitIslemleri.OgretmenEkle("Ayşe Yılmaz", "AY", "Matematik");
        var ders = KayitIslemleri.DersEkle("Matematik", "MAT", 4, "2+2");
        var od = OrtakDersIslemleri.SinifaDersAta(sinif.No, ders.No);
        OrtakDersIslemleri.OgretmeneAta(od.No, ogretmen.No);
        Uygulama.Kaydet();

        // Clearing before the reload makes the asserts read what came from the file, not what
        // stayed in memory.
        VeriDeposu.Aktif.Temizle();
        Uygulama.YenidenYukle();

        var d = VeriDeposu.Aktif;
        Assert.Equal("9-A", Assert.Single(d.SinifListesi).Adi);
        Assert.Equal("Ayşe Yılmaz", Assert.Single(d.OgretmenListesi).AdiSoyadi);
        Assert.Equal(new[] { 0, 2, 2, 0, 0, 0, 0, 0 }, Assert.Single(d.DersListesi).YerlesmeBicimi);
        var yuklenen = Assert.Single(d.OrtakDersListesi);
        Assert.Equal(ders.No, yuklenen.DersNo);
        // The teacher assigned to the shared lesson is found in slot 1 of OgretmenNolari.
        Assert.Equal(ogretmen.No, yuklenen.OgretmenNolari[1]);
        Assert.Equal(od.No, OrtakDersIslemleri.SinifDersOrtakNo(sinif.No, ders.No));
        Assert.True(d.SinifIle(sinif.No)!.HareketliMatrisi[5, 8]);

        // A second programme in the same file keeps its records when the first is saved.
        var depo = new SqliteDeposu(Uygulama.VeritabaniYolu);
        d.TumProgramlar[2] = new OkulProgrami { No = 2, KayitNo = 2, Adi = "İKİNCİ PROGRAM" };
        depo.Kaydet(2, d);
        Uygulama.Kaydet();
        var ikinci = new VeriDeposu();
        depo.Yukle(2, ikinci);
        Assert.Equal("9-A", Assert.Single(ikinci.SinifListesi).Adi);
    }

    [Fact]
    public async Task YazAsyncDuzenlemesi_DegisiklikGunlugundeListelenir()
    {
        using var okul = new OkulDosyasi();
        var oturum = new ProgramOturumu();
        var ogretmen = KayitIslemleri.OgretmenEkle("Ali Kaya", "AK", "Fizik");
        // Saving first gives the change log a stored state to compare against.
        await oturum.KaydetAsync();

        // The label given to YazAsync becomes the log entry's summary, and the closed hour is its
        // single difference.
        await oturum.YazAsync(() => ogretmen.KapaliMatrisi[2, 3] = true, etiket: "Salı 3. saat kapandı");

        var kayit = Assert.Single(DegisiklikGunlugu.Listele());
        Assert.Equal("Salı 3. saat kapandı", kayit.Ozet);
        var fark = Assert.Single(DegisiklikGunlugu.Farklar(kayit));
        Assert.Equal(YerlesimAnligi.FarkTuru.Kapatildi, fark.Tur);
        VeriDeposu.Aktif.Temizle();
        Uygulama.YenidenYukle();
        Assert.True(VeriDeposu.Aktif.OgretmenIle(ogretmen.No)!.KapaliMatrisi[2, 3]);
    }

    [Fact]
    public void SinavSalonVeOgrenciler_YenidenYuklemedenSonraOkunur()
    {
        using var okul = new OkulDosyasi();
        var sinif = KayitIslemleri.SinifEkle("10-B");
        // The class is saved before the exam rows are written.
        Uygulama.Kaydet();
        var sinavNo = SinavIslemleri.SinavEkle(new Sinav
        {
            Adi = "1. Dönem Matematik", Tarih = new DateOnly(2026, 11, 4), Saat = new TimeOnly(10, 30),
            Kurallar = { KoridorKomsuSayilir = true },
        });
        var salonNo = SinavIslemleri.SalonEkle(new Salon
        {
            Adi = "Konferans", SiraTipi = 1, SatirSayisi = 4, SutunSayisi = 5, Koridorlar = [2],
            DevreDisi = [new KoltukYeri(1, 1, 1)],
        });
        SinavIslemleri.OgrencileriEkle([
            new Ogrenci { SinifNo = sinif.No, OkulNo = "21", Adi = "Can", Soyadi = "Demir" },
            new Ogrenci { SinifNo = sinif.No, OkulNo = "8", Adi = "Ece", Soyadi = "Şahin" },
        ]);

        VeriDeposu.Aktif.Temizle();
        Uygulama.YenidenYukle();

        var sinav = SinavIslemleri.SinavGetir(sinavNo)!;
        Assert.Equal(new TimeOnly(10, 30), sinav.Saat);
        Assert.True(sinav.Kurallar.KoridorKomsuSayilir);
        var salon = SinavIslemleri.SalonGetir(salonNo)!;
        Assert.Equal([new KoltukYeri(1, 1, 1)], salon.DevreDisi);
        // Students come back ordered by school number as a number: 8 before 21, where text order
        // would put 21 first.
        Assert.Equal(["8", "21"], SinavIslemleri.Ogrenciler(sinif.No).Select(o => o.OkulNo));
    }
}
