/*
 * Turkish is made the default culture for new threads. A single HataYakalayici collects
 * warning-level logs and unhandled exceptions from both the AppDomain and unobserved tasks. The
 * services are then registered. Interface registrations forward to the concrete singletons, so
 * both names resolve to one instance.
 */
using System.Globalization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using AldaTec.Desktop.Servisler;
using AldaTec.Lisans;
using AldaTec.Servisler;
using AldaTec.UI.Servisler;

namespace AldaTec.Desktop;

public static partial class MauiProgram
{
    /// <summary>
    /// CreateMauiApp'in MAUI türü kullanmayan kısmı: kültür, hata yakalayıcı ve günlük sağlayıcısı,
    /// servis kayıtları. MAUI olmayan bir ana makine de aynı kurulumu buradan alır.
    /// </summary>
    public static void OrtakServisleriKur((IServiceCollection Services, ILoggingBuilder Logging) builder)
    {
        // Sayı/tarih ayraçları (3023, 23:45, 15.07.2026) tarayıcı dil ayarından değil,
        // programın kendi diyalogları gibi TR.
        var tr = new CultureInfo("tr-TR");
        // These defaults apply to threads that have not set their own culture.
        CultureInfo.DefaultThreadCurrentCulture = tr;
        CultureInfo.DefaultThreadCurrentUICulture = tr;
        // One instance is both registered and passed to the log provider and the handlers below,
        // so logs and crashes reach the same collector.
        var hataYakalayici = new HataYakalayici();
        builder.Services.AddSingleton(hataYakalayici);
        builder.Logging.AddProvider(new HataGunlukSaglayici(hataYakalayici));
        // Messages below Warning never reach the provider.
        builder.Logging.SetMinimumLevel(Microsoft.Extensions.Logging.LogLevel.Warning);

        AppDomain.CurrentDomain.UnhandledException += (_, olay) =>
            hataYakalayici.Bildir("AppDomain", olay.ExceptionObject as Exception);
        TaskScheduler.UnobservedTaskException += (_, olay) =>
        {
            hataYakalayici.Bildir("Task", olay.Exception);
            // Marking the exception observed stops the runtime from escalating it further after it
            // has been reported.
            olay.SetObserved();
        };
        builder.Services.AddSingleton<AldaTec.Lisans.IDonanimIdProvider, AldaTec.Desktop.Servisler.DonanimIdSaglayici>();
        builder.Services.AddSingleton<AldaTec.Lisans.ILisansDepo, AldaTec.Desktop.Servisler.LisansDepo>();
        builder.Services.AddSingleton<AldaTec.Lisans.LisansServisi>();
        builder.Services.AddSingleton<AldaTec.Desktop.Servisler.MasaustuOturum>();
        builder.Services.AddSingleton<AldaTec.Servisler.ProgramOturumu>();
        builder.Services.AddSingleton<ModulYetkileri>();
        builder.Services.AddSingleton(SunucuAyarlari.Yukle());
        builder.Services.AddSingleton<AldaTec.Desktop.Servisler.SunucuIstemcisi>();
        // Forwarding resolves the interface to the same SunucuIstemcisi singleton rather than
        // building a second instance with its own HttpClient.
        builder.Services.AddSingleton<AldaTec.Servisler.ISunucuYedekIstemcisi>(sp => sp.GetRequiredService<AldaTec.Desktop.Servisler.SunucuIstemcisi>());
        builder.Services.AddSingleton<AldaTec.Desktop.Servisler.GuncellemeServisi>();
        builder.Services.AddSingleton<AldaTec.Servisler.DagitimServisi>();
        builder.Services.AddSingleton<AldaTec.Servisler.YedekServisi>();
        // Scoped services get one instance per scope, not one for the whole app.
        builder.Services.AddScoped<Bildirimci>();
        builder.Services.AddScoped<TemaServisi>();
        builder.Services.AddSingleton<AldaTec.Desktop.Servisler.BelgeCikti>();
        // The interface resolves to the same BelgeCikti singleton, so the WebView2 attached
        // through Baglan is visible to users of IBelgeCikti.
        builder.Services.AddSingleton<AldaTec.UI.Servisler.IBelgeCikti>(sp => sp.GetRequiredService<AldaTec.Desktop.Servisler.BelgeCikti>());
    }
}
