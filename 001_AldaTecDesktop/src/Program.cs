/*
 * Defines the application object, whose CreateWindow builds the single starting window around a
 * new MainPage with a fixed title and a requested size.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Microsoft.UI.Windowing;
using Microsoft.Web.WebView2.Core;
using Microsoft.UI.Xaml;
using AldaTec.Desktop.Servisler;
using AldaTec.Lisans;
using AldaTec.Servisler;
using AldaTec.UI.Servisler;
using Windows.Graphics;
using WinRT.Interop;

namespace AldaTec.Desktop;

public partial class App : Microsoft.Maui.Controls.Application
{
    public App()
    {
        InitializeComponent();
    }

    /// <summary>
    /// activationState is ignored, and each call returns a fresh window with its own MainPage. On
    /// Windows the lifecycle hook set up in MauiProgram maximizes the window afterwards, so 1440 by
    /// 900 is only the restored size.
    /// </summary>
    protected override Microsoft.Maui.Controls.Window CreateWindow(Microsoft.Maui.IActivationState? activationState) =>
        new(new MainPage())
        {
            Title  = "AldaTec — Haftalık Ders Programı",
            Width  = 1440,
            Height = 900
        };
}
