/*
 * Builds the app's root: `LisansKapisi` wraps a `Router` that resolves pages from the desktop
 * assembly and from the assembly containing `AnaDuzen`. Matched routes render in `AnaDuzen` by
 * default, and unmatched ones render `Bulunamadi`.
 */
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using AldaTec.Desktop.Components.Sayfalar;
using AldaTec.UI.Duzen;

namespace AldaTec.Desktop.Components;

/// <summary>
/// Masaüstü yönlendiricisi: UI kütüphanesindeki sayfalar + yerel sayfalar.
/// </summary>
public class Routes : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        // The router is passed as the gate's child content, so no route is resolved until the
        // license check allows it.
        b.OpenComponent<LisansKapisi>(0);
        b.AddAttribute(1, "ChildContent", (RenderFragment)(kapi =>
        {
            kapi.OpenComponent<Router>(2);
            kapi.AddComponentParameter(3, "AppAssembly", typeof(MauiProgram).Assembly);
            // Adds the UI library's assembly so its routable pages are found alongside the local
            // ones.
            kapi.AddComponentParameter(4, "AdditionalAssemblies", new Assembly[] { typeof(AnaDuzen).Assembly });
            kapi.AddComponentParameter(5, "NotFoundPage", typeof(Bulunamadi));
            kapi.AddAttribute(6, "Found", (RenderFragment<RouteData>)(routeData => sayfa =>
            {
                sayfa.OpenComponent<RouteView>(7);
                sayfa.AddComponentParameter(8, "RouteData", routeData);
                sayfa.AddComponentParameter(9, "DefaultLayout", typeof(AnaDuzen));
                sayfa.CloseComponent();
                sayfa.AddMarkupContent(10, "\n            ");
                // After each navigation, focus moves to the first `h1` of the new page.
                sayfa.OpenComponent<FocusOnNavigate>(11);
                sayfa.AddComponentParameter(12, "RouteData", routeData);
                sayfa.AddComponentParameter(13, "Selector", "h1");
                sayfa.CloseComponent();
            }));
            kapi.CloseComponent();
        }));
        b.CloseComponent();
    }
}
