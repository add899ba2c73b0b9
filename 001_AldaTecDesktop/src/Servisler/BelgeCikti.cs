using Microsoft.Web.WebView2.Core;
using AldaTec.UI.Servisler;

namespace AldaTec.Desktop.Servisler
{
    /// <summary>
    /// Belge çıktısı: penceredeki WebView2'nin o an gösterdiği sayfayı PDF'e basar ve dosyayı
    /// belgeler klasörüne yazar. WebView2 hazır olunca MainPage <see cref="Baglan"/> ile bağlar.
    /// </summary>
    public sealed class BelgeCikti : IBelgeCikti
    {
        private CoreWebView2? _web;

        public void Baglan(CoreWebView2 web) => _web = web;

        public bool PdfDestekli => _web is not null;
        public bool PaylasimDestekli => true;

        public async Task<byte[]> PdfUretAsync()
        {
            var web = _web ?? throw new InvalidOperationException("Belge görünümü hazır değil.");
            await using var akis = await web.PrintToPdfStreamAsync(web.Environment.CreatePrintSettings());
            using var bellek = new MemoryStream();
            await akis.CopyToAsync(bellek);
            return bellek.ToArray();
        }

        /// <summary>İçeriği Belgeler klasörüne yazar ve dosyanın yolunu döner.</summary>
        public async Task<string> PaylasAsync(byte[] icerik, string dosyaAdi, string baslik)
        {
            var klasor = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "AldaTec");
            Directory.CreateDirectory(klasor);
            var yol = Path.Combine(klasor, Path.GetFileName(dosyaAdi));
            await File.WriteAllBytesAsync(yol, icerik);
            return yol;
        }
    }
}
