using System.Text.Json;

namespace AldaTec.Desktop.Servisler
{
    /// <summary>
    /// Güncelleme ve yedek sunucusunun adresi. Program klasöründeki sunucu.json'dan
    /// (<c>{"Adres": "https://..."}</c>) ya da ALDATEC_SUNUCU_ADRESI ortam değişkeninden okunur;
    /// ikisi de yoksa sunucu tanımlı değildir.
    /// </summary>
    public sealed class SunucuAyarlari
    {
        public const string DosyaAdi = "sunucu.json";
        public const string OrtamDegiskeni = "ALDATEC_SUNUCU_ADRESI";

        public string Adres { get; set; } = "";

        /// <summary>Adres mutlak bir http(s) adresi mi.</summary>
        public bool Gecerli =>
            Uri.TryCreate(Adres, UriKind.Absolute, out var u) && (u.Scheme == Uri.UriSchemeHttp || u.Scheme == Uri.UriSchemeHttps);

        public static SunucuAyarlari Yukle(string? dosya = null)
        {
            var ortam = Environment.GetEnvironmentVariable(OrtamDegiskeni);
            if (!string.IsNullOrWhiteSpace(ortam))
                return new SunucuAyarlari { Adres = ortam.Trim() };
            try
            {
                var yol = dosya ?? Path.Combine(AppContext.BaseDirectory, DosyaAdi);
                if (File.Exists(yol))
                    return JsonSerializer.Deserialize<SunucuAyarlari>(File.ReadAllText(yol)) ?? new SunucuAyarlari();
            }
            catch (Exception) { /* okunamayan ayar dosyası: sunucu tanımsız */ }
            return new SunucuAyarlari();
        }
    }
}
