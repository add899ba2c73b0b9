/*
 * Windows entry point for the WinUI host: the constructor loads its XAML, and CreateMauiApp hands
 * app construction to MauiProgram.
 */
using Microsoft.Maui;
using Microsoft.Maui.Hosting;

namespace AldaTec.Desktop.WinUI;

/// <summary>Windows başlangıcı: MAUI uygulamasını MauiProgram kurar.</summary>
public partial class App : MauiWinUIApplication
{
    public App()
    {
        InitializeComponent();
    }

    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
