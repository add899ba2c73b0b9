using Microsoft.JSInterop;

namespace AldaTec.UI.Servisler;

public enum Tema { Acik, Koyu }

/// <summary>
/// Tema seçimini tarayıcı tarafında saklar; sunucu tarafında durum tutulmaz.
/// Değer değiştiğinde bileşenlerin yeniden çizilmesi için
/// <see cref="Degisti"/> olayı verilir.
/// </summary>
public sealed class TemaServisi
{
    private IJSRuntime _js;
    private const string Anahtar = "aldatec-tema";

    public TemaServisi(IJSRuntime js) => _js = js;

    public Tema Etkin { get; private set; } = Tema.Acik;
    public event Action? Degisti;

    /// Açılışta bir kez çağrılır; kayıtlı temayı okur.
    public async Task BaslatAsync()
    {
        try
        {
            var v = await _js.InvokeAsync<string?>("aldatec.temaOku", Anahtar);
            // Any stored value other than "koyu", including null, gives the light theme.
            Etkin = v == "koyu" ? Tema.Koyu : Tema.Acik;
            Degisti?.Invoke();
        }
        catch (JSException) { /* JS yoksa varsayılan aydınlık kalır */ }
    }

    public Task DegistirAsync() => SecAsync(Etkin == Tema.Koyu ? Tema.Acik : Tema.Koyu);

    public async Task SecAsync(Tema tema)
    {
        // Choosing the active theme again raises no event and writes nothing.
        if (Etkin == tema) return;
        Etkin = tema;
        // Subscribers are told before the browser write. If that write throws, Etkin has already
        // changed.
        Degisti?.Invoke();
        await _js.InvokeVoidAsync("aldatec.temaYaz", Anahtar, Etkin == Tema.Koyu ? "koyu" : "acik");
    }
}
