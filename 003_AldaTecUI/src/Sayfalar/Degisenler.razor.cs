/*
 * Blazor page routed at /degisenler, written as direct render-tree calls: PageTitle sets the
 * browser tab title, SayfaBasligi shows a header from a title, icon name and description, then
 * DegisenlerGovdesi follows with no parameters.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using AldaTec.UI.Bilesenler;

namespace AldaTec.UI.Sayfalar;

[Route("/degisenler")]
public class Degisenler : ComponentBase { protected override void BuildRenderTree(RenderTreeBuilder b) {
    // Sequence numbers stay literal and rise in source order, because Blazor's diff matches frames
    // between renders by them.
    b.OpenComponent<PageTitle>(0);
    b.AddAttribute(1, "ChildContent", (RenderFragment)((baslik) => {
        baslik.AddMarkupContent(2, "Değişenler — AldaTec");
    }
    ));
    b.CloseComponent();
    b.AddMarkupContent(3, "\n\n\n");
    b.OpenComponent<SayfaBasligi>(4);
    b.AddComponentParameter(5, "Baslik", "Değişenler");
    b.AddComponentParameter(6, "SimgeAdi", "degisen");
    b.AddComponentParameter(7, "Aciklama", "Alınan fotoğrafa göre panoda ne değişti. Duyurulmuş bir programı korumak için kullanın.");
    b.CloseComponent();
    b.AddMarkupContent(8, "\n\n");
    b.OpenComponent<DegisenlerGovdesi>(9);
    b.CloseComponent();
}
}
