/*
 * Blazor page routed at /degisiklik-gunlugu, built with direct render-tree calls: PageTitle sets
 * the browser tab title, SayfaBasligi renders a header from a title, icon name and description,
 * and GunlukGovdesi follows with no parameters.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using AldaTec.UI.Bilesenler;

namespace AldaTec.UI.Sayfalar;

[Route("/degisiklik-gunlugu")]
public class DegisiklikGunluguSayfasi : ComponentBase { protected override void BuildRenderTree(RenderTreeBuilder b) {
    b.OpenComponent<PageTitle>(0);
    // PageTitle's text arrives as its ChildContent fragment, which writes into its own builder.
    b.AddAttribute(1, "ChildContent", (RenderFragment)((baslik) => {
        baslik.AddMarkupContent(2, "Değişiklik günlüğü — AldaTec");
    }
    ));
    b.CloseComponent();
    b.AddMarkupContent(3, "\n\n\n");
    b.OpenComponent<SayfaBasligi>(4);
    b.AddComponentParameter(5, "Baslik", "Değişiklik günlüğü");
    // The /degisenler page passes the same "degisen" icon name.
    b.AddComponentParameter(6, "SimgeAdi", "degisen");
    b.AddComponentParameter(7, "Aciklama", "Panoda ne zaman ne değişti. Her satırın yanında o değişiklikten önceki programın tam hâli durur; “Bu ana dön” ile o saate geri dönebilirsiniz.");
    b.CloseComponent();
    b.AddMarkupContent(8, "\n\n");
    b.OpenComponent<GunlukGovdesi>(9);
    b.CloseComponent();
}
}
