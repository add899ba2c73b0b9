/*
 * Decides what the whole app shows from the session state. While `Basliyor`, it shows a loading
 * splash. While `Hazir`, it shows the child content with two named cascaded fragments: an update
 * strip and an update button. Any other state shows `LisansEkrani`. The session check runs only
 * after the first render, so the splash appears first, and because the child content (the router
 * in `Routes`) is rendered only in the `Hazir` branch, routing does not start before the check
 * ends. `Degisti` triggers re-renders as the state moves on.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using AldaTec.Desktop.Servisler;

namespace AldaTec.Desktop.Components;

/// <summary>
/// Uygulamanın geri kalanını yalnız geçerli lisansda gösterir. Denetimi ilk çizimden
/// sonra başlatır; yönlendirici denetim bitmeden başlamaz.
/// </summary>
public class LisansKapisi : ComponentBase, IDisposable
{
    [Inject] private MasaustuOturum Oturum { get; set; } = default!;

    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Düzenin üst şeridine basamaklanan güncelleme şeridi.
    /// </summary>
    private readonly RenderFragment _ustSerit = b =>
    {
        b.OpenComponent<GuncellemeSeridi>(11);
        b.CloseComponent();
    };

    /// <summary>
    /// Raf başlığına eklenen güncelleme düğmesi.
    /// </summary>
    private readonly RenderFragment _rafBaslikEki = b =>
    {
        b.OpenComponent<GuncellemeDugmesi>(12);
        b.CloseComponent();
    };

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        // The `default` branch covers every state other than `Basliyor` and `Hazir`, including
        // data errors, and hands them all to the license screen.
        switch (Oturum.Durum)
        {
            case OturumDurumu.Basliyor:
                b.AddMarkupContent(0, "<div class=\"flex h-dvh items-center justify-center\"><div class=\"flex flex-col items-center gap-3\"><img src=\"_content/AldaTec.UI/logo/logo.svg\" alt width=\"56\" height=\"56\">\r\n                <p class=\"text-sm text-murekkep-500\">Lisans denetleniyor…</p></div></div>");
                break;

            case OturumDurumu.Hazir:
                // Two nested `CascadingValue<RenderFragment>` components, told apart by the names
                // `UstSerit` and `RafBaslikEki`, so a consumer must request the matching name to
                // get the right fragment.
                b.OpenComponent<CascadingValue<RenderFragment>>(1);
                b.AddComponentParameter(2, "Name", "UstSerit");
                b.AddComponentParameter(3, "Value", _ustSerit);
                b.AddComponentParameter(4, "ChildContent", (RenderFragment)(serit =>
                {
                    serit.OpenComponent<CascadingValue<RenderFragment>>(5);
                    serit.AddComponentParameter(6, "Name", "RafBaslikEki");
                    serit.AddComponentParameter(7, "Value", _rafBaslikEki);
                    serit.AddComponentParameter(8, "ChildContent", (RenderFragment)(icerik =>
                    {
                        icerik.AddContent(9, ChildContent);
                    }));
                    serit.CloseComponent();
                }));
                b.CloseComponent();
                break;

            default:
                b.OpenComponent<LisansEkrani>(10);
                b.CloseComponent();
                break;
        }
    }

    protected override void OnInitialized()
        => Oturum.Degisti += Yenile;

    /// <summary>
    /// Starting the session in the first `OnAfterRenderAsync` means the splash is already on screen
    /// while `BaslatAsync` runs; later renders do not start it again.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool ilkKez)
    {
        if (ilkKez)
            await Oturum.BaslatAsync();
    }

    private void Yenile() => InvokeAsync(StateHasChanged);

    public void Dispose() => Oturum.Degisti -= Yenile;
}
