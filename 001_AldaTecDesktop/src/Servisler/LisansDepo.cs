using AldaTec.Lisans;

namespace AldaTec.Desktop.Servisler
{
    /// <summary>
    /// Lisans anahtarını güvenli depolama (SecureStorage) üzerinden saklar.
    /// </summary>
    public sealed class LisansDepo : ILisansDepo
    {
        private const string Anahtar = "aldatec.lisans.anahtari";

        /// <summary>
        /// Kullanıcının anahtarı metin olarak yazıp bırakabileceği içe aktarma dosyasının adı.
        /// </summary>
        public const string IceAktarmaDosyasi = "lisans.txt";

        /// <summary>Elle yazılmış metin dosyasından içe aktarma. Nerede bulunursa anahtar oradan gelir.</summary>
        public static IEnumerable<string> IceAktarmaYollari()
        {
            // Order matters: the app-data file is tried first, then the program folder. The first
            // non-empty file wins.
            yield return Path.Combine(FileSystem.Current.AppDataDirectory, IceAktarmaDosyasi);
            yield return Path.Combine(AppContext.BaseDirectory, IceAktarmaDosyasi);   // uygulama klasörü
        }

        public async Task<string?> AnahtarOkuAsync()
        {
            try
            {
                // Storage errors are ignored, and the key is then looked for in the import files.
                var anahtar = await SecureStorage.Default.GetAsync(Anahtar);
                if (!string.IsNullOrWhiteSpace(anahtar))
                    return anahtar;
            }
            catch (Exception)
            {
            }

            // Deponun içinde yoksa elle yazılmış metin dosyasını oku.
            return await DosyadanIceAktarAsync();
        }

        public Task AnahtarKaydetAsync(string anahtar) =>
            SecureStorage.Default.SetAsync(Anahtar, anahtar.Trim());

        public Task AnahtariTemizleAsync()
        {
            // Import files are not touched. A file still present in either path is imported again
            // on the next read.
            SecureStorage.Default.Remove(Anahtar);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Elle yazılmış metin dosyasındaki anahtarı depoya al, dosyayı sil.
        /// </summary>
        private static async Task<string?> DosyadanIceAktarAsync()
        {
            foreach (string yol in IceAktarmaYollari())
            {
                try
                {
                    if (!File.Exists(yol)) continue;

                    string metin = await File.ReadAllTextAsync(yol);
                    string anahtar = metin.Trim();

                    if (string.IsNullOrWhiteSpace(anahtar)) continue;

                    // Stored before the file is deleted, so the key is kept even if deletion
                    // fails.
                    await SecureStorage.Default.SetAsync(Anahtar, anahtar);
                    try { File.Delete(yol); } catch (IOException) { /* başka süreç okuyor */ }

                    return anahtar;
                }
                catch (IOException) { /* bu yolda okunamadı — sıradakine bak */ }
                catch (UnauthorizedAccessException) { }
            }
            // Null when no path holds a non-empty key.
            return null;
        }
    }
}
