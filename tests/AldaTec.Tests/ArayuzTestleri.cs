/*
 * bUnit tests that render the program's Blazor pages against a small test school and drive them
 * like a user. Each test opens an OkulDosyasi, builds a KucukOkul, places lessons, renders one
 * component and clicks buttons by their visible text. It then checks the markup, the notifications
 * the component raised and the lessons' placed-hour counters. The constructor registers the
 * instances held in the fields as singletons, so a test can read or change the same notifier,
 * session and module permissions that the components are given.
 */
using AldaTec.Servisler;
using AldaTec.UI.Bilesenler;
using AldaTec.UI.Duzen;
using AldaTec.UI.Sayfalar;
using AldaTec.UI.Servisler;
using AldaTec.Veri;
using AldaTec.Veri.Algoritma;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace AldaTec.Tests;

/// <summary>
/// All test classes in the OkulDosyasi collection share the static VeriDeposu.Aktif data, and xUnit
/// runs the tests of one collection one after another, so they cannot overwrite each other's
/// school.
/// </summary>
[Collection(nameof(OkulDosyasi))]
public sealed class ArayuzTestleri : BunitContext
{
    private readonly ProgramOturumu _oturum = new();
    private readonly Bildirimci _bildirimci = new();
    private readonly ModulYetkileri _yetkiler = new();

    public ArayuzTestleri()
    {
        // In Loose mode, JS calls the test has not set up return default values instead of failing
        // the render.
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddSingleton(_oturum);
        // The backup service is built on the same session object the pages receive, so resets and
        // restores go through the session the tests inspect.
        Services.AddSingleton(new YedekServisi(_oturum));
        Services.AddSingleton(_bildirimci);
        Services.AddSingleton(_yetkiler);
        Services.AddSingleton<TemaServisi>();
    }

    /// <summary>
    /// Matches the whole trimmed button text, so "Temizle" finds only the confirm button and not
    /// "Seçilenleri temizle". First throws if no button has that text, which fails the test at the
    /// missing button. The component is returned so calls can be chained.
    /// </summary>
    private static IRenderedComponent<TC> Tikla<TC>(IRenderedComponent<TC> bilesen, string metin) where TC : IComponent
    {
        bilesen.FindAll("button").First(b => b.TextContent.Trim() == metin).Click();
        return bilesen;
    }

    [Fact]
    public void DagitimiTemizle_SecilenleriKaldirir_BildirimleSoyler_YanlisParolayiReddeder()
    {
        using var dosya = new OkulDosyasi();
        var okul = new KucukOkul();
        HucreIslemleri.DagitimOncesiHesapla();
        // Two hours of Dersler[0] (9-A Matematik) are placed on day 1, hours 1 and 2; these two
        // are what the cleaning must remove.
        PanoIslemleri.Yerlestir(1, 1, okul.Dersler[0].No);
        PanoIslemleri.Yerlestir(1, 2, okul.Dersler[0].No);
        Uygulama.Kaydet();
        var sayfa = Render<DagitimiTemizle>();

        Tikla(sayfa, "Seçilenleri temizle");
        // The first click picks the selected-lessons action and this one confirms it.
        Tikla(sayfa, "Temizle");

        // The notice is raised after asynchronous work, so the assertion is retried until the two
        // placed hours are reported.
        sayfa.WaitForAssertion(() => Assert.Contains(_bildirimci.Liste, b => b.Metin == "2 ders saati kaldırıldı."));
        Assert.Equal(0, okul.Dersler[0].YerlesmisSaat);

        Tikla(sayfa, "Verileri temizle");
        sayfa.Find("input[type=password]").Input("yanlış-parola");
        Tikla(sayfa, "Yedekle ve temizle");
        // The wrong password is rejected on the page, and the three classes KucukOkul made are
        // still present.
        Assert.Contains("Parola yanlış.", sayfa.Markup);
        Assert.Equal(3, VeriDeposu.Aktif.SinifSayisi);
    }

    [Fact]
    public async Task TumVeriyiSifirla_OnceYedekAlir_SonraVeriyiBosaltir()
    {
        using var dosya = new OkulDosyasi();
        new KucukOkul();
        Uygulama.Kaydet();
        var yedekler = Services.GetRequiredService<YedekServisi>();

        // The reset returns the backup it took first. The tests check that this backup file
        // exists, that the data is then empty with a single program left, and that restoring it
        // brings the three classes back.
        var yedek = await yedekler.TumVeriyiSifirlaAsync();

        Assert.True(File.Exists(yedek.Yol));
        Assert.True(Uygulama.Hazir);
        Assert.Equal(0, VeriDeposu.Aktif.SinifSayisi);
        Assert.Single(VeriDeposu.Aktif.ProgramListesi);
        await yedekler.GeriYukleAsync(yedek);
        Assert.Equal(3, VeriDeposu.Aktif.SinifSayisi);
    }

    [Fact]
    public async Task Degisenler_FotograftanSonrakiDegisikligiListeler_VeFotografaDoner()
    {
        using var dosya = new OkulDosyasi();
        var okul = new KucukOkul();
        HucreIslemleri.DagitimOncesiHesapla();
        // The baseline is taken before the Physics hour is placed, so the changes view lists that
        // placement, and returning to the baseline removes it.
        YerlesimAnligi.TemelAl("test");
        var govde = Render<DegisenlerGovdesi>();

        // The edit goes through the session's YazAsync inside the renderer's dispatcher, so the
        // component sees the change as it would from a real edit.
        await govde.InvokeAsync(() => _oturum.YazAsync(() => PanoIslemleri.Yerlestir(2, 3, okul.Dersler[2].No)));

        govde.WaitForAssertion(() => Assert.Contains("9-A Fizik kondu", govde.Markup));
        Tikla(govde, "Fotoğrafa dön");
        Tikla(govde, "Dön");
        govde.WaitForAssertion(() => Assert.Equal(0, okul.Dersler[2].YerlesmisSaat));
        Assert.Contains("Değişiklik yok", govde.Markup);
    }

    [Fact]
    public async Task DegisiklikGunlugu_DuzenlemeyiListeler_BuAnaDonunceGeriAlir()
    {
        using var dosya = new OkulDosyasi();
        var okul = new KucukOkul();
        HucreIslemleri.DagitimOncesiHesapla();
        await _oturum.YazAsync(() => PanoIslemleri.Yerlestir(4, 2, okul.Dersler[0].No));
        var sayfa = Render<DegisiklikGunluguSayfasi>();

        // Exactly one row is expected for the single placement made through the session.
        var satir = sayfa.FindAll("button.satir").Single();
        Assert.Contains("9-A Matematik kondu", satir.TextContent);
        satir.Click();
        Tikla(sayfa, "Bu ana dön");
        Tikla(sayfa, "Dön");

        sayfa.WaitForAssertion(() => Assert.Equal(0, okul.Dersler[0].YerlesmisSaat));
        // After the return, Listele counts two entries against the one row shown before it, so
        // returning to a moment does not erase the log.
        Assert.Equal(2, DegisiklikGunlugu.Listele().Count);
    }

    [Fact]
    public void AnaDuzen_LisansindaOlmayanModulunSayfasiniGizler()
    {
        using var dosya = new OkulDosyasi();
        // The address is set before rendering, so the layout judges the dagitimi-temizle page.
        Services.GetRequiredService<NavigationManager>().NavigateTo("dagitimi-temizle");
        RenderFragment govde = b => b.AddContent(0, "sayfa içeriği");

        // _yetkiler starts with no modules, so the layout hides both the page body and the menu
        // link.
        var duzen = Render<AnaDuzen>(p => p.Add(d => d.Body, govde));

        Assert.Contains("Bu bölüm lisansınızda yok", duzen.Markup);
        Assert.DoesNotContain("sayfa içeriği", duzen.Markup);
        Assert.Empty(duzen.FindAll("a[href='dagitimi-temizle']"));

        // Granting DersDagitim on the dispatcher makes the layout re-render with the body and
        // exactly one link.
        duzen.InvokeAsync(() => _yetkiler.Ayarla([AldaTec.Lisans.Modul.DersDagitim]));
        duzen.WaitForAssertion(() => Assert.Contains("sayfa içeriği", duzen.Markup));
        Assert.Single(duzen.FindAll("a[href='dagitimi-temizle']"));
    }
}
