// Stand-in for the MAUI host: the same service set-up as MauiProgram.CreateMauiApp, the Blazor
// components served on this machine instead of in a BlazorWebView.
using AldaTec.Desktop;
using AldaTec.UI.Duzen;
using Microsoft.Maui.Storage;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
FileSystem.Current.Ayarla(Klasor("Klasorler:UygulamaVerisi"), Klasor("Klasorler:Onbellek"));
MauiProgram.OrtakServisleriKur((builder.Services, builder.Logging));
builder.Services.AddRazorComponents().AddInteractiveServerComponents();

var app = builder.Build();
Microsoft.Maui.Controls.Application.Current = new(app.Lifetime);
// An unknown address shows the program's not-found page instead of a bare 404.
app.UseStatusCodePagesWithReExecute("/bulunamadi");
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<Belge>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(AnaDuzen).Assembly);
app.Run();

string Klasor(string ayar) => Path.GetFullPath(builder.Configuration[ayar]
    ?? throw new InvalidOperationException($"{ayar} ayarı yok."), builder.Environment.ContentRootPath);
