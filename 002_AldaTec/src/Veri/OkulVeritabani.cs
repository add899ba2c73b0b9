using System.Globalization;

namespace AldaTec.Veri;

/// <summary>
/// Okulun veritabanı dosyalarının adlandırma ve keşif kuralı.
/// <para>
/// Dosya adı, müşteri numarasıyla türetilir: <c>okul_{musteriId}.db</c>. Bu tek bir yerde
/// tutulur; başka katman bu ön eki kendisi yazmaz.
/// </para>
/// <para>
/// <b>Neden müşteri numarası adın parçası?</b> İki okulun dosyası aynı klasöre düşebilir
/// (okul_11.db, okul_33.db). Müşteri numarası benzersiz olduğu için dosya adı da
/// benzersiz kalır ve iki okul birbirinin dosyasını paylaşmaz.
/// </para>
/// </summary>
public static class OkulVeritabani
{
    /// <summary>Dosya adının ortak öneki.</summary>
    public const string OnEk = "okul_";
    /// <summary>Dosya uzantısı.</summary>
    public const string Uzanti = ".db";

    /// <summary>Verilen müşteri numarasının dosya adı: <c>okul_{id}.db</c>.</summary>
    public static string DosyaAdi(int musteriId)
    {
        // Zero or negative numbers would produce names that MusteriNoCoz would reject, so they are
        // refused here.
        if (musteriId <= 0)
            throw new ArgumentOutOfRangeException(nameof(musteriId),
                "Müşteri numarası pozitif olmalı; veritabanı adı belirlenemiyor.");
        return OnEk + musteriId + Uzanti;
    }

    /// <summary>Dosya tam yolu (klasör + ad).</summary>
    public static string TamYol(string klasor, int musteriId)
        => Path.Combine(klasor, DosyaAdi(musteriId));

    /// <summary>
    /// Bir dosya adından müşteri numarasını çözer; tanınmayan dosya <c>null</c> döner.
    /// Ön ekten sonrası pozitif bir tam sayı değilse dosya tanınmaz.
    /// </summary>
    public static int? MusteriNoCoz(string dosyaAdiVeyaYol)
    {
        var ad = Path.GetFileNameWithoutExtension(dosyaAdiVeyaYol);
        // Case-insensitive so names like OKUL_5.db are still recognised.
        if (!ad.StartsWith(OnEk, StringComparison.OrdinalIgnoreCase)) return null;
        // Text after the prefix must be a positive integer; "okul_abc" or "okul_0" give null.
        return int.TryParse(ad.AsSpan(OnEk.Length), out var no) && no > 0 ? no : null;
    }

    /// <summary>
    /// Klasördeki tüm okul veritabanlarını (müşteriNo, dosyaYolu) çifti olarak verir; sıra gözetmez.
    /// <see cref="MusteriNoCoz"/> ile çözülemeyen dosyalar alınmaz.
    /// </summary>
    public static IEnumerable<(int MusteriId, string Yol)> Listele(string klasor)
    {
        if (!Directory.Exists(klasor)) yield break;
        // The wildcard pattern alone can match other names, so each file is checked again by
        // MusteriNoCoz.
        foreach (var yol in Directory.EnumerateFiles(klasor, OnEk + "*" + Uzanti))
            if (MusteriNoCoz(yol) is { } no) yield return (no, yol);
    }
}

/// <param name="Yol">Hazır veritabanının tam dosya yolu.</param>
/// <param name="Olusturuldu"><c>true</c>: dosya ilk kez oluşturuldu;
/// <c>false</c>: dosya zaten varmış, iş atlandı.</param>
public readonly record struct OkulKurulumSonucu(string Yol, bool Olusturuldu);

/// <summary>
/// Bir okulun ilk çalıştırmasında, okul kaydından boş bir veritabanı iskeleti kurar.
/// </summary>
public static class OkulVeritabaniKurucu
{
    /// <summary>
    /// Dosyanın var olmasını sağlar. Zaten varsa hiçbir şey yapılmaz; dosya silinmez.
    /// Varsayılan program (No=1) ve başlık ayarları okul kaydından üretilir.
    /// </summary>
    public static OkulKurulumSonucu EminOl(string klasor, int musteriId, string? okulAdi = null, string? kurumKodu = null)
    {
        var yol = OkulVeritabani.TamYol(klasor, musteriId);
        // An existing file is never opened or changed here, even if it is empty or incomplete.
        if (File.Exists(yol))
            return new OkulKurulumSonucu(yol, Olusturuldu: false);

        Directory.CreateDirectory(klasor);
        var depo = new SqliteDeposu(yol);
        // Schema is created before saving, since the save writes into those tables.
        depo.EminOlVeritabaniHazir();

        var veri = new VeriDeposu();
        // Program number 1 is the default program saved below.
        veri.TumProgramlar[1] = new OkulProgrami
        {
            No = 1, KayitNo = 1,
            Adi = ProgramAdi(okulAdi),
            AktifMi = 1,
            KurumKodu = kurumKodu ?? "",
            OlusturmaTarihi = DateTime.Now,
        };
        veri.Ayarlar.OkulAdi2 = (okulAdi ?? "").ToUpper(CultureInfo.GetCultureInfo("tr-TR"));
        veri.Ayarlar.OkulAdi3 = DonemMetni() + " HAFTALIK DERS PROGRAMI";

        depo.Kaydet(1, veri);
        // Releases pooled connections so the new file is not held open after setup.
        SqliteDeposu.BaglantilariSerbestBirak();
        return new OkulKurulumSonucu(yol, Olusturuldu: true);
    }

    private static string ProgramAdi(string? okulAdi)
    {
        var baz = (okulAdi ?? "").Trim();
        return string.IsNullOrEmpty(baz) ? "HAFTALIK DERS PROGRAMI" : baz.ToUpper(CultureInfo.GetCultureInfo("tr-TR")) + " HAFTALIK DERS PROGRAMI";
    }

    private static string DonemMetni()
    {
        var simdi = DateTime.Today;
        // The school year starts in September: in March 2025 it is 2024, in October 2025 it is
        // 2025.
        var egitimYili = simdi.Month >= 9 ? simdi.Year : simdi.Year - 1;
        return $"{egitimYili}-{egitimYili + 1} ÖĞRETİM YILI";
    }
}
