/*
 * HTTP client for the update and backup endpoints, with relative paths resolved against the base
 * address from SunucuAyarlari. Update calls check the address through Hazirla. Backup calls go
 * through YedekYolu, which also requires an open school database, since Uygulama.MusteriId becomes
 * part of the path. Both checks throw InvalidOperationException when they fail. The query strings
 * come from Sorgu, which drops null values.
 */
using System.Net.Http.Json;
using AldaTec.Modeller;
using AldaTec.Servisler;
using AldaTec.Veri;

namespace AldaTec.Desktop.Servisler
{
    /// <summary>
    /// Sunucuyla konuşan istemci: güncelleme paketinin bilgisi ve indirilmesi, okulun sunucudaki
    /// yedekleri. Okul, açık veritabanının müşteri numarasıdır.
    /// </summary>
    public sealed class SunucuIstemcisi : ISunucuYedekIstemcisi
    {
        private readonly SunucuAyarlari _ayarlar;
        private readonly HttpClient _http;

        public SunucuIstemcisi(SunucuAyarlari ayarlar)
        {
            _ayarlar = ayarlar;
            // A single HttpClient is kept for the instance's lifetime.
            _http = new HttpClient { Timeout = TimeSpan.FromMinutes(10) };
            if (ayarlar.Gecerli)
                _http.BaseAddress = new Uri(ayarlar.Adres.TrimEnd('/') + "/");
        }

        public bool AyarlarGecerli => _ayarlar.Gecerli;
        /// <summary>
        /// Same check as AyarlarGecerli under a second name.
        /// </summary>
        public bool Yapilandirildi => AyarlarGecerli;

        // ── Güncelleme ──────────────────────────────────────────────────────

        public async Task<GuncellemePaketBilgisi> GuncellemeBilgisiAsync(CancellationToken iptal = default)
        {
            Hazirla();
            // A null JSON body yields an empty info object instead of null.
            return await _http.GetFromJsonAsync<GuncellemePaketBilgisi>("guncelleme/bilgi", iptal)
                   ?? new GuncellemePaketBilgisi();
        }

        /// <summary>Paketi dosyaya indirir; her okunan parçada ilerleme bildirilir.</summary>
        public async Task GuncellemePaketiniIndirAsync(string hedefYol, IProgress<(long Alinan, long? Toplam)>? ilerleme,
            CancellationToken iptal = default)
        {
            Hazirla();
            // ResponseHeadersRead lets the body stream to disk in chunks instead of being buffered
            // whole in memory first.
            using var yanit = await _http.GetAsync("guncelleme/paket", HttpCompletionOption.ResponseHeadersRead, iptal);
            yanit.EnsureSuccessStatusCode();
            // Null when the server sends no Content-Length; progress then reports an unknown
            // total.
            var toplam = yanit.Content.Headers.ContentLength;
            // GetFullPath ensures a bare file name still has a directory to create.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(hedefYol))!);
            await using var kaynak = await yanit.Content.ReadAsStreamAsync(iptal);
            // File.Create overwrites any existing file at the target path.
            await using var hedef = File.Create(hedefYol);
            var tampon = new byte[81920];
            long alinan = 0;
            int okunan;
            // Reading stops when ReadAsync returns 0; a 200000-byte body reports 81920, 163840,
            // then 200000.
            while ((okunan = await kaynak.ReadAsync(tampon, iptal)) > 0)
            {
                await hedef.WriteAsync(tampon.AsMemory(0, okunan), iptal);
                alinan += okunan;
                ilerleme?.Report((alinan, toplam));
            }
        }

        // ── Yedekler ────────────────────────────────────────────────────────

        public async Task<SunucuYedekBilgisi> BilgiAsync(CancellationToken iptal = default)
            => await _http.GetFromJsonAsync<SunucuYedekBilgisi>(YedekYolu("bilgi"), iptal) ?? new SunucuYedekBilgisi();

        /// <summary>
        /// A null response body becomes an empty list.
        /// </summary>
        public async Task<IReadOnlyList<SunucuYedekSatiri>> ListeleAsync(CancellationToken iptal = default)
            => await _http.GetFromJsonAsync<List<SunucuYedekSatiri>>(YedekYolu(""), iptal) ?? [];

        public async Task<SunucuYedekSatiri> GonderAsync(string dosyaAdi, byte[] icerik, CancellationToken iptal = default)
        {
            // The file name goes in the escaped query string, and the bytes are sent as the raw
            // request body.
            using var yanit = await _http.PostAsync(YedekYolu("") + Sorgu(("dosyaAdi", dosyaAdi)), new ByteArrayContent(icerik), iptal);
            yanit.EnsureSuccessStatusCode();
            return await yanit.Content.ReadFromJsonAsync<SunucuYedekSatiri>(iptal)
                   ?? throw new InvalidOperationException("Sunucu yüklenen yedeği bildirmedi.");
        }

        /// <summary>Yedeği indirir; ad verilmezse en yenisi.</summary>
        public Task<byte[]> IndirAsync(string? dosyaAdi = null, CancellationToken iptal = default)
            => _http.GetByteArrayAsync(YedekYolu("indir") + Sorgu(("dosyaAdi", dosyaAdi)), iptal);

        /// <summary>
        /// Returns false on a non-success status instead of throwing, unlike the other calls.
        /// </summary>
        public async Task<bool> SilAsync(string dosyaAdi, CancellationToken iptal = default)
        {
            using var yanit = await _http.DeleteAsync(YedekYolu("") + Sorgu(("dosyaAdi", dosyaAdi)), iptal);
            return yanit.IsSuccessStatusCode;
        }

        public async Task GeriYuklemeBildirAsync(string dosyaAdi, string? kaynak = null, CancellationToken iptal = default)
        {
            // A null kaynak is left out of the query entirely.
            using var yanit = await _http.PostAsync(YedekYolu("geri-yukleme") + Sorgu(("dosyaAdi", dosyaAdi), ("kaynak", kaynak)), null, iptal);
            yanit.EnsureSuccessStatusCode();
        }

        private void Hazirla()
        {
            if (!AyarlarGecerli)
                throw new InvalidOperationException("Sunucu adresi tanımlı değil.");
        }

        private string YedekYolu(string ek)
        {
            Hazirla();
            // A MusteriId of zero or less means no school database is open, so there is no backup
            // folder to address.
            if (Uygulama.MusteriId <= 0)
                throw new InvalidOperationException("Okul veritabanı açık değil.");
            // TrimEnd drops the slash left by an empty suffix: with MusteriId 42 and ek "",
            // "yedek/42/" becomes "yedek/42".
            return $"yedek/{Uygulama.MusteriId}/{ek}".TrimEnd('/');
        }

        private static string Sorgu(params (string Ad, string? Deger)[] alanlar)
        {
            // ("dosyaAdi", "a b.db") with ("kaynak", null) gives "?dosyaAdi=a%20b.db"; all-null
            // input gives "".
            var dolu = alanlar.Where(a => a.Deger is not null).Select(a => $"{a.Ad}={Uri.EscapeDataString(a.Deger!)}").ToList();
            return dolu.Count == 0 ? "" : "?" + string.Join("&", dolu);
        }
    }
}
