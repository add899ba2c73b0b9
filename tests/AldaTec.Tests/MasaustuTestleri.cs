/*
 * Tests for the desktop session MasaustuOturum: the startup licence check, key entry, opening the
 * school database, and the error reporter HataYakalayici. xUnit makes a new instance for each
 * test, so each test gets its own temporary data folder. The licence store is the in-memory
 * BellekDepo, so reads and saved keys can be checked. Dispose releases the SQLite connections
 * before deleting the folder, so the database files can be removed.
 */
using System.Reflection;
using AldaTec.Desktop.Servisler;
using AldaTec.Lisans;
using AldaTec.Servisler;
using AldaTec.Veri;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace AldaTec.Tests;

[Collection(nameof(OkulDosyasi))]
public sealed class MasaustuTestleri : IDisposable
{
    private readonly string _klasor = Path.Combine(Path.GetTempPath(), "aldatec-masaustu-" + Guid.NewGuid().ToString("N"));
    private readonly BellekDepo _depo = new(null);
    private readonly ModulYetkileri _yetkiler = new();
    private readonly ProgramOturumu _program = new();
    private readonly MasaustuOturum _oturum;

    public MasaustuTestleri()
    {
        // The school database is created under the per-test folder instead of the program's own
        // data folder.
        _oturum = new MasaustuOturum(new LisansServisi(new SabitDonanim("BU-BILGISAYAR"), _depo), _yetkiler, _program)
        {
            VeriKlasoru = _klasor,
        };
    }

    public void Dispose()
    {
        SqliteDeposu.BaglantilariSerbestBirak();
        // Tests that never open a school leave no folder to delete.
        try { Directory.Delete(_klasor, recursive: true); } catch (DirectoryNotFoundException) { }
    }

    [Fact]
    public async Task AnahtarYok_LisansEkraniIster_DenetimBirKezYapilir()
    {
        var degisti = 0;
        _oturum.Degisti += () => degisti++;
        Assert.Equal(OturumDurumu.Basliyor, _oturum.Durum);

        // Two overlapping starts and a later third must share one check. The store is read once,
        // and Degisti fires once, giving (1, 1).
        await Task.WhenAll(_oturum.BaslatAsync(), _oturum.BaslatAsync());
        await _oturum.BaslatAsync();

        Assert.Equal(OturumDurumu.LisansGerekli, _oturum.Durum);
        Assert.Equal(LisansDurum.Yok, _oturum.SonSonuc!.Durum);
        Assert.Equal((1, 1), (_depo.Okuma, degisti));
        Assert.Equal(AesLisansSifreleyici.KarsilikKoduUret("BU-BILGISAYAR"), _oturum.KarsilikKodu);
    }

    [Fact]
    public async Task ReddedilenAnahtar_KaydedilmezVeOkulAcilmaz()
    {
        await _oturum.BaslatAsync();

        // The key is rejected, so nothing is saved, the licence screen stays, and module
        // permissions are never loaded.
        await _oturum.AnahtarGirAsync("  bozuk-anahtar  ");

        Assert.Equal(OturumDurumu.LisansGerekli, _oturum.Durum);
        Assert.Null(_depo.Anahtar);
        Assert.False(_yetkiler.Yuklendi);
    }

    [Fact]
    public void LisansSonrasi_OkulDosyasiAcilir_ProgramOturumuHazirOlur()
    {
        var duyuruldu = false;
        _program.Degisti += () => duyuruldu = true;

        // The database is named after customer 41. A licence listing only EskiDersProgrami still
        // grants the DersDagitim permission, as the assertions below show.
        _oturum.OkuluAc(new LisansBilgisi { MusteriId = 41, ModulIdleri = [Modul.EskiDersProgrami] });

        Assert.Equal(OturumDurumu.Hazir, _oturum.Durum);
        Assert.True(File.Exists(Path.Combine(_klasor, "okul_41.db")));
        Assert.True(Uygulama.Hazir);
        Assert.Equal(41, Uygulama.MusteriId);
        Assert.NotNull(_program.AktifProgram);
        Assert.True(_yetkiler.Var(Modul.DersDagitim));
        Assert.True(duyuruldu);
    }

    [Fact]
    public void SayfaYokkenGelenHatadanSonra_SonrakiHataPencereAcar()
    {
        // Points the app-data and cache folders into the test folder before the reporter is
        // created.
        FileSystem.Current.Ayarla(Path.Combine(_klasor, "uygulama"), Path.Combine(_klasor, "onbellek"));
        var hatalar = new HataYakalayici();
        // The private flag is read by reflection to see when the first report has finished.
        var pencereAcildi = typeof(HataYakalayici).GetField("_pencereAcildi", BindingFlags.NonPublic | BindingFlags.Instance)!;
        var (eskiUygulama, eskiCikti, cikti) = (Application.Current, Console.Error, new StringWriter());
        // Error output is captured in a synchronized writer because the report writes it from
        // another thread. The finally block puts the original writer and Application back.
        Console.SetError(TextWriter.Synchronized(cikti));
        try
        {
            Application.Current = null;
            hatalar.Bildir("Başlangıç", new InvalidOperationException("sayfa yokken"));
            // The window call runs on another thread and finds no page.
            Assert.True(SpinWait.SpinUntil(() => !(bool)pencereAcildi.GetValue(hatalar)!, TimeSpan.FromSeconds(10)));

            Application.Current = new Application(null!);
            hatalar.Bildir("Sayfa", new InvalidOperationException("sayfa varken"));
            // The second error reaches the captured error output, while the first one was still
            // written to the log file.
            Assert.True(SpinWait.SpinUntil(() => cikti.ToString().Contains("sayfa varken"), TimeSpan.FromSeconds(10)));
            Assert.Contains("sayfa yokken", File.ReadAllText(hatalar.DosyaYolu));
        }
        finally
        {
            Console.SetError(eskiCikti);
            Application.Current = eskiUygulama;
        }
    }

    [Fact]
    public void BozukOkulDosyasi_VeriHatasiVerir()
    {
        Directory.CreateDirectory(_klasor);
        // A plain-text file under the expected database name makes the open fail, and the message
        // names that file.
        File.WriteAllText(Path.Combine(_klasor, "okul_41.db"), "bu bir SQLite dosyası değil, yalnızca düz metin");

        _oturum.OkuluAc(new LisansBilgisi { MusteriId = 41, ModulIdleri = [Modul.DersDagitim] });

        Assert.Equal(OturumDurumu.VeriHatasi, _oturum.Durum);
        Assert.StartsWith("Okul verisi açılamadı (okul_41.db)", _oturum.SonSonuc!.Mesaj);
    }
}
