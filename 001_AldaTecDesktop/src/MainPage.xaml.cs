/*
 * Builds the main page and, once its Blazor web view is initialized, hands that view's WebView2
 * core to the BelgeCikti service taken from the app's service container.
 */
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Web.WebView2.Core;
using AldaTec.Desktop.Servisler;

namespace AldaTec.Desktop;

public partial class MainPage : ContentPage
{
    public MainPage()
    {
        InitializeComponent();
        blazorWebView.BlazorWebViewInitialized += (_, olay) =>
        {
            // The hand-off is silently skipped when the platform view or its CoreWebView2 is null,
            // or when no BelgeCikti service is registered.
            if (olay.WebView?.CoreWebView2 is { } coreWebView2)
                IPlatformApplication.Current?.Services.GetService<AldaTec.Desktop.Servisler.BelgeCikti>()?
                    .Baglan(coreWebView2);
        };
    }
}
