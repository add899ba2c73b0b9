/*
 * Renders the not-found page: it sets the window title and shows an empty-state block with a
 * search icon, a short explanation and a primary link back to the overview. The router in `Routes`
 * uses it for unmatched addresses.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using AldaTec.UI.Bilesenler;

namespace AldaTec.Desktop.Components.Sayfalar;

/// <summary>
/// Besides being the router's `NotFoundPage`, this page is also reachable directly at this address.
/// </summary>
[Route("/bulunamadi")]
public class Bulunamadi : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<PageTitle>(0);
        b.AddAttribute(1, "ChildContent", (RenderFragment)(baslik =>
        {
            baslik.AddMarkupContent(2, "Sayfa bulunamadı — AldaTec");
        }));
        b.CloseComponent();
        b.AddMarkupContent(3, "\n\n");

        b.OpenComponent<BosDurum>(4);
        b.AddComponentParameter(5, "SimgeAdi", "ara");
        b.AddComponentParameter(6, "Baslik", "Bu sayfa yok");
        b.AddComponentParameter(7, "Aciklama", "Bağlantı eskimiş olabilir.");
        // `Eylem` is passed as a render fragment, so `BosDurum` decides where the action link is
        // placed.
        b.AddAttribute(8, "Eylem", (RenderFragment)(eylem =>
        {
            eylem.OpenElement(9, "a");
            eylem.AddAttribute(10, "href");
            eylem.AddAttribute(11, "class", "dgm dgm-birincil");
            eylem.OpenComponent<Simge>(12);
            eylem.AddComponentParameter(13, "Ad", "ana-sayfa");
            eylem.AddComponentParameter(14, "Boyut", 15);
            eylem.CloseComponent();
            eylem.AddMarkupContent(15, " Genel bakışa dön\n        ");
            eylem.CloseElement();
        }));
        b.CloseComponent();
    }
}
