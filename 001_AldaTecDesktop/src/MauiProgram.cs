using System.Globalization;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.LifecycleEvents;
using Microsoft.UI.Windowing;
using Microsoft.Web.WebView2.Core;
using AldaTec.Desktop.Servisler;
using AldaTec.Lisans;
using AldaTec.Servisler;
using AldaTec.UI.Servisler;
using Windows.Graphics;
using WinRT.Interop;

namespace AldaTec.Desktop;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        // Sayı/tarih ayraçları (3023, 23:45, 15.07.2026) tarayıcı dil ayarından değil,
        // programın kendi diyalogları gibi TR.
        var tr = new CultureInfo("tr-TR");
        CultureInfo.DefaultThreadCurrentCulture = tr;
        CultureInfo.DefaultThreadCurrentUICulture = tr;
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();
        builder.Services.AddMauiBlazorWebView();
        var hataYakalayici = new HataYakalayici();
        builder.Services.AddSingleton(hataYakalayici);
        builder.Logging.AddProvider(new HataGunlukSaglayici(hataYakalayici));
        builder.Logging.SetMinimumLevel(Microsoft.Extensions.Logging.LogLevel.Warning);

        AppDomain.CurrentDomain.UnhandledException += (_, olay) =>
            hataYakalayici.Bildir("AppDomain", olay.ExceptionObject as Exception);
        TaskScheduler.UnobservedTaskException += (_, olay) =>
        {
            hataYakalayici.Bildir("Task", olay.Exception);
            olay.SetObserved();
        };
#if WINDOWS
        builder.ConfigureLifecycleEvents(olaylar => olaylar.AddWindows(windows =>
            windows.OnWindowCreated(pencere =>
            {
                var hwnd = WindowNative.GetWindowHandle(pencere);
                var windowId = Microsoft.UI.Win32Interop.GetWindowIdFromWindow(hwnd);
                var appWindow = AppWindow.GetFromWindowId(windowId);
                if (appWindow is null) return;
                // Açılışta ekranı doldur.
                if (appWindow.Presenter is OverlappedPresenter baslangic)
                    baslangic.Maximize();
                // Dağıtım sürerken çarpı kapatmasın.
                appWindow.Closing += (_, args) =>
                {
                    if (IPlatformApplication.Current?.Services.GetService<DagitimServisi>() is { Calisiyor: true })
                    {
                        args.Cancel = true;
                        DagitimSurerkenUyar();
                    }
                };
            })));
#endif
        builder.Services.AddSingleton<AldaTec.Lisans.IDonanimIdProvider, AldaTec.Desktop.Servisler.DonanimIdSaglayici>();
        builder.Services.AddSingleton<AldaTec.Lisans.ILisansDepo, AldaTec.Desktop.Servisler.LisansDepo>();
        builder.Services.AddSingleton<AldaTec.Lisans.LisansServisi>();
        builder.Services.AddSingleton<AldaTec.Desktop.Servisler.MasaustuOturum>();
        builder.Services.AddSingleton<AldaTec.Servisler.ProgramOturumu>();
        builder.Services.AddSingleton<ModulYetkileri>();
        builder.Services.AddSingleton(SunucuAyarlari.Yukle());
        builder.Services.AddSingleton<AldaTec.Desktop.Servisler.SunucuIstemcisi>();
        builder.Services.AddSingleton<AldaTec.Servisler.ISunucuYedekIstemcisi>(sp => sp.GetRequiredService<AldaTec.Desktop.Servisler.SunucuIstemcisi>());
        builder.Services.AddSingleton<AldaTec.Desktop.Servisler.GuncellemeServisi>();
        builder.Services.AddSingleton<AldaTec.Servisler.DagitimServisi>();
        builder.Services.AddSingleton<AldaTec.Servisler.YedekServisi>();
        builder.Services.AddScoped<Bildirimci>();
        builder.Services.AddScoped<TemaServisi>();
        builder.Services.AddSingleton<AldaTec.Desktop.Servisler.BelgeCikti>();
        builder.Services.AddSingleton<AldaTec.UI.Servisler.IBelgeCikti>(sp => sp.GetRequiredService<AldaTec.Desktop.Servisler.BelgeCikti>());
        return builder.Build();
    }

    /// <summary>Dağıtım sürerken pencere kapatılmak istenirse ilk pencerenin sayfasında uyarı gösterir.</summary>
    private static void DagitimSurerkenUyar() => MainThread.BeginInvokeOnMainThread(async () =>
    {
        try
        {
            var sayfa = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
            if (sayfa is not null)
                await sayfa.DisplayAlert("Dağıtım sürüyor",
                    "Program dağıtım yaparken kapatılamaz. Önce “Durdur” düğmesine basın, koşu bitince kapatabilirsiniz.",
                    "Tamam");
        }
        catch { }
    });
}
