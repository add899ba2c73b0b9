// Stand-in for Microsoft.Maui.Storage.SecureStorage of the MAUI host: keys and values are kept in
// guvenli-depo.json in the app-data folder. Not encrypted: this host runs only on this machine.
using System.Text.Json;

namespace Microsoft.Maui.Storage;

public sealed class SecureStorage
{
    public static SecureStorage Default { get; } = new();

    private readonly Lock _kilit = new();

    private static string Dosya => Path.Combine(FileSystem.AppDataDirectory, "guvenli-depo.json");

    public Task<string?> GetAsync(string anahtar)
    {
        lock (_kilit)
            return Task.FromResult(Oku().GetValueOrDefault(anahtar));
    }

    /// <summary>
    /// Neither the key nor the value is checked here; MAUI's SetAsync throws ArgumentNullException
    /// for a blank key or a null value.
    /// </summary>
    public Task SetAsync(string anahtar, string deger)
    {
        lock (_kilit)
        {
            var degerler = Oku();
            degerler[anahtar] = deger;
            Yaz(degerler);
        }
        return Task.CompletedTask;
    }

    public bool Remove(string anahtar)
    {
        lock (_kilit)
        {
            var degerler = Oku();
            if (!degerler.Remove(anahtar)) return false;
            Yaz(degerler);
            return true;
        }
    }

    private static Dictionary<string, string> Oku() => File.Exists(Dosya)
        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Dosya)) ?? []
        : [];

    private static void Yaz(Dictionary<string, string> degerler)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Dosya)!);
        File.WriteAllText(Dosya, JsonSerializer.Serialize(degerler));
    }
}
