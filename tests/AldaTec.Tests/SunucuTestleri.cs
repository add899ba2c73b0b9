/*
 * Tests for the update and backup calls, run against a SunucuUygulamasi started on loopback in
 * each test instance with its package and backup folders under a temporary folder. PaketYaz writes
 * the package zip the update service then checks and downloads; the download test pumps progress
 * callbacks through SiraliBaglam on one thread. Other tests check the update section's text with
 * bUnit when no address is set or the server is stopped, and send, list, read, restore-report and
 * delete backups through SunucuIstemcisi.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Security.Cryptography;
using AldaTec.Desktop.Components;
using AldaTec.Desktop.Servisler;
using AldaTec.Sunucu;
using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;

namespace AldaTec.Tests;

/// <summary>The update and backup calls against the server stand-in, run on loopback in the test.</summary>
[Collection(nameof(OkulDosyasi))]
public sealed class SunucuTestleri : IAsyncLifetime
{
    private readonly string _klasor = Path.Combine(Path.GetTempPath(), "aldatec-sunucu-" + Guid.NewGuid().ToString("N"));
    private WebApplication _sunucu = null!;
    private string PaketYolu => Path.Combine(_klasor, "paket", "AldaTec-12.004.zip");

    public async Task InitializeAsync()
    {
        // Port 0 lets the system pick a free port; the actual address is read from _sunucu.Urls
        // after start.
        _sunucu = SunucuUygulamasi.Kur([
            "--urls=http://127.0.0.1:0", $"--Klasorler:Paket={_klasor}/paket", $"--Klasorler:Yedekler={_klasor}/yedekler"]);
        await _sunucu.StartAsync();
        // The two folders passed here lie under the test folder, so what they receive is removed
        // with it in DisposeAsync.
        FileSystem.Current.Ayarla(Path.Combine(_klasor, "uygulama"), Path.Combine(_klasor, "onbellek"));
    }

    public async Task DisposeAsync()
    {
        await _sunucu.DisposeAsync();
        Directory.Delete(_klasor, recursive: true);
    }

    private SunucuIstemcisi Istemci() => new(new SunucuAyarlari { Adres = _sunucu.Urls.First() });

    /// <summary>
    /// Each entry is one million random bytes stored uncompressed, so the package is large enough
    /// for several progress reports and a rewritten package always has different content.
    /// </summary>
    private void PaketYaz(params string[] dosyalar)
    {
        using var zip = ZipFile.Open(PaketYolu, ZipArchiveMode.Create);
        foreach (var ad in dosyalar)
            using (var akis = zip.CreateEntry(ad, CompressionLevel.NoCompression).Open())
                akis.Write(RandomNumberGenerator.GetBytes(1_000_000));
    }

    [Fact]
    public async Task KontrolEt_KurulabilirPaketiBildirir()
    {
        PaketYaz("AldaTec.Desktop.exe");
        var servis = new GuncellemeServisi(Istemci());

        Assert.True(await servis.KontrolEtAsync());

        Assert.True(servis.UygulanmamisPaketVar);
        Assert.Equal(new FileInfo(PaketYolu).Length, servis.Paket!.Boyut);
        // The hash reported is the lowercase hex SHA-256 of the package file on the server.
        Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(PaketYolu))), servis.Paket.Sha256);
        Assert.StartsWith("Kurulabilir paket var", servis.Mesaj);
    }

    [Fact]
    public async Task Indir_IlerlemeyiGosterir_OzetiDogrular_BozukPaketiReddeder()
    {
        PaketYaz("AldaTec.Desktop.exe");
        var servis = new GuncellemeServisi(Istemci());
        var asamalar = new List<GuncellemeAsama>();
        var yuzdeler = new List<int>();
        // Every change event records the stage and percentage, so the whole sequence can be
        // checked afterwards.
        servis.Degisti += () => { asamalar.Add(servis.Asama); yuzdeler.Add(servis.Yuzde); };

        // Progress<T> geri çağrıları programda UI iş parçacığında, sırayla çalışır; test de öyle çalıştırır.
        await Task.Run(() => SiraliBaglam.Calistir(() => servis.IndirVeUygulaAsync()));

        Assert.Contains(GuncellemeAsama.Indiriliyor, asamalar);
        Assert.Contains(yuzdeler, y => y is > 0 and < 100);
        Assert.Contains(100, yuzdeler);
        Assert.Contains(GuncellemeAsama.Aciliyor, asamalar);
        Assert.True(File.Exists(Path.Combine(FileSystem.CacheDirectory, "guncelleme", "yeni", "AldaTec.Desktop.exe")));

        // This service checks first and so holds the old package's hash; the package is then
        // replaced, and the download no longer matches that hash.
        var bozuk = new GuncellemeServisi(Istemci());
        await bozuk.KontrolEtAsync();
        File.Delete(PaketYolu);
        PaketYaz("AldaTec.Desktop.exe", "baska.dll");
        Assert.False(await bozuk.IndirVeUygulaAsync());
        Assert.Equal(GuncellemeAsama.Hata, bozuk.Asama);
        Assert.Equal("İnen paket bozuk (özet tutmuyor). Bağlantınızı kontrol edip tekrar deneyin.", bozuk.Mesaj);
    }

    /// <summary>Gönderilen geri çağrıları tek iş parçacığında, geldikleri sırayla çalıştırır (UI iş parçacığı gibi).</summary>
    private sealed class SiraliBaglam : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback Cagri, object? Durum)> _kuyruk = [];

        /// <summary>
        /// Callbacks are queued instead of run, to be run later in order by the loop in Calistir.
        /// </summary>
        public override void Post(SendOrPostCallback d, object? state) => _kuyruk.Add((d, state));

        /// <summary>
        /// The context is set on the calling thread, so callbacks posted during the operation land
        /// in the queue; when the task ends, its continuation on the default scheduler completes
        /// the queue, which ends the loop, and without it the loop would wait forever.
        /// </summary>
        public static T Calistir<T>(Func<Task<T>> islem)
        {
            var baglam = new SiraliBaglam();
            SetSynchronizationContext(baglam);
            try
            {
                var gorev = islem();
                gorev.ContinueWith(_ => baglam._kuyruk.CompleteAdding(), TaskScheduler.Default);
                foreach (var (cagri, durum) in baglam._kuyruk.GetConsumingEnumerable()) cagri(durum);
                return gorev.GetAwaiter().GetResult();
            }
            finally { SetSynchronizationContext(null); }
        }
    }

    [Fact]
    public async Task SunucuYokVeyaKapali_BolumBunuSoyler()
    {
        await using var baglam = new BunitContext();
        baglam.Services.AddSingleton(new GuncellemeServisi(new SunucuIstemcisi(new SunucuAyarlari())));
        // With no address set, the rendered update section says no server is defined.
        Assert.Contains("Güncelleme sunucusu tanımlı değil.", baglam.Render<GuncellemeBolumu>().Markup);

        // The client is made while the server runs, then the server is stopped before the check.
        var kapali = new GuncellemeServisi(new SunucuIstemcisi(new SunucuAyarlari { Adres = _sunucu.Urls.First() }));
        await _sunucu.StopAsync();
        Assert.False(await kapali.KontrolEtAsync());
        Assert.Equal(GuncellemeAsama.Hata, kapali.Asama);
        Assert.StartsWith("Sunucuya ulaşılamadı:", kapali.Mesaj);
    }

    [Fact]
    public async Task Yedekler_GonderilirListelenirIndirilirSilinir()
    {
        using var dosya = new OkulDosyasi(musteriId: 7);
        var istemci = Istemci();
        byte[] icerik = [1, 2, 3, 4];

        // The file name starts with 7, matching the customer number of the opened school file.
        var satir = await istemci.GonderAsync("7_20261213101500.zip", icerik);

        Assert.Equal(4, satir.Boyut);
        Assert.Equal("7_20261213101500.zip", Assert.Single(await istemci.ListeleAsync()).DosyaAdi);
        var bilgi = await istemci.BilgiAsync();
        // The backup time comes from the digits in the file name.
        Assert.Equal((true, 1, new DateTime(2026, 12, 13, 10, 15, 0)), (bilgi.Var, bilgi.Adet, bilgi.Zaman));
        Assert.Equal(icerik, await istemci.IndirAsync());
        await istemci.GeriYuklemeBildirAsync(satir.DosyaAdi, "test");
        // A name starting with 9 belongs to another customer and the server refuses it.
        await Assert.ThrowsAsync<HttpRequestException>(() => istemci.GonderAsync("9_20261213101500.zip", icerik));
        Assert.True(await istemci.SilAsync(satir.DosyaAdi));
        Assert.Empty(await istemci.ListeleAsync());
        // Deleting the same backup again returns false.
        Assert.False(await istemci.SilAsync(satir.DosyaAdi));
    }
}
