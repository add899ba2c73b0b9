using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using AldaTec.UI.Bilesenler;

namespace AldaTec.UI.Sayfalar;

/// <summary>
/// Routable page at /degisenler that shows what changed on the board against a saved snapshot;
/// DegisenlerGovdesi is given no parameters.
/// </summary>
[Route("/degisenler")]
public class Degisenler : ComponentBase { protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
    __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Web.PageTitle>(0);
    __builder.AddAttribute(1, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
        __builder2.AddMarkupContent(2, "Değişenler — AldaTec");
    }
    ));
    __builder.CloseComponent();
    __builder.AddMarkupContent(3, "\n\n\n");
    // Sequence numbers 0–9 are fixed per position so the Blazor diff can match frames between
    // renders; keep them unique and increasing when inserting content.
    __builder.OpenComponent<global::AldaTec.UI.Bilesenler.SayfaBasligi>(4);
    __builder.AddComponentParameter(5, "Baslik", (object?)"Değişenler");
    __builder.AddComponentParameter(6, "SimgeAdi", (object?)"degisen");
    __builder.AddComponentParameter(7, "Aciklama", (object?)"Alınan fotoğrafa göre panoda ne değişti. Duyurulmuş bir programı korumak için kullanın.");
    __builder.CloseComponent();
    __builder.AddMarkupContent(8, "\n\n");
    __builder.OpenComponent<global::AldaTec.UI.Bilesenler.DegisenlerGovdesi>(9);
    __builder.CloseComponent();
}
}
