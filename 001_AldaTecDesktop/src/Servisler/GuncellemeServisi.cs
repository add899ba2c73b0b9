/*
 * Checks a server for a single update zip and, when its SHA-256 differs from the one recorded
 * beside the installed program, downloads it, verifies it, extracts it into a cache folder and
 * hands the copying to a PowerShell helper before quitting the app. KontrolEtAsync only queries
 * the server and fills Paket. IndirVeUygulaAsync reuses that Paket or queries itself, then checks
 * for other open windows and a writable install folder before touching anything. Every stage
 * change goes through Durum, which sets Asama and Mesaj and raises Degisti; download progress
 * raises it through Duyur. The helper waits for every process to exit, copies with robocopy while
 * skipping the protected folder, writes guncelleme.json with the hash and restarts the exe.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using AldaTec.Modeller;
using Application = Microsoft.Maui.Controls.Application;

namespace AldaTec.Desktop.Servisler
{
    /// <summary>
    /// Programı sunucudaki güncelleme paketine göre yenileyen servis.
    /// Sunucudaki <b>tek bir zip paketine</b> bakar; bu bilgisayardakiyle
    /// aynıysa hiçbir şey yapmaz, farklıysa indirip yenisini kurar.
    /// MSI yok, kurulum sihirbazı yok.
    /// </summary>
    public sealed class GuncellemeServisi
    {
        private readonly SunucuIstemcisi _sunucu;

        /// <summary>
        /// The exe name serves three roles: without its extension it is the process name used to
        /// count windows and passed to the helper; it must exist in the extracted package; and it
        /// is the program the helper restarts.
        /// </summary>
        private const string ExeAdi = "AldaTec.Desktop.exe";
        /// <summary>
        /// The helper writes this JSON into the install folder only after a successful copy, and
        /// UygulananOzet reads its sha256 property to tell whether the server package is already
        /// installed.
        /// </summary>
        private const string DurumDosyasi = "guncelleme.json";
        /// <summary>
        /// This folder is deleted from the extracted package and passed to robocopy /XD, so the
        /// installed copy of it is left untouched.
        /// </summary>
        private const string KorunanKlasor = "Veri";

        /// <summary>
        /// The helper is written to uygula.ps1 and run by BetigiBaslat with these named parameters.
        /// It polls every 500 ms, up to 120 times (60 s), for processes named SurecAdi and
        /// force-stops any that remain. It then copies with robocopy, where exit codes 8 and above
        /// count as failure. Only after a successful copy does it record the hash and time, restart
        /// the exe and remove the extracted folder and zip. On any error it logs the error, still
        /// tries to start the exe, and exits with 1.
        /// </summary>
        private const string YardimciBetik = """
param(
    [string] $SurecAdi,
    [string] $Kaynak,
    [string] $Hedef,
    [string] $Calisma,
    [string] $Exe,
    [string] $Ozet,
    [string] $DurumDosyasi,
    [string] $Korunan
)

$ErrorActionPreference = 'Stop'
$gunluk = Join-Path $Calisma 'guncelleme.log'

function Yaz($metin) {
    "$(Get-Date -Format 'HH:mm:ss')  $metin" | Add-Content -LiteralPath $gunluk -Encoding utf8
}

try {
    Yaz "Guncelleme basladi. Kaynak=$Kaynak Hedef=$Hedef"

    # 1) BUTUN AldaTec pencerelerinin kapanmasini bekle (en fazla 60 sn).
    #    Calisan exe'nin dosyalarina yazilamaz; tek pencere yetmez.
    for ($i = 0; $i -lt 120; $i++) {
        $acik = @(Get-Process -Name $SurecAdi -ErrorAction SilentlyContinue)
        if ($acik.Count -eq 0) { break }
        Start-Sleep -Milliseconds 500
    }

    $acik = @(Get-Process -Name $SurecAdi -ErrorAction SilentlyContinue)
    if ($acik.Count -gt 0) {
        Yaz "$($acik.Count) pencere kapanmadi, zorla kapatiliyor."
        $acik | Stop-Process -Force -ErrorAction SilentlyContinue
        Start-Sleep -Seconds 2
    }

    # 2) Dosyalari kopyala. Yalniz okul verisi disarida; gerisi yenilenir.
    $cikti = robocopy $Kaynak $Hedef /E /R:3 /W:2 /NFL /NDL /NJH /NJS /NP /XD $Korunan
    $kod = $LASTEXITCODE
    Yaz "robocopy cikis kodu: $kod"

    # robocopy 8 ve uzeri = gercek hata; altindakiler basarili sayilir.
    if ($kod -ge 8) { throw "Dosyalar kopyalanamadi (robocopy $kod)." }

    # 3) Hangi paketin kuruldugunu kaydet. Kopyalama BASARILI olduktan
    #    sonra yazilir; yarim kalan guncelleme "uygulandi" sayilmamali.
    #    robocopy pakettekini ustune yazmis olabilecegi icin sirasi onemli.
    $durum = [ordered]@{ sha256 = $Ozet; tarih = (Get-Date).ToString('o') }
    $durum | ConvertTo-Json | Set-Content -LiteralPath (Join-Path $Hedef $DurumDosyasi) -Encoding utf8

    Yaz "Kopyalama tamam, program yeniden aciliyor."
    Start-Process -FilePath $Exe -WorkingDirectory $Hedef

    # 4) Yer kaplamasin: acilmis dosyalar ve zip silinir, gunluk kalir.
    Remove-Item -LiteralPath $Kaynak -Recurse -Force -ErrorAction SilentlyContinue
    Remove-Item -LiteralPath (Join-Path $Calisma 'paket.zip') -Force -ErrorAction SilentlyContinue

    # robocopy'nin kodu (0-7 = basarili) surece sizmasin.
    exit 0
}
catch {
    Yaz "HATA: $_"
    # Program acilmadan kalmasin: eski surumle de olsa baslatmayi dene.
    try { Start-Process -FilePath $Exe -WorkingDirectory $Hedef } catch { }
    exit 1
}
""";

        public GuncellemeServisi(SunucuIstemcisi sunucu) => _sunucu = sunucu;

        // ── Durum ───────────────────────────────────────────────────────────

        /// <summary>Pencerenin bağlanabileceği olay.</summary>
        public event Action? Degisti;

        /// <summary>
        /// Asama is only ever set through Durum, so every change is also announced through Degisti.
        /// </summary>
        public GuncellemeAsama Asama { get; private set; }

        public string? Mesaj { get; private set; }

        /// <summary>Paketin indirilen kısmı, 0-100. Toplam boyut bilinmiyorsa -1.</summary>
        public int Yuzde { get; private set; }

        /// <summary>Sunucudaki paketin durumu. Henüz sorulmadıysa null.</summary>
        public GuncellemePaketBilgisi? Paket { get; private set; }

        /// <summary>Sunucu adresi ayarlanmış mı.</summary>
        public bool Yapilandirildi => _sunucu.AyarlarGecerli;

        /// <summary>
        /// True in every stage except Bosta and Hata. Both public operations refuse to start while
        /// another is in progress, but a new attempt is allowed after an error.
        /// </summary>
        public bool Calisiyor => Asama is not (GuncellemeAsama.Bosta or GuncellemeAsama.Hata);

        /// <summary>Sunucuda yüklü bir paket var mı.</summary>
        public bool PaketVar => Paket is { Mevcut: true };

        /// <summary>
        /// Sunucudaki paket bu bilgisayarda kurulu olandan farklı mı.
        /// Aynıysa güncellemek hiçbir anlam ifade etmez — pencere bunu kullanır.
        /// </summary>
        public bool UygulanmamisPaketVar =>
            Paket is { Mevcut: true, Sha256.Length: > 0 } p
            && !p.Sha256.Equals(UygulananOzet(), StringComparison.OrdinalIgnoreCase);

        // ── İşlemler ────────────────────────────────────────────────────────

        /// <summary>Sunucuda bir paket var mı diye bakar; hiçbir şey indirmez, hiçbir şey değiştirmez.</summary>
        public async Task<bool> KontrolEtAsync(CancellationToken iptal = default)
        {
            // Returns false without touching state when a check or install is already running.
            if (Calisiyor) return false;
            Durum(GuncellemeAsama.Kontrol);
            try
            {
                Paket = await _sunucu.GuncellemeBilgisiAsync(iptal);
                // Picks one of three messages. A package whose hash is empty gets the "already
                // installed" text, because UygulanmamisPaketVar requires a non-empty hash.
                Durum(GuncellemeAsama.Bosta, !Paket.Mevcut
                    ? "Sunucuda yüklü bir güncelleme paketi yok."
                    : UygulanmamisPaketVar
                        ? $"Kurulabilir paket var — {Tarih(Paket)}, {Boyut(Paket)}."
                        : "Sunucudaki paket bu bilgisayarda zaten kurulu.");
                return true;
            }
            catch (OperationCanceledException)
            {
                // When cancelled, Paket keeps its previous value because the assignment never
                // happened, and the stage returns to idle with no message.
                Durum(GuncellemeAsama.Bosta);
                return false;
            }
            catch (Exception ex)
            {
                // Paket is cleared so that a later IndirVeUygulaAsync asks the server again
                // instead of using stale information.
                Paket = null;
                Durum(GuncellemeAsama.Hata, $"Sunucuya ulaşılamadı: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Sunucuda yüklü paketi indirip kurar.
        /// Uygulama kapanacağı için <b>dönen değerle bir işlem yapma</b> — true dönmesi
        /// kurulumun tamamlandığı değil, onu yapacak işlemin başlatıldığı anlamına gelir.
        /// </summary>
        public async Task<bool> IndirVeUygulaAsync(CancellationToken iptal = default)
        {
            if (Calisiyor) return false;

            // The server is only asked when nothing is cached; a package fetched by an earlier
            // KontrolEtAsync is downloaded without being checked again.
            if (Paket is null)
            {
                Durum(GuncellemeAsama.Kontrol, "Sunucudaki paket soruluyor…");
                try { Paket = await _sunucu.GuncellemeBilgisiAsync(iptal); }
                catch (OperationCanceledException) { Durum(GuncellemeAsama.Bosta, "Güncelleme iptal edildi."); return false; }
                catch (Exception ex) { Durum(GuncellemeAsama.Hata, $"Sunucuya ulaşılamadı: {ex.Message}"); return false; }
            }
            // PaketVar does not require a hash and UygulanmamisPaketVar is not consulted here, so
            // a package without a hash, or one that is already installed, still proceeds.
            if (!PaketVar)
            {
                Durum(GuncellemeAsama.Hata, "Sunucuda yüklü bir güncelleme paketi yok.");
                return false;
            }

            // ÖNCE ÖLÇ, SONRA KOPYALA. Başka pencere açıkken dosyalar kilitli kalır
            // ve güncelleme tamamlanamaz.
            int engeller = BaskaPencereSayisi();
            // Example: with three AldaTec processes running, BaskaPencereSayisi returns 2 and the
            // update stops here.
            if (engeller > 0)
            {
                Durum(GuncellemeAsama.Hata, $"AldaTec başka {engeller} pencerede daha açık. Güncelleme için " +
                                            "diğer pencereleri kapatıp tekrar deneyin.");
                return false;
            }

            // The install folder, without a trailing separator. It is where the write test runs
            // and it is the helper's copy target.
            string klasor = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            if (!YazilabilirMi(klasor))
            {
                Durum(GuncellemeAsama.Hata, $"Program klasörüne yazılamıyor ({klasor}). " +
                                            "Güncelleme için kurulum dosyasını yönetici olarak çalıştırın.");
                return false;
            }

            // The working folder lives in the cache directory. TemizKlasor empties it first, so
            // leftovers from an earlier run cannot mix into the new extraction.
            string calisma = Path.Combine(FileSystem.Current.CacheDirectory, "guncelleme");
            string zipYolu = Path.Combine(calisma, "paket.zip");
            string yeni = Path.Combine(calisma, "yeni");

            try
            {
                TemizKlasor(calisma);

                // 1) İndir — ilerleme çubuğu bunu besliyor.
                Durum(GuncellemeAsama.Indiriliyor, "Paket iniyor…");
                Yuzde = 0;
                var ilerleme = new Progress<(long Alinan, long? Toplam)>(i =>
                {
                    // Example: 5,242,880 of 10,485,760 bytes gives 100 × 5242880 / 10485760 = 50.
                    // An unknown or zero total gives -1. Multiplying by 100L first keeps the
                    // integer division from truncating to 0.
                    int y = i.Toplam is > 0 ? (int)(100L * i.Alinan / i.Toplam.Value) : -1;
                    // Degisti is raised only when the integer percentage changes, not once per
                    // received chunk.
                    if (y == Yuzde) return;
                    Yuzde = y;
                    Duyur();
                });
                await _sunucu.GuncellemePaketiniIndirAsync(zipYolu, ilerleme, iptal);

                // 2) Bütünlüğü doğrula — bozuk bir paket çalışan kurulumun üstüne açılmaz.
                if (!string.IsNullOrWhiteSpace(Paket.Sha256))
                {
                    // Verification runs only when the server supplied a hash; otherwise the
                    // package is extracted unchecked.
                    Durum(GuncellemeAsama.Dogrulaniyor, "Paket doğrulanıyor…");
                    // The comparison ignores case, so an uppercase hex hash from the server still
                    // matches the lowercase one computed here.
                    if (!(await Sha256Async(zipYolu, iptal)).Equals(Paket.Sha256, StringComparison.OrdinalIgnoreCase))
                    {
                        Durum(GuncellemeAsama.Hata, "İnen paket bozuk (özet tutmuyor). Bağlantınızı kontrol edip tekrar deneyin.");
                        return false;
                    }
                }

                // 3) Aç — ayrı klasöre, kurulumun üstüne yazmadan.
                Durum(GuncellemeAsama.Aciliyor, "Paket açılıyor…");
                // The zip is extracted into the freshly cleaned working folder, never into the
                // running installation.
                ZipFile.ExtractToDirectory(zipYolu, yeni, overwriteFiles: true);
                if (!File.Exists(Path.Combine(yeni, ExeAdi)))
                {
                    Durum(GuncellemeAsama.Hata, "Paketin içinde AldaTec.Desktop.exe yok. Yanlış bir dosya yüklenmiş olabilir.");
                    return false;
                }

                // Okul verisi paketin içinde gelirse (yanlış hazırlanmış olabilir)
                // kurulumdakinin üstüne yazılmasın.
                string paketteVeri = Path.Combine(yeni, KorunanKlasor);
                // Removing the protected folder here means robocopy has nothing from the package
                // to put there, in addition to /XD.
                if (Directory.Exists(paketteVeri)) Directory.Delete(paketteVeri, recursive: true);

                // 4) Program dosyalarını kapatmadan yenilemek olmaz — yardımcıyı başlat
                //    ve kendimizi kapat. Yardımcı bizim kapanmamızı bekleyip kopyalar.
                Durum(GuncellemeAsama.Uygulaniyor, "Program kapanıp güncellenecek…");
                string betik = Path.Combine(calisma, "uygula.ps1");

                // The byte-order mark lets Windows PowerShell read the script as UTF-8 rather than
                // the system code page.
                await File.WriteAllTextAsync(
                    betik,
                    YardimciBetik,
                    new UTF8Encoding(encoderShouldEmitUTF8Identifier: true),
                    iptal);

                // An empty string is passed when the server gave no hash, so the helper records an
                // empty sha256.
                BetigiBaslat(betik, yeni, klasor, calisma, Paket.Sha256 ?? "");

                // Quit is posted to the main thread. The true result only means the helper was
                // started; the helper waits for this process to exit before copying.
                MainThread.BeginInvokeOnMainThread(() => Application.Current?.Quit());
                return true;
            }
            catch (OperationCanceledException)
            {
                Durum(GuncellemeAsama.Bosta, "Güncelleme iptal edildi.");
                return false;
            }
            catch (Exception ex)
            {
                // Program kurulu olduğu gibi duruyor; çalışan uygulamayı bırakmıyoruz.
                Durum(GuncellemeAsama.Hata, $"Güncelleme yapılamadı: {ex.Message}");
                // Any failure before the helper starts leaves the installed program untouched and
                // running.
                return false;
            }
        }

        // ── Yardımcılar ─────────────────────────────────────────────────────

        /// <summary>Programın açık kalan diğer pencereleri (bu pencere hariç).</summary>
        private static int BaskaPencereSayisi()
        {
            try
            {
                string surec = Path.GetFileNameWithoutExtension(ExeAdi);
                // Counts processes with the exe's name, minus one for this process and floored at
                // 0. Any failure counts as no other windows.
                return Math.Max(0, Process.GetProcessesByName(surec).Length - 1);
            }
            catch (Exception) { return 0; }
        }

        /// <summary>Bu bilgisayara kurulu paketin özeti (yoksa boş).</summary>
        private static string UygulananOzet()
        {
            try
            {
                string yol = Path.Combine(AppContext.BaseDirectory, DurumDosyasi);
                // A missing, unreadable or invalid status file yields "", which never equals a
                // non-empty server hash, so the package counts as not applied.
                if (!File.Exists(yol)) return "";
                using var doc = JsonDocument.Parse(File.ReadAllText(yol));
                return doc.RootElement.TryGetProperty("sha256", out JsonElement e) ? e.GetString() ?? "" : "";
            }
            catch (Exception) { return ""; }
        }

        /// <summary>
        /// Bytes are converted to megabytes with one decimal, e.g. 15,728,640 → "15.0 MB" (decimal
        /// separator per the current culture).
        /// </summary>
        private static string Boyut(GuncellemePaketBilgisi p) => $"{p.Boyut / 1024.0 / 1024.0:0.0} MB";

        private static string Tarih(GuncellemePaketBilgisi p) => p.Tarih?.ToString("dd.MM.yyyy HH:mm") ?? "tarih yok";

        /// <summary>Gerçekten yazıp dene — "salt-okunur" işareti yanıltıcı olabiliyor.</summary>
        private static bool YazilabilirMi(string klasor)
        {
            // A GUID name avoids overwriting an existing file. Actually writing and deleting the
            // file proves write access where attributes might not.
            string sinama = Path.Combine(klasor, $".yazma-denemesi-{Guid.NewGuid():N}");
            try { File.WriteAllText(sinama, ""); File.Delete(sinama); return true; }
            catch (Exception) { return false; }
        }

        private static void TemizKlasor(string yol)
        {
            // Deletes and recreates the folder so it always starts empty.
            if (Directory.Exists(yol)) Directory.Delete(yol, recursive: true);
            Directory.CreateDirectory(yol);
        }

        private static async Task<string> Sha256Async(string yol, CancellationToken iptal)
        {
            // Hashes the file as a stream from disk rather than loading it into memory. The result
            // is lowercase hex.
            await using FileStream fs = File.OpenRead(yol);
            byte[] ozet = await SHA256.HashDataAsync(fs, iptal);
            return Convert.ToHexStringLower(ozet);
        }

        /// <summary>
        /// Çalışan programın dosyaları kendi içinden yenilenemediği için kopyalama
        /// ayrı bir yardımcı betikte yapılıyor; betik TEMP klasöründe çalıştırılır.
        /// </summary>
        private static void BetigiBaslat(string betik, string kaynak, string hedef, string calisma, string ozet)
        {
            // ArgumentList requires UseShellExecute false and quotes each entry separately, so
            // paths with spaces arrive intact. The working directory is kept outside the install
            // folder that the helper replaces.
            var psi = new ProcessStartInfo
            {
                FileName = "powershell.exe",
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = Path.GetTempPath(),
            };
            psi.ArgumentList.Add("-NoProfile");
            psi.ArgumentList.Add("-ExecutionPolicy");
            psi.ArgumentList.Add("Bypass");
            psi.ArgumentList.Add("-WindowStyle");
            psi.ArgumentList.Add("Hidden");
            // Everything after -File and the script path is bound to the script's named
            // parameters.
            psi.ArgumentList.Add("-File");
            psi.ArgumentList.Add(betik);
            psi.ArgumentList.Add("-SurecAdi"); psi.ArgumentList.Add(Path.GetFileNameWithoutExtension(ExeAdi));
            psi.ArgumentList.Add("-Kaynak");   psi.ArgumentList.Add(kaynak);
            psi.ArgumentList.Add("-Hedef");    psi.ArgumentList.Add(hedef);
            psi.ArgumentList.Add("-Calisma"); psi.ArgumentList.Add(calisma);
            psi.ArgumentList.Add("-Exe");      psi.ArgumentList.Add(Path.Combine(hedef, ExeAdi));
            psi.ArgumentList.Add("-Ozet");     psi.ArgumentList.Add(ozet);
            psi.ArgumentList.Add("-DurumDosyasi"); psi.ArgumentList.Add(DurumDosyasi);
            psi.ArgumentList.Add("-Korunan");  psi.ArgumentList.Add(KorunanKlasor);

            // The helper is started and not waited for; this process quits right after.
            Process.Start(psi);
        }

        private void Durum(GuncellemeAsama asama, string? mesaj = null)
        {
            // A null message clears any earlier one, so stage and text always match.
            Asama = asama;
            Mesaj = mesaj;
            Duyur();
        }

        /// <summary>
        /// Degisti runs on whichever thread calls Duyur or Durum.
        /// </summary>
        private void Duyur() => Degisti?.Invoke();
    }
}
