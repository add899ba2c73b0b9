// Stand-in for Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard of the MAUI host: the host
// process keeps the copied text in memory, as the system clipboard would.
namespace Microsoft.Maui.ApplicationModel.DataTransfer;

public sealed class Clipboard
{
    public static Clipboard Default { get; } = new();

    private string? _metin;

    public bool HasText => !string.IsNullOrEmpty(_metin);

    public Task SetTextAsync(string? metin)
    {
        _metin = metin;
        return Task.CompletedTask;
    }

    public Task<string?> GetTextAsync() => Task.FromResult(_metin);
}
