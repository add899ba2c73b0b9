// Stand-in for Microsoft.Maui.Storage.FileSystem of the MAUI host: the app-data and cache folders
// come from the host's settings (Klasorler) instead of the platform.
namespace Microsoft.Maui.Storage;

public static class FileSystem
{
    public static Klasorler Current { get; } = new();

    public static string AppDataDirectory => Current.AppDataDirectory;
    public static string CacheDirectory => Current.CacheDirectory;

    public sealed class Klasorler
    {
        public string AppDataDirectory { get; private set; } = Path.Combine(AppContext.BaseDirectory, "uygulama-verisi");
        public string CacheDirectory { get; private set; } = Path.Combine(AppContext.BaseDirectory, "onbellek");

        /// <summary>Klasörleri ayarlar ve oluşturur.</summary>
        public void Ayarla(string uygulamaVerisi, string onbellek)
        {
            AppDataDirectory = Directory.CreateDirectory(uygulamaVerisi).FullName;
            CacheDirectory = Directory.CreateDirectory(onbellek).FullName;
        }
    }
}
