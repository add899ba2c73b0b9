/*
 * Tests for teacher duty rosters. Kur builds a 5-day week, two duty places and six teachers in the
 * open school. The tests cover four steps: Dagit fills every duty within the rules, Denetle
 * reports hand-made duties that break them, Donder moves teachers round the places, and
 * NobetDonemIslemleri seals a month into the history.
 */
using AldaTec.Servisler;
using AldaTec.Veri;
using AldaTec.Veri.Algoritma;

namespace AldaTec.Tests;

[Collection(nameof(OkulDosyasi))]
public sealed class NobetTestleri
{
    /// <summary>
    /// Writes into VeriDeposu.Aktif, so it must run after the test's OkulDosyasi is open.
    /// </summary>
    private static (NobetYeri Bahce, NobetYeri Koridor, List<Ogretmen> Ogretmenler) Kur()
    {
        VeriDeposu.Aktif.Ayarlar.GunSayisi = 5;
        var bahce = NobetIslemleri.NobetYeriEkle("Bahçe", "BAH");
        var koridor = NobetIslemleri.NobetYeriEkle("Koridor", "KOR");
        var ogretmenler = Enumerable.Range(1, 6)
            .Select(i => KayitIslemleri.OgretmenEkle($"Öğretmen {i}", $"Ö{i}", "Branş")).ToList();
        return (bahce, koridor, ogretmenler);
    }

    [Fact]
    public void Dagit_HerGorevi_KurallaraUyarakDoldurur()
    {
        using var dosya = new OkulDosyasi();
        var (bahce, koridor, ogretmenler) = Kur();
        // Rules for the run: teacher 0 is exempt, teacher 1 is off on day 3, and teacher 2 may not
        // take the garden. Teacher 5 is locked into the corridor on day 1.
        ogretmenler[0].NobetMuaf = true;
        ogretmenler[1].NobetKapaliGunler[3] = true;
        ogretmenler[2].NobetKapaliYerler.Add(bahce.No);
        var kilitli = NobetIslemleri.Ata(1, koridor.No, ogretmenler[5].No, kilitli: true)!;

        var sonuc = NobetDagitimi.Dagit();

        Assert.True(sonuc.TamamMi);
        // The one locked duty is kept, and the total matches the full need.
        Assert.Equal(1, sonuc.Korunan);
        Assert.Equal(NobetIslemleri.ToplamIhtiyac(), sonuc.Toplam);
        Assert.Empty(NobetDagitimi.Denetle());
        Assert.Empty(NobetIslemleri.OgretmeninNobetleri(ogretmenler[0].No));
        Assert.Contains(kilitli, NobetIslemleri.Hucre(1, koridor.No));
        // One duty a day per teacher.
        Assert.All(VeriDeposu.Aktif.TumNobetler.GroupBy(n => (n.Gun, n.OgretmenNo)), g => Assert.Single(g));
    }

    [Fact]
    public void Denetle_EldenVerilenKuralDisiNobetleriBildirir()
    {
        using var dosya = new OkulDosyasi();
        var (bahce, _, ogretmenler) = Kur();
        // Each duty is given before the rule it breaks is set, so only Denetle can catch it. The
        // list is compared in order: the exempt teacher first, then the closed day.
        NobetIslemleri.Ata(2, bahce.No, ogretmenler[0].No);
        ogretmenler[0].NobetMuaf = true;
        NobetIslemleri.Ata(3, bahce.No, ogretmenler[1].No);
        ogretmenler[1].NobetKapaliGunler[3] = true;

        var ihlaller = NobetDagitimi.Denetle().Select(i => (i.OgretmenNo, i.Sebep)).ToList();

        Assert.Equal([(ogretmenler[0].No, "nöbetten muaf"), (ogretmenler[1].No, "bu güne nöbet verilmiyor")], ihlaller);
    }

    [Fact]
    public void Donder_HerkesiHalkadaBirOncekiYereKaydirir_KilitliyiBirakir()
    {
        using var dosya = new OkulDosyasi();
        var (bahce, koridor, ogretmenler) = Kur();
        // Day 1 holds teachers 1 and 2 in the garden and the corridor. Day 2's garden duty is
        // locked to teacher 3.
        NobetIslemleri.Ata(1, bahce.No, ogretmenler[1].No);
        NobetIslemleri.Ata(1, koridor.No, ogretmenler[2].No);
        NobetIslemleri.Ata(2, bahce.No, ogretmenler[3].No, kilitli: true);

        var sonuc = NobetRotasyonu.Donder();

        Assert.Equal(ogretmenler[2].No, Assert.Single(NobetIslemleri.Hucre(1, bahce.No)).OgretmenNo);
        Assert.Equal(ogretmenler[1].No, Assert.Single(NobetIslemleri.Hucre(1, koridor.No)).OgretmenNo);
        Assert.Equal(ogretmenler[3].No, Assert.Single(NobetIslemleri.Hucre(2, bahce.No)).OgretmenNo);
        // The two day-1 teachers swap places, and the locked one stays: 2 moved, 1 fixed.
        Assert.Equal((2, 1), (sonuc.Tasinan, sonuc.Sabit));
    }

    [Fact]
    public void Onayla_DonemiTarihceyeMuhurler_AyniAyiIkinciKezKabulEtmez()
    {
        using var dosya = new OkulDosyasi();
        var (bahce, _, ogretmenler) = Kur();
        NobetIslemleri.Ata(1, bahce.No, ogretmenler[1].No);
        Uygulama.Kaydet();

        // Deleting the teacher after sealing does not change the stored row, which keeps the name
        // as it was when sealed.
        NobetDonemIslemleri.Onayla(2026, 9, "Müdür Yardımcısı");
        KayitIslemleri.OgretmenSil(ogretmenler[1].No);

        var donem = Assert.Single(NobetDonemIslemleri.Listele());
        Assert.Equal("2026 Eylül", donem.Baslik);
        Assert.Equal("Öğretmen 2", Assert.Single(donem.Satirlar).OgretmenAdi);
        // A month that is already sealed cannot be approved again.
        Assert.Throws<InvalidOperationException>(() => NobetDonemIslemleri.Onayla(2026, 9));
        // The next period is the month after the last sealed one.
        Assert.Equal((2026, 10), NobetDonemIslemleri.SonrakiDonem());
        Assert.NotSame(NobetGecmisi.Bos, NobetDonemIslemleri.Gecmis());
    }
}
