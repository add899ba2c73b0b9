/*
 * A logging provider whose loggers forward only Error and Critical entries to
 * HataYakalayici.Bildir, along with the category name, the exception and the formatted message;
 * all lower levels are reported as disabled and dropped.
 */
using Microsoft.Extensions.Logging;

namespace AldaTec.Desktop.Servisler
{
    /// <summary>
    /// Hata ve üstü düzeydeki günlük kayıtlarını görünür kılar: bu sağlayıcı onları
    /// HataYakalayici'ya iletir.
    /// </summary>
    public sealed class HataGunlukSaglayici : ILoggerProvider
    {
        private readonly HataYakalayici _yakalayici;

        public HataGunlukSaglayici(HataYakalayici yakalayici) => _yakalayici = yakalayici;

        public ILogger CreateLogger(string kategori) => new Gunlukcu(kategori, _yakalayici);

        public void Dispose() { }

        private sealed class Gunlukcu : ILogger
        {
            private readonly string _kategori;
            private readonly HataYakalayici _yakalayici;

            public Gunlukcu(string kategori, HataYakalayici yakalayici)
            {
                _kategori = kategori;
                _yakalayici = yakalayici;
            }

            /// <summary>
            /// Scopes are not supported; returning null is allowed by ILogger.
            /// </summary>
            public IDisposable? BeginScope<TDurum>(TDurum durum) where TDurum : notnull => null;
            public bool IsEnabled(LogLevel duzey) => duzey >= LogLevel.Error;

            public void Log<TDurum>(LogLevel duzey, EventId olayNo, TDurum durum,
                Exception? istisna, Func<TDurum, Exception?, string> bicimlendirici)
            {
                // Checked again because callers may invoke Log without asking IsEnabled first.
                if (duzey < LogLevel.Error) return;
                // The formatter builds the final message text from the state and the exception.
                _yakalayici.Bildir(_kategori, istisna, bicimlendirici(durum, istisna));
            }
        }
    }
}
