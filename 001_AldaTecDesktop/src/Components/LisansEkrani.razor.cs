/*
 * Renders the license activation screen, which shows this computer's reply code with a copy
 * button, a box for pasting the license key, and the folders from which a `lisans.txt` key file is
 * picked up automatically. A pasted key goes through `AnahtariUygulaAsync` to
 * `MasaustuOturum.AnahtarGirAsync`, and a rejected key's message is shown under the box. Banners
 * at the top come from the shared session state: `Durum` and `SonSonuc`. The component subscribes
 * to the session's `Degisti` event when it is initialised and unsubscribes in `Dispose`, so that
 * outside session changes redraw it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using AldaTec.Desktop.Servisler;
using AldaTec.Lisans;
using AldaTec.UI.Bilesenler;

namespace AldaTec.Desktop.Components;

/// <summary>
/// Lisans etkinleştirme ekranı: bu bilgisayarın karşılık kodu ve anahtar girişi.
/// İnternet bağlantısı yok; her şey yerel.
/// </summary>
public class LisansEkrani : ComponentBase, IDisposable
{
    /// <summary>
    /// Used only for injection here; the clipboard copy goes through the MAUI clipboard API rather
    /// than JS interop.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = default!;
    /// <summary>
    /// Shared session whose state, last result and reply code drive every conditional part of the
    /// render.
    /// </summary>
    [Inject] private MasaustuOturum Oturum { get; set; } = default!;

    /// <summary>
    /// Bound two-way to the textarea, and updated on every input event rather than on change, so
    /// the button's disabled state follows the text as it is typed.
    /// </summary>
    private string _anahtar = "";
    /// <summary>
    /// Holds the rejection message from the last failed key attempt; it is cleared at the start of
    /// each new attempt.
    /// </summary>
    private string? _mesaj;
    /// <summary>
    /// True while a key is being verified; it disables the button and swaps its label to a spinner.
    /// </summary>
    private bool _calisiyor;
    /// <summary>
    /// Only ever set to true in this component, so after a successful copy the button keeps saying
    /// "Kopyalandı" for the component's lifetime.
    /// </summary>
    private bool _kodKopyalandi;

    /// <summary>
    /// Sequence numbers are fixed per source position for Blazor's diffing, and each branch uses
    /// its own range (5–15, 16–26, 57–65, 71–79), so they must not be renumbered or computed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "flex min-h-dvh items-center justify-center bg-murekkep-50 p-6");
        b.OpenElement(2, "div");
        b.AddAttribute(3, "class", "w-full max-w-lg");
        b.AddMarkupContent(4, "<div class=\"mb-6 flex flex-col items-center gap-2 text-center\"><img src=\"_content/AldaTec.UI/logo/logo.svg\" alt width=\"52\" height=\"52\">\n            <h1 class=\"yazi-baslik text-xl\">AldaTec</h1>\n            <p class=\"text-sm text-murekkep-500\">Haftalık Ders Programı</p></div>");

        // A data error takes priority over any license warning, and the two banners are mutually
        // exclusive; if `SonSonuc` is null the span renders empty.
        if (Oturum.Durum == OturumDurumu.VeriHatasi)
        {
            b.OpenElement(5, "div");
            b.AddAttribute(6, "class", "kart mb-4 border-hata/30 bg-hata-yumusak p-4");
            b.OpenElement(7, "p");
            b.AddAttribute(8, "class", "flex items-start gap-2 text-sm text-hata");
            b.OpenComponent<Simge>(9);
            b.AddComponentParameter(10, "Ad", "hata");
            b.AddComponentParameter(11, "Boyut", 16);
            b.AddComponentParameter(12, "Sinif", "mt-px");
            b.CloseComponent();
            b.AddMarkupContent(13, "\n                    ");
            b.OpenElement(14, "span");
            b.AddContent(15, Oturum.SonSonuc?.Mesaj);
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }
        else if (Oturum.SonSonuc is { Gecerli: false } sonuc && sonuc.Durum != LisansDurum.Yok)
        {
            b.OpenElement(16, "div");
            b.AddAttribute(17, "class", "kart mb-4 border-uyari/30 bg-uyari-yumusak p-4");
            b.OpenElement(18, "p");
            b.AddAttribute(19, "class", "flex items-start gap-2 text-sm text-uyari");
            b.OpenComponent<Simge>(20);
            b.AddComponentParameter(21, "Ad", "uyari");
            b.AddComponentParameter(22, "Boyut", 16);
            b.AddComponentParameter(23, "Sinif", "mt-px");
            b.CloseComponent();
            b.AddMarkupContent(24, "\n                    ");
            b.OpenElement(25, "span");
            b.AddContent(26, sonuc.Mesaj);
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }

        // 1. adım: bilgisayarın karşılık kodu
        b.OpenElement(27, "section");
        b.AddAttribute(28, "class", "kart mb-4 p-5");
        b.AddMarkupContent(29, "<h2 class=\"text-sm font-semibold\">1. Bu bilgisayarın kodu</h2>\n            ");
        b.AddMarkupContent(30, "<p class=\"mt-1 mb-3 text-xs text-murekkep-500\">\n                Lisans almak için bu kodu bize iletin. Kod bilgisayara özeldir ve değişmez.\n            </p>\n\n            ");
        b.OpenElement(31, "div");
        b.AddAttribute(32, "class", "flex items-center gap-2");
        b.OpenElement(33, "code");
        b.AddAttribute(34, "class", "yazi-mono flex-1 rounded-md border border-murekkep-200 bg-murekkep-50\n                             px-3 py-2.5 text-center text-lg tracking-widest select-all");
        b.AddContent(35, Oturum.KarsilikKodu);
        b.CloseElement();
        b.AddMarkupContent(36, "\n                ");
        b.OpenElement(37, "button");
        b.AddAttribute(38, "type", "button");
        b.AddAttribute(39, "class", "dgm dgm-ikincil");
        // Because the callback is created with this component as receiver, Blazor re-renders after
        // `KoduKopyala` finishes, and that is how the label switch becomes visible.
        b.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, KoduKopyala));
        b.OpenComponent<Simge>(41);
        b.AddComponentParameter(42, "Ad", "kopyala");
        b.AddComponentParameter(43, "Boyut", 15);
        b.CloseComponent();
        b.AddMarkupContent(44, "\n                    ");
        b.AddContent(45, _kodKopyalandi ? "Kopyalandı" : "Kopyala");
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(46, "\n\n        ");

        // 2. adım: lisans anahtarı
        b.OpenElement(47, "section");
        b.AddAttribute(48, "class", "kart p-5");
        b.AddMarkupContent(49, "<h2 class=\"text-sm font-semibold\">2. Lisans anahtarı</h2>\n            ");
        b.AddMarkupContent(50, "<p class=\"mt-1 mb-3 text-xs text-murekkep-500\">\n                Size verilen uzun anahtarı buraya yapıştırın.\n            </p>\n\n            ");
        b.OpenElement(51, "textarea");
        b.AddAttribute(52, "class", "alan yazi-mono h-28 resize-none text-xs");
        b.AddAttribute(53, "placeholder", "Lisans anahtarını buraya yapıştırın…");
        b.AddAttribute(54, "aria-label", "Lisans anahtarı");
        // The value is formatted from `_anahtar`, the `oninput` binder writes the textarea text
        // back, and `SetUpdatesAttributeName("value")` tells the renderer the browser already
        // changed `value`, so diffing does not overwrite the user's typing.
        b.AddAttribute(55, "value", BindConverter.FormatValue(_anahtar));
        b.AddAttribute(56, "oninput", EventCallback.Factory.CreateBinder(this, deger => _anahtar = deger, _anahtar));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();

        if (!string.IsNullOrEmpty(_mesaj))
        {
            b.OpenElement(57, "p");
            b.AddAttribute(58, "class", "mt-2 flex items-start gap-1.5 text-xs text-hata");
            b.OpenComponent<Simge>(59);
            b.AddComponentParameter(60, "Ad", "hata");
            b.AddComponentParameter(61, "Boyut", 13);
            b.AddComponentParameter(62, "Sinif", "mt-px");
            b.CloseComponent();
            b.AddMarkupContent(63, "\n                    ");
            b.OpenElement(64, "span");
            b.AddContent(65, _mesaj);
            b.CloseElement();
            b.CloseElement();
        }

        b.OpenElement(66, "button");
        b.AddAttribute(67, "type", "button");
        b.AddAttribute(68, "class", "dgm dgm-birincil mt-3 w-full");
        // Blocks a second submission while one is running and blocks empty or whitespace-only
        // keys, so `AnahtariUygulaAsync` is never reached with a blank key from this button.
        b.AddAttribute(69, "disabled", _calisiyor || string.IsNullOrWhiteSpace(_anahtar));
        b.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AnahtariUygulaAsync));
        if (_calisiyor)
        {
            b.OpenComponent<Simge>(71);
            b.AddComponentParameter(72, "Ad", "yukleniyor");
            b.AddComponentParameter(73, "Boyut", 15);
            b.AddComponentParameter(74, "Sinif", "animate-spin");
            b.CloseComponent();
            b.AddMarkupContent(75, "Doğrulanıyor…");
        }
        else
        {
            b.OpenComponent<Simge>(76);
            b.AddComponentParameter(77, "Ad", "kilit-acik");
            b.AddComponentParameter(78, "Boyut", 15);
            b.CloseComponent();
            b.AddMarkupContent(79, "Lisansı etkinleştir");
        }
        b.CloseElement();
        b.AddMarkupContent(80, "\n\n            ");

        // Anahtarı dosyadan alma yolları
        b.OpenElement(81, "details");
        b.AddAttribute(82, "class", "mt-4 text-xs text-murekkep-500");
        b.AddMarkupContent(83, "<summary class=\"cursor-pointer\">Anahtarı dosyadan almak</summary>\n                ");
        b.AddMarkupContent(84, "<p class=\"mt-2 leading-relaxed\">\n                    Anahtarı <code class=\"yazi-mono\">lisans.txt</code> adıyla kaydedip şu\n                    klasörlerden birine koyabilirsiniz; program açılışta kendiliğinden okur\n                    ve dosyayı siler:\n                </p>\n                ");
        b.OpenElement(85, "ul");
        b.AddAttribute(86, "class", "yazi-mono mt-1.5 space-y-1 break-all");
        // The folder list is re-read on every render; each item reuses sequence numbers 87 and 88,
        // which Blazor allows inside a loop.
        foreach (var yol in LisansDepo.IceAktarmaYollari())
        {
            b.OpenElement(87, "li");
            b.AddContent(88, yol);
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(89, "\n\n        ");

        b.OpenComponent<GuncellemeBolumu>(90);
        b.CloseComponent();
        b.AddMarkupContent(91, "\n\n        ");
        b.AddMarkupContent(92, "<p class=\"mt-4 text-center text-[11px] text-murekkep-400\">\n            Lisans denetimi bu bilgisayarda yapılır; internet bağlantısı gerekmez.\n        </p>");
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Paired with `Dispose`; without the unsubscribe, the session would keep calling `Yenile` on a
    /// discarded component.
    /// </summary>
    protected override void OnInitialized()
        => Oturum.Degisti += Yenile;

    /// <summary>
    /// `InvokeAsync` lets `Degisti` be raised from any thread and still re-render on the renderer's
    /// context; the returned task is not awaited.
    /// </summary>
    private void Yenile() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Copies the reply code to the system clipboard and sets the flag only when the copy succeeds;
    /// any exception leaves the label as "Kopyala".
    /// </summary>
    private async Task KoduKopyala()
    {
        try
        {
            await Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default
                .SetTextAsync(Oturum.KarsilikKodu);
            _kodKopyalandi = true;
        }
        catch
        {
            // Kopyalama dışı platformlarda sessizce geç; kod elle okunabilir.
        }
    }

    /// <summary>
    /// Setting `_calisiyor` and clearing `_mesaj` before the await lets the automatic render at the
    /// first yield show the spinner and drop the old error. A valid result sets nothing here,
    /// because leaving this screen depends on the session state that `LisansKapisi` switches on.
    /// The `finally` re-enables the button even if `AnahtarGirAsync` throws, but the exception
    /// itself is not caught.
    /// </summary>
    private async Task AnahtariUygulaAsync()
    {
        _calisiyor = true;
        _mesaj = null;
        try
        {
            var sonuc = await Oturum.AnahtarGirAsync(_anahtar);
            if (!sonuc.Gecerli)
                _mesaj = sonuc.Mesaj;
        }
        finally
        {
            _calisiyor = false;
        }
    }

    /// <summary>
    /// Removes the handler added in `OnInitialized`.
    /// </summary>
    public void Dispose() => Oturum.Degisti -= Yenile;
}
