/*
 * Update UI drawn by hand with RenderTreeBuilder. Three components share a base that subscribes to
 * the injected GuncellemeServisi's Degisti event on initialization and unsubscribes on Dispose, so
 * every service change re-renders whichever of them is on screen. Their buttons start a check
 * (KontrolEtAsync) or a download and install (IndirVeUygulaAsync). While the service reports
 * Calisiyor, each button is disabled and shows a spinning icon. The components differ only in when
 * they render: the strip appears with a pending package, running work or an error; the icon button
 * and the section appear only when a server is configured.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using AldaTec.Desktop.Servisler;
using AldaTec.UI.Bilesenler;

namespace AldaTec.Desktop.Components;

/// <summary>
/// Güncelleme bileşenlerinin ortak tabanı: servisi dinler, düğmeler işi başlatır.
/// </summary>
public abstract class GuncellemeBileseni : ComponentBase, IDisposable
{
    [Inject] protected GuncellemeServisi Guncelleme { get; set; } = default!;

    /// <summary>
    /// Pairs with the unsubscribe in Dispose; without it the service would keep a reference to the
    /// disposed component and keep trying to re-render it.
    /// </summary>
    protected override void OnInitialized() => Guncelleme.Degisti += Yenile;

    /// <summary>
    /// InvokeAsync runs StateHasChanged on the renderer's dispatcher, so the handler works
    /// whichever thread raises Degisti.
    /// </summary>
    private void Yenile() => InvokeAsync(StateHasChanged);

    protected Task DenetleAsync() => Guncelleme.KontrolEtAsync();

    protected Task KurAsync() => Guncelleme.IndirVeUygulaAsync();

    /// <summary>İndirme sürerken yüzde, yoksa servisin son iletisi.</summary>
    protected string DurumMetni() => Guncelleme.Asama == GuncellemeAsama.Indiriliyor
        ? Guncelleme.Yuzde >= 0 ? $"Paket iniyor… %{Guncelleme.Yuzde}" : "Paket iniyor…"
        : Guncelleme.Mesaj ?? "";

    /// <summary>
    /// The fragment's sequence numbers are local to it, so callers can embed it under any single
    /// sequence number of their own.
    /// </summary>
    protected RenderFragment Dugme(string metin, string simge, string sinif, Func<Task> is_) => b =>
    {
        b.OpenElement(0, "button");
        b.AddAttribute(1, "type", "button");
        b.AddAttribute(2, "class", sinif);
        // Disabling the button while the service is working stops a second click from starting
        // another job on top of the first.
        b.AddAttribute(3, "disabled", Guncelleme.Calisiyor);
        // Passing this as the receiver makes Blazor re-render this component after the task the
        // callback starts has finished.
        b.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, is_));
        b.OpenComponent<Simge>(5);
        b.AddComponentParameter(6, "Ad", Guncelleme.Calisiyor ? "yukleniyor" : simge);
        b.AddComponentParameter(7, "Boyut", 14);
        b.AddComponentParameter(8, "Sinif", Guncelleme.Calisiyor ? "animate-spin" : "");
        b.CloseComponent();
        b.AddContent(9, metin);
        b.CloseElement();
    };

    public void Dispose() => Guncelleme.Degisti -= Yenile;
}

/// <summary>Düzenin üst şeridi: kurulabilir paket varken ya da güncelleme sürerken görünür.</summary>
public class GuncellemeSeridi : GuncellemeBileseni
{
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        // Renders nothing when idle with no unapplied package; an error keeps the strip visible,
        // styled red, even with no package.
        if (!Guncelleme.Calisiyor && !Guncelleme.UygulanmamisPaketVar && Guncelleme.Asama != GuncellemeAsama.Hata) return;
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", Guncelleme.Asama == GuncellemeAsama.Hata
            ? "flex items-center gap-3 border-b border-hata/30 bg-hata-yumusak px-6 py-2 text-sm text-hata"
            : "flex items-center gap-3 border-b border-murekkep-200 bg-murekkep-50 px-6 py-2 text-sm");
        b.OpenElement(2, "span");
        b.AddAttribute(3, "class", "flex-1");
        b.AddContent(4, DurumMetni());
        b.CloseElement();
        // The install button appears only when there is something to install and no job is already
        // running.
        if (Guncelleme.UygulanmamisPaketVar && !Guncelleme.Calisiyor)
            b.AddContent(10, Dugme("İndir ve kur", "indir", "dgm dgm-birincil", KurAsync));
        b.CloseElement();
    }
}

/// <summary>Raf başlığındaki düğme: güncellemeyi denetler.</summary>
public class GuncellemeDugmesi : GuncellemeBileseni
{
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        // Without a valid server address there is nothing to check, so the icon is not drawn at
        // all.
        if (!Guncelleme.Yapilandirildi) return;
        b.OpenElement(0, "button");
        b.AddAttribute(1, "type", "button");
        b.AddAttribute(2, "class", "dgm-simge");
        b.AddAttribute(3, "title", "Güncellemeleri denetle");
        b.AddAttribute(4, "aria-label", "Güncellemeleri denetle");
        b.AddAttribute(5, "disabled", Guncelleme.Calisiyor);
        b.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DenetleAsync));
        b.OpenComponent<Simge>(7);
        b.AddComponentParameter(8, "Ad", Guncelleme.Calisiyor ? "yukleniyor" : "indir");
        b.AddComponentParameter(9, "Boyut", 15);
        b.CloseComponent();
        b.CloseElement();
    }
}

/// <summary>Lisans ekranının güncelleme bölümü; lisans girilmeden de program güncellenebilsin.</summary>
public class GuncellemeBolumu : GuncellemeBileseni
{
    /// <summary>
    /// The Paket null check keeps a re-created section from asking again once a package is known,
    /// and Calisiyor avoids overlapping a running job.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool ilkKez)
    {
        // The server is asked once when the section first appears, so it can say at once
        // whether a package is waiting.
        if (ilkKez && Guncelleme.Yapilandirildi && Guncelleme.Paket is null && !Guncelleme.Calisiyor)
            await DenetleAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "section");
        b.AddAttribute(1, "class", "kart mt-4 p-5");
        b.AddMarkupContent(2, "<h2 class=\"text-sm font-semibold\">Program güncellemesi</h2>");
        b.OpenElement(3, "p");
        b.AddAttribute(4, "class", Guncelleme.Asama == GuncellemeAsama.Hata ? "mt-1 mb-3 text-xs text-hata" : "mt-1 mb-3 text-xs text-murekkep-500");
        // When configured but DurumMetni returns an empty string, the placeholder text is shown
        // instead.
        b.AddContent(5, Guncelleme.Yapilandirildi
            ? DurumMetni() is { Length: > 0 } metin ? metin : "Sunucudaki paket henüz sorulmadı."
            : "Güncelleme sunucusu tanımlı değil.");
        b.CloseElement();
        if (Guncelleme.Yapilandirildi)
        {
            b.OpenElement(6, "div");
            b.AddAttribute(7, "class", "flex flex-wrap gap-2");
            // Sequence numbers 10 and 20 stay distinct, so the conditional install button diffs
            // cleanly against the always-present check button.
            b.AddContent(10, Dugme("Denetle", "ara", "dgm dgm-ikincil", DenetleAsync));
            if (Guncelleme.UygulanmamisPaketVar)
                b.AddContent(20, Dugme("İndir ve kur", "indir", "dgm dgm-birincil", KurAsync));
            b.CloseElement();
        }
        b.CloseElement();
    }
}
