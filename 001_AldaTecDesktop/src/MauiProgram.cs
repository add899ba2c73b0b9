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

public static partial class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();
        builder.Services.AddMauiBlazorWebView();
        OrtakServisleriKur((builder.Services, builder.Logging));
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
