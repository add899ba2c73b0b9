/*
 * Tests for the local backup service: taking, listing, restoring and deleting a backup, and
 * importing backup archives. A backup is a zip holding the school database named after the
 * customer number, and imports from another customer or of broken bytes are refused without
 * changing the list.
 */
using System.IO.Compression;
using AldaTec.Servisler;
using AldaTec.Veri;

namespace AldaTec.Tests;

[Collection(nameof(OkulDosyasi))]
public sealed class YedekTestleri
{
    [Fact]
    public async Task Yedek_AlinirListelenirGeriYuklenirSilinir()
    {
        using var dosya = new OkulDosyasi();
        var servis = new YedekServisi(new ProgramOturumu());
        KayitIslemleri.SinifEkle("9-A");

        var yedek = await servis.AlAsync();
        // This class is added and saved after the backup, so the restore must bring back only 9-A.
        KayitIslemleri.SinifEkle("9-B");
        Uygulama.Kaydet();

        Assert.Equal(yedek, Assert.Single(servis.Listele()));
        Assert.StartsWith(Path.Combine(dosya.Klasor, "yedekler"), yedek.Yol);
        using (var zip = ZipFile.OpenRead(yedek.Yol))
            Assert.Equal("okul_7.db", Assert.Single(zip.Entries).Name);

        await servis.GeriYukleAsync(yedek);
        Assert.Equal(["9-A"], VeriDeposu.Aktif.SinifListesi.Select(s => s.Adi));

        servis.Sil(yedek);
        Assert.Empty(servis.Listele());
    }

    [Fact]
    public async Task IceAktar_BaskaOkulunYedeginiReddeder()
    {
        using var dosya = new OkulDosyasi(musteriId: 7);
        var servis = new YedekServisi(new ProgramOturumu());
        var yedek = await servis.AlAsync();
        var baskaOkul = Path.Combine(dosya.Klasor, "baska.zip");
        using (var zip = ZipFile.Open(baskaOkul, ZipArchiveMode.Create))
            zip.CreateEntryFromFile(Uygulama.VeritabaniYolu, "okul_9.db");

        // The archive holds a database named for customer 9, so importing it is refused with the
        // other-school message.
        var hata = Assert.Throws<InvalidOperationException>(() => servis.IceAktar("okul_9_yedek.zip", File.ReadAllBytes(baskaOkul)));
        Assert.Contains("başka bir okula ait", hata.Message);
        Assert.Throws<InvalidOperationException>(() => servis.IceAktar("bozuk.zip", [1, 2, 3]));
        Assert.Equal(yedek, Assert.Single(servis.Listele()));

        // Importing the service's own backup adds a second entry at a different path.
        var alinan = servis.IceAktar(yedek.DosyaAdi, servis.Oku(yedek));
        Assert.Equal(2, servis.Listele().Count);
        Assert.NotEqual(yedek.Yol, alinan.Yol);
    }
}
