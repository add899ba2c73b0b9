using System.Globalization;

namespace AldaTec.Veri;

/// <summary>
/// Okul yedeği (.zip) dosya adı düzeni.
///
/// <para>
/// Dosya adı, müşteri numarası, alt çizgi ve saniyelik zaman damgasından oluşur
/// (ör. <c>3_20260715142501.zip</c>). Bu sınıf aynı düzeni üretir ve dosya adından müşteri
/// numarasını geri çözerek okul oturumuyla eşleştirir; başkalarının yedekleri sızmaz.
/// </para>
/// </summary>
public static class OkulYedegi
{
    /// <summary>Yedek dosyalarının uzantısı.</summary>
    public const string Uzanti = ".zip";

    /// <summary>Dosya adındaki saniyelik zaman damgasının biçimi.</summary>
    public const string ZamanBicimi = "yyyyMMddHHmmss";

    // --- Dizin --------------------------------------------------------------

    /// <summary>
    /// Okulun dosyalarının yazıldığı dizin (<c>…\&lt;kök&gt;\&lt;müşteri no&gt;\</c>).
    /// Dizini oluşturmaz; oluşturmak çağıranın işi.
    /// </summary>
    public static string Klasor(string kok, int musteriId)
        => Path.Combine(kok, NumaraDogrula(musteriId).ToString(CultureInfo.InvariantCulture));

    // --- Dosya adı ----------------------------------------------------------

    /// <summary>Dosya adının başındaki imza: <c>&lt;müşteri no&gt;_</c>.</summary>
    public static string OnEk(int musteriId)
        => NumaraDogrula(musteriId).ToString(CultureInfo.InvariantCulture) + "_";

    /// <summary>
    /// Verilen an için tam dosya adı. Saniyeden küçük parçalar ada girmez.
    /// </summary>
    public static string DosyaAdi(int musteriId, DateTime zaman)
        => OnEk(musteriId)
           + zaman.ToString(ZamanBicimi, CultureInfo.InvariantCulture)
           + Uzanti;

    /// <summary>Dizin + dosya adı, tam yol.</summary>
    public static string TamYol(string kok, int musteriId, DateTime zaman)
        => Path.Combine(Klasor(kok, musteriId), DosyaAdi(musteriId, zaman));

    // --- Sahiplik -----------------------------------------------------------

    /// <summary>
    /// Dosya adı bu okula mı ait? Dizin okula özeldir; bu kontrol dosya adındaki
    /// imza üzerinden ikinci bir yalıtım sağlar (dosya adının başına bakar).
    /// </summary>
    public static bool AitMi(string dosyaAdiVeyaYol, int musteriId)
    {
        // Non-positive numbers are rejected here rather than passed to OnEk, which would throw
        // instead of answering no.
        if (musteriId <= 0)
            return false;
        // Only the file name is tested, so a full path and a bare name give the same answer.
        string ad = Path.GetFileName(dosyaAdiVeyaYol);
        // The prefix includes the underscore, so school 3 owns "3_….zip" but not "31_….zip".
        return ad.StartsWith(OnEk(musteriId), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Dosya adının başındaki müşteri numarası (<c>3</c> → 3); imza taşımıyorsa
    /// null döndürür.
    /// </summary>
    public static int? MusteriNoCoz(string dosyaAdiVeyaYol)
    {
        // Extension is dropped first so "3_20260715142501.zip" splits into "3" and
        // "20260715142501".
        string baz = Path.GetFileNameWithoutExtension(dosyaAdiVeyaYol);
        int altCizgi = baz.IndexOf('_');
        // A name starting with "_" or with no underscore carries no customer number.
        if (altCizgi <= 0)
            return null;
        // NumberStyles.None rejects signs, spaces and separators, so "+3" or " 3" do not parse.
        if (!int.TryParse(baz.AsSpan(0, altCizgi), NumberStyles.None, CultureInfo.InvariantCulture, out int musteriId))
            return null;
        // Zero is not a valid customer number and is treated as no signature.
        return musteriId > 0 ? musteriId : null;
    }

    /// <summary>
    /// Dosya adındaki zaman damgası (ör. <c>3_20260715142501.zip</c> →
    /// 15.07.2026 14:25:01). Saati okunamayan imza null döndürür.
    /// </summary>
    public static DateTime? ZamanCoz(string dosyaAdiVeyaYol)
    {
        string baz = Path.GetFileNameWithoutExtension(dosyaAdiVeyaYol);
        int altCizgi = baz.IndexOf('_');
        // Needs at least one character after the underscore to hold a timestamp.
        if (altCizgi < 0 || altCizgi + 1 >= baz.Length)
            return null;
        // Exact parse with the same format used by DosyaAdi, so only names this class produces
        // round-trip; the parsed value has Kind Unspecified.
        if (!DateTime.TryParseExact(baz[(altCizgi + 1)..], ZamanBicimi,
                CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime zaman))
            return null;
        return zaman;
    }

    // --- Listeleme ----------------------------------------------------------

    /// <summary>
    /// Okulun yedeklerini yeniden eskiye sıralar. Klasörde olup adı okula ait olmayan
    /// dosyalar atlanır.
    /// </summary>
    public static IEnumerable<string> Listele(string kok, int musteriId)
    {
        // An invalid number yields an empty list here instead of the exception Klasor would raise.
        if (musteriId <= 0)
            return Array.Empty<string>();
        string klasor = Klasor(kok, musteriId);
        if (!Directory.Exists(klasor))
            return Array.Empty<string>();
        // The wildcard narrows the scan, but AitMi is still applied because the system wildcard
        // match can differ from an exact prefix test.
        return Directory.EnumerateFiles(klasor, OnEk(musteriId) + "*.zip")
            .Where(y => AitMi(y, musteriId))
            .OrderByDescending(y => ZamanCoz(y) is DateTime z ? z : File.GetLastWriteTime(y))
            .ToList();
    }

    /// <summary>
    /// İstekten gelen dosya adını klasörle sınırlar. Dizin geçişi (/, \, ..) ve okula
    /// ait olmayan/olağan dışı dosya null döndürür.
    /// </summary>
    public static string? GuvenliYol(string kok, int musteriId, string dosyaAdi)
    {
        if (string.IsNullOrWhiteSpace(dosyaAdi))
            return null;
        // Separators and ".." are rejected before any path is built, so the name can only refer to
        // an entry directly inside the school folder.
        if (dosyaAdi.Contains('/') || dosyaAdi.Contains('\\') || dosyaAdi.Contains("..", StringComparison.Ordinal))
            return null;
        // AitMi also returns false for a non-positive number, so Klasor below never throws from
        // this method.
        if (!AitMi(dosyaAdi, musteriId))
            return null;
        if (!dosyaAdi.EndsWith(Uzanti, StringComparison.OrdinalIgnoreCase))
            return null;
        string klasor = Path.GetFullPath(Klasor(kok, musteriId));
        string tamYol = Path.GetFullPath(Path.Combine(klasor, dosyaAdi));
        // Both sides are full paths; appending the separator stops a sibling folder such as
        // "<kök>\31" from passing the check for "<kök>\3".
        return tamYol.StartsWith(klasor + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)
            ? tamYol
            : null;
    }

    // ---------------------------------------------------------------- yardımcı

    private static int NumaraDogrula(int musteriId)
    {
        // Every name and folder builder goes through this check, so no path is ever formed for a
        // zero or negative number.
        if (musteriId <= 0)
            throw new ArgumentOutOfRangeException(nameof(musteriId),
                "Müşteri numarası pozitif olmalı; yedek adı belirlenemiyor.");
        return musteriId;
    }
}
