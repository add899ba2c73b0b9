using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using AldaTec.UI.Bilesenler;

namespace AldaTec.UI.Sayfalar;

/// <summary>
/// Routable page at /degisiklik-gunlugu listing board changes, each kept with the full schedule
/// from before it so the board can be rolled back.
/// </summary>
[Route("/degisiklik-gunlugu")]
public class DegisiklikGunluguSayfasi : ComponentBase { protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
    __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Web.PageTitle>(0);
    __builder.AddAttribute(1, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
        __builder2.AddMarkupContent(2, "Değişiklik günlüğü — AldaTec");
    }
    ));
    __builder.CloseComponent();
    __builder.AddMarkupContent(3, "\n\n\n");
    // Reuses the "degisen" icon name also used on the changes page.
    __builder.OpenComponent<global::AldaTec.UI.Bilesenler.SayfaBasligi>(4);
    __builder.AddComponentParameter(5, "Baslik", (object?)"Değişiklik günlüğü");
    __builder.AddComponentParameter(6, "SimgeAdi", (object?)"degisen");
    __builder.AddComponentParameter(7, "Aciklama", (object?)"Panoda ne zaman ne değişti. Her satırın yanında o değişiklikten önceki programın tam hâli durur; “Bu ana dön” ile o saate geri dönebilirsiniz.");
    __builder.CloseComponent();
    __builder.AddMarkupContent(8, "\n\n");
    // GunlukGovdesi receives no parameters, so any loading or rollback happens inside that
    // component.
    __builder.OpenComponent<global::AldaTec.UI.Bilesenler.GunlukGovdesi>(9);
    __builder.CloseComponent();
}
}
