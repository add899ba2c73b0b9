using System.Diagnostics;
using System.Text;
using Application = Microsoft.Maui.Controls.Application;

namespace AldaTec.Desktop.Servisler
{
    /// <summary>
    /// Yakalanmamış bir hata uygulamayı <b>sessizce</b> kapatabiliyordu; kullanıcı
    /// bir şey görmüyor, sebebini öğrenmenin yolu kalmıyordu.
    ///
    /// <para>Bu sınıf hatayı önce diske yazar, sonra kullanıcıya metni kopyalanabilen
    /// bir pencerede gösterir.</para>
    /// </summary>
    public sealed class HataYakalayici
    {
        public string DosyaYolu { get; } = Path.Combine(FileSystem.AppDataDirectory, "hatalar.log");

        private readonly Lock _kilit = new();

        // Aynı hatanın art arda yüzlerce kez geldiği görüldü (sınav sırasında
        // zaman aşımı sarmalıyor). Her birinde pencere açılırsa kullanıcı kullanamaz.
        private bool _pencereAcildi;

        public void Bildir(string kaynak, Exception? istisna, string? mesaj = null)
        {
            string metin;
            try
            {
                metin = Metne(kaynak, istisna, mesaj);
                // The lock keeps appends from different threads from interleaving, within this
                // instance only.
                lock (_kilit) File.AppendAllText(DosyaYolu, metin, Encoding.UTF8);
            }
            catch (Exception) { } // günlük yazılamazsa uygulama yine çalışsın, pencere yine açılsın

            bool pencere;
            // Test-and-set under the lock: only the first report shows a window, and later ones go
            // only to the file. The flag is reset only when no page exists yet.
            lock (_kilit) { pencere = !_pencereAcildi; _pencereAcildi = true; }
            if (pencere) PencereGoster(kaynak, istisna, mesaj);
        }

        private static string Metne(string kaynak, Exception? istisna, string? mesaj)
        {
            var sb = new StringBuilder();
            sb.AppendLine(new string('─', 70));
            sb.AppendLine($"{DateTime.Now:dd.MM.yyyy HH:mm:ss}  [{kaynak}]");
            if (!string.IsNullOrWhiteSpace(mesaj)) sb.AppendLine(mesaj);
            // Walks the inner-exception chain, outermost first, with a stack trace for each.
            for (Exception? e = istisna; e is not null; e = e.InnerException)
            {
                sb.AppendLine($"{e.GetType().FullName}: {e.Message}");
                if (!string.IsNullOrEmpty(e.StackTrace)) sb.AppendLine(e.StackTrace);
            }
            sb.AppendLine();
            return sb.ToString();
        }

        private void PencereGoster(string kaynak, Exception? istisna, string? mesaj)
        {
            // The window shows only the outer exception; inner ones are in the file.
            string ozet = istisna is null ? (mesaj ?? "Ayrıntı yok.") : $"{istisna.GetType().Name}: {istisna.Message}";

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    Page? sayfa = Application.Current?.Windows.FirstOrDefault()?.Page;
                    // Before any page exists (an error at startup) the window is left to the next
                    // error.
                    if (sayfa is null) { lock (_kilit) _pencereAcildi = false; return; }

                    bool panoya = await sayfa.DisplayAlertAsync(
                        "Program bir hatayla karşılaştı",
                        $"{ozet}\n\nKaynak: {kaynak}\n\n" +
                        $"Ayrıntılı kayıt:\n{DosyaYolu}\n\n" +
                        "Bu metni geliştiriciye iletirseniz sebebi bulunabilir.",
                        "Panoya kopyala", "Kapat");

                    if (panoya)
                    {
                        var pano = Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default;
                        // Copies the whole log, including earlier errors. If the file is missing,
                        // only the summary is copied.
                        string metin = File.Exists(DosyaYolu) ? await File.ReadAllTextAsync(DosyaYolu) : ozet;
                        await pano.SetTextAsync(metin);
                    }
                }
                catch (Exception) { /* pencere açılamadıysa iş yapanı kesmeyelim */ }
            });
        }
    }
}
