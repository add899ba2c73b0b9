namespace AldaTec.UI.Servisler;

/// <summary>
/// Göreli sayfa yolunu, o sayfanın bağlı olduğu modül numarasına eşler.
/// </summary>
public static class ModulHaritasi
{
    /// Önek ve modül numarası; ilk eşleşen kural kazanır.
    private static readonly (string Onek, int Modul)[] Kurallar =
    {
        ("ortak-sinav", 102),

        ("siniflardaki-dersler", 101),
        ("ogretmene-ders-ata", 101),
        ("derslige-ders-ata", 101),

        ("ogretmen-programi", 101),
        ("sinif-programi", 101),
        ("derslik-programi", 101),
        ("nobetler", 101),

        ("degisiklik-gunlugu", 101),
        ("dagitimi-temizle", 101),
        ("program-cikti", 101),
        ("dagitim-ayarlari", 101),
        ("yerlesme-raporu", 101),
        ("yerlesmeyen-dersler", 101),
        ("kurtarma-onerileri", 101),
        ("degisenler", 101),
    };

    /// <summary>Yol bir modülün malıysa onu, yoksa hiçbirine ilişkin değilse <c>null</c>.</summary>
    public static int? Gerekli(string goreliYol)
    {
        var yol = Sadelestir(goreliYol);
        if (yol.Length == 0)
            return null;

        // Rules are tried in array order and the first hit wins. A path matches only the whole
        // prefix or the prefix followed by "/", so "nobetler-eski" does not match "nobetler".
        foreach (var (onek, modul) in Kurallar)
            if (yol.Equals(onek, StringComparison.OrdinalIgnoreCase)
                || yol.StartsWith(onek + "/", StringComparison.OrdinalIgnoreCase))
                return modul;

        return null;
    }

    private static string Sadelestir(string yol)
    {
        // Null or blank input becomes empty, which Gerekli turns into null.
        if (string.IsNullOrWhiteSpace(yol)) return "";
        var s = yol.Trim();
        // The query and fragment are cut before the slashes are trimmed, so "/nobetler/3?x=1"
        // becomes "nobetler/3".
        var p = s.IndexOfAny(['?', '#']);
        if (p >= 0) s = s[..p];
        return s.Trim('/');
    }
}
