using System.IO.Compression;
using AldaTec.Veri;

namespace AldaTec.Servisler;

/// <summary>
/// Makes, lists, imports, restores and deletes zipped copies of the open school's database file;
/// each backup zip holds the single database file.
/// </summary>
public sealed class YedekServisi
{
    private readonly ProgramOturumu _oturum;
    private const string EskiOnEk = "Yedek_";

    public YedekServisi(ProgramOturumu oturum) => _oturum = oturum;

    public static string VeriKlasoru
    {
        get
        {
            // A bare file name has no directory part, so the program's own folder stands in for
            // the data folder.
            var dizin = Path.GetDirectoryName(Uygulama.VeritabaniYolu);
            return string.IsNullOrEmpty(dizin) ? AppContext.BaseDirectory : dizin;
        }
    }

    public static string? KokKlasorAyari { get; set; }

    /// <summary>
    /// A configured root wins; otherwise backups live in a "yedekler" folder beside the database.
    /// </summary>
    public static string YedekKoku
        => string.IsNullOrEmpty(KokKlasorAyari) ? Path.Combine(VeriKlasoru, "yedekler") : KokKlasorAyari!;

    /// <summary>
    /// With no school open (number 0 or below) backups fall back to the flat root instead of a
    /// per-school subfolder.
    /// </summary>
    public static string YedekKlasoru
        => Uygulama.MusteriId > 0 ? OkulYedegi.Klasor(YedekKoku, Uygulama.MusteriId) : YedekKoku;

    public static VeriKonumu Konum()
    {
        var yol = Uygulama.VeritabaniYolu;
        var bilinen = !string.IsNullOrWhiteSpace(yol);
        var dosya = bilinen ? new FileInfo(yol!) : null;
        // Size is reported only for a file that exists; an unknown or missing path gives 0 and an
        // empty path string.
        var dosyaVar = dosya?.Exists == true;
        return new VeriKonumu(bilinen ? Path.GetFullPath(yol!) : "", bilinen, dosyaVar, dosyaVar ? dosya!.Length : 0L,
                              Path.GetFullPath(VeriKlasoru), Path.GetFullPath(YedekKlasoru));
    }

    /// <summary>Mevcut yedekleri yeniden eskiye listeler (okul alt klasörü + varsa eski düz
    /// klasör; aynı dosya ikisinde de görünmez).</summary>
    public IReadOnlyList<Yedek> Listele()
    {
        var adaylar = new List<Yedek>();

        if (Uygulama.MusteriId > 0)
            foreach (var yol in OkulYedegi.Listele(YedekKoku, Uygulama.MusteriId))
                adaylar.Add(Kunye(yol));

        foreach (var yol in EskiDuzendekiler())
            adaylar.Add(Kunye(yol));

        // A flat-layout file can also be found through the school folder, so duplicates are
        // dropped by path, ignoring case as Windows paths do.
        return adaylar.DistinctBy(y => y.Yol, StringComparer.OrdinalIgnoreCase)
                      .OrderByDescending(y => y.Zaman)
                      .ToList();
    }

    private static IEnumerable<string> EskiDuzendekiler()
    {
        // When the data folder holds more than one school database, flat "Yedek_" files cannot be
        // told apart by school, so none are listed.
        if (OkulVeritabani.Listele(VeriKlasoru).Take(2).Count() > 1)
            yield break;

        foreach (var dizin in new[] { YedekKoku, VeriKlasoru })
        {
            if (!Directory.Exists(dizin)) continue;
            foreach (var yol in Directory.GetFiles(dizin, $"{EskiOnEk}*.zip"))
                yield return yol;
        }
    }

    private static Yedek Kunye(string yol)
    {
        var dosya = new FileInfo(yol);
        // The time parsed from the file name wins; the file's last write time is used only when
        // the name carries none.
        return new Yedek(yol, dosya.Name, OkulYedegi.ZamanCoz(yol) ?? dosya.LastWriteTime, dosya.Length);
    }

    /// <summary>Tam veritabanı dosyasını zip'ler (okul alt klasöründe). Dosya adı zamandan türer;
    /// o ad doluysa zaman birer saniye ileri alınarak boş bir ad aranır.</summary>
    public async Task<Yedek> AlAsync()
    {
        var musteriId = OkulNumarasi();

        // Pending in-memory changes must reach disk first, or the zip would capture a stale
        // database.
        await _oturum.KaydetAsync(); // önce bellekteki her şeyi diske yaz
        var veritabani = Uygulama.VeritabaniYolu;
        if (!File.Exists(veritabani))
            throw new FileNotFoundException("Veritabanı dosyası bulunamadı.", veritabani);

        Directory.CreateDirectory(YedekKlasoru);

        var yol = BosYol(musteriId, DateTime.Now);
        // Pooled connections are released before zipping so the file is not held open while it is
        // read.
        SqliteDeposu.BaglantilariSerbestBirak();

        using (var zip = ZipFile.Open(yol, ZipArchiveMode.Create))
            zip.CreateEntryFromFile(veritabani, Path.GetFileName(veritabani), CompressionLevel.Optimal);

        return Kunye(yol);
    }

    private static int OkulNumarasi()
    {
        if (Uygulama.MusteriId <= 0)
            throw new InvalidOperationException("Okul veritabanı açık değil; yedek alınamaz.");
        return Uygulama.MusteriId;
    }

    private static string BosYol(int musteriId, DateTime zaman)
    {
        // Tries at most 60 names, one second apart; e.g. with 12:00:00 and 12:00:01 taken,
        // 12:00:02 is used.
        for (var deneme = 0; deneme < 60; deneme++)
        {
            var yol = OkulYedegi.TamYol(YedekKoku, musteriId, zaman);
            if (!File.Exists(yol)) return yol;
            zaman = zaman.AddSeconds(1);
        }
        throw new IOException("Yedek için boş bir dosya adı bulunamadı.");
    }

    /// <summary>Yedekten geri yükle: zip'in içindeki veritabanını geçici bir dosyaya çıkarır ve
    /// mevcut veritabanının üzerine kopyalar. Kopyalama başarısız olursa önceki dosyaya dönülür.</summary>
    public async Task GeriYukleAsync(Yedek yedek)
    {
        var veritabani = Uygulama.VeritabaniYolu;
        // The current database is parked here so a failed copy can be rolled back; the file is
        // always removed at the end.
        var guvenlik = veritabani + ".geri-alma";
        string? cikan = null;

        try
        {
            cikan = ZipIcindenDbCikar(yedek.Yol)
                ?? throw new InvalidOperationException("Yedek dosyasının içinde bir veritabanı bulunamadı.");

            // Connections must be closed before overwriting, or the copy can fail on a locked
            // file.
            SqliteDeposu.BaglantilariSerbestBirak();

            // Kopyalama başarısız olursa geri dönebilmek için mevcut veritabanını sakla.
            if (File.Exists(veritabani))
                File.Copy(veritabani, guvenlik, overwrite: true);

            // Çıkarılan dosyayı hedef veritabanına yaz, WAL/SHM dosyalarını temizle.
            try
            {
                File.Copy(cikan, veritabani, overwrite: true);

                // Leftover WAL/SHM files belong to the old database and would be replayed onto the
                // restored one, so they are deleted.
                foreach (var ek in new[] { veritabani + "-wal", veritabani + "-shm" })
                    if (File.Exists(ek)) File.Delete(ek);
            }
            catch
            {
                // Kopyalama başarısız: güvenlik yedeğinden geri dön.
                if (File.Exists(guvenlik)) File.Copy(guvenlik, veritabani, overwrite: true);
                throw;
            }

            // Reloads only after a successful copy, so the session never reads a half-written
            // file.
            await _oturum.YenidenYukleAsync();
        }
        finally
        {
            TemizleSessizce(cikan);
            TemizleSessizce(guvenlik);
        }
    }

    /// <summary>Yedek al, ardından tüm veriyi sıfırla. Sıra önemli: yedek önce alınır — veri
    /// silinse de geri dönüş mümkün kalır.</summary>
    public async Task<Yedek> TumVeriyiSifirlaAsync()
    {
        // The backup is taken first so the reset can still be undone from it.
        var yedek = await AlAsync();
        await _oturum.SifirlaAsync();
        return yedek;
    }

    public void Sil(Yedek yedek)
    {
        if (File.Exists(yedek.Yol))
            File.Delete(yedek.Yol);
    }

    /// <summary>Yedek dosyasının içeriğini okur.</summary>
    public byte[] Oku(Yedek yedek) => File.ReadAllBytes(yedek.Yol);

    /// <summary>Dışarıdan gelen bir yedeği yerel yedek klasörüne ekler — bu okula ait olmalı.
    /// Geri yüklemek ayrı bir adım.</summary>
    public Yedek IceAktar(string dosyaAdi, byte[] icerik)
    {
        var musteriId = OkulNumarasi();

        Directory.CreateDirectory(YedekKlasoru);
        // The name keeps the time encoded in the incoming file name when it has one; otherwise the
        // current time is used.
        var yol = BosYol(musteriId, OkulYedegi.ZamanCoz(dosyaAdi) ?? DateTime.Now);
        File.WriteAllBytes(yol, icerik);
        string? cikan = null;
        try
        {
            // The school check runs before extraction so a foreign backup is rejected and its
            // copied file deleted.
            OkulaAitMi(yol, musteriId);
            cikan = ZipIcindenDbCikar(yol)
                ?? throw new InvalidOperationException("Yüklenen dosya bir AldaTec yedeği değil: içinde veritabanı yok.");
        }
        catch (InvalidDataException)
        {
            TemizleSessizce(yol);
            throw new InvalidOperationException("Yüklenen dosya geçerli bir zip arşivi değil.");
        }
        catch
        {
            TemizleSessizce(yol);
            throw;
        }
        finally
        {
            TemizleSessizce(cikan);
        }

        return Kunye(yol);
    }

    /// <summary>İçeri aktarılan yedek bu okula mı ait, kontrol eder — yanlış okulun verisi sessizce
    /// geri yüklenirse, o anda açık olan okulun üstüne yazılır ve o okul verisini kaybeder.</summary>
    private static void OkulaAitMi(string zipYolu, int musteriId)
    {
        using var zip = ZipFile.OpenRead(zipYolu);
        var dosya = zip.Entries.FirstOrDefault(e => e.Name.EndsWith(".db", StringComparison.OrdinalIgnoreCase));
        if (dosya == null) return; // ZipIcindenDbCikar zaten "veritabanı yok" diye reddedecek
        // Only a school number that can be read from the entry name is compared; a name without
        // one passes this check.
        if (OkulVeritabani.MusteriNoCoz(dosya.Name) is { } musteri && musteri != musteriId)
            throw new InvalidOperationException(
                $"Bu yedek başka bir okula ait (okul no {musteri}); bu kurulum {musteriId} numaralı okula bağlı. " +
                "Yanlış dosya seçilmiş olabilir.");
    }

    /// <summary>Zip içindeki veritabanı dosyasını (sabit adı <c>okul.db</c>) temp'e çıkarır;
    /// yoksa başka adlı ilk <c>.db</c> dosyası kabul edilir. Dosyanın kendisi zaten
    /// bir SQLite veritabanıdır. Geçici ad her çağrıda benzersizdir (iki eşzamanlı işlem çakışmaz)
    /// — çağıran <see cref="TemizleSessizce"/> ile siler.</summary>
    private static string? ZipIcindenDbCikar(string zipYolu)
    {
        using var zip = ZipFile.OpenRead(zipYolu);
        // "okul.db" is preferred; otherwise the first ".db" entry in archive order is taken.
        var kaynak = zip.Entries.FirstOrDefault(e => e.Name.Equals("okul.db", StringComparison.OrdinalIgnoreCase))
                  ?? zip.Entries.FirstOrDefault(e => e.Name.EndsWith(".db", StringComparison.OrdinalIgnoreCase));
        if (kaynak == null) return null;

        // A new GUID per call keeps two simultaneous extractions from writing the same temp file.
        var gecici = Path.Combine(Path.GetTempPath(), $"aldatec-{Guid.NewGuid():N}.db");
        kaynak.ExtractToFile(gecici, overwrite: true);
        return gecici;
    }

    private static void TemizleSessizce(string? yol)
    {
        if (yol == null) return;
        try
        {
            if (File.Exists(yol)) File.Delete(yol);
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
            // silinemezse dosya kalır; önemli değil
        }
    }
}
