namespace AldaTec.Veri.Algoritma;

/// <summary>
/// Kategorisine göre saat tercihi belirlenmiş derslere (bkz. <see cref="DersSaatAyarlari"/>) gün
/// içinde nerede aranacaklarını söyler.
/// </summary>
public static class DersSaatKurali
{
    /// <summary>
    /// One band of the day: Pay/Payda of the allowed window, counted from the start or end of the
    /// day according to Yon.
    /// </summary>
    public readonly record struct Dilim(SaatYonu Yon, int Pay, int Payda);

    /// <summary>Dersin kategorisine göre geçerli ilk eşleşen tercih.</summary>
    public static SaatTercihi? Tercih(OrtakDers c)
    {
        var ayar = VeriDeposu.Aktif.Ayarlar.DersSaati;
        if (!ayar.Etkin || ayar.Tercihler.Count == 0)
        {
            return null;
        }

        var kategori = VeriDeposu.Aktif.DersIle(c.DersNo)?.Kategori ?? "";
        if (string.IsNullOrWhiteSpace(kategori))
        {
            return null;
        }

        // Categories are compared trimmed and case-insensitively, and the first matching entry
        // wins even when later ones also match.
        var tercih = ayar.Tercihler.FirstOrDefault(t =>
            string.Equals(t.Kategori.Trim(), kategori.Trim(), StringComparison.OrdinalIgnoreCase));
        // A matched entry whose direction is Yok counts as no preference.
        return tercih is { Yon: not SaatYonu.Yok } ? tercih : null;
    }

    /// <summary>
    /// Bir derse ait tercihin gün üzerindeki kademe dilimleri, ilk kademe en dar olacak
    /// şekilde sıralı. Kural yoksa/etkin değilse boş liste — çağıran eski davranışa
    /// (tam pencere) döner.
    /// </summary>
    public static IReadOnlyList<Dilim> Dilimler(OrtakDers c)
    {
        var tercih = Tercih(c);
        if (tercih is null)
        {
            return [];
        }

        // Kademe is held to 1..5, so Kademe 3 gives shares 1/4, 2/4 and 3/4, and no band ever
        // covers the whole window.
        var kademe = Math.Clamp(tercih.Kademe, 1, 5);
        var liste = new List<Dilim>(kademe);
        for (var i = 1; i <= kademe; i++)
        {
            liste.Add(new Dilim(tercih.Yon, i, kademe + 1));
        }
        return liste;
    }

    /// <summary>
    /// Verilen bir başlangıç-bitiş aralığını (ilk..son) bu dilimin payı kadar daraltıp
    /// uzunluk kadarlık bir bloğun başlayabileceği alt aralığı döner.
    /// </summary>
    public static (int BaslangicSaat, int SonBaslangicSaat) Aralik(Dilim dilim, int ilk, int son, int uzunluk)
    {
        var pencere = son - ilk + 1;
        if (pencere <= 0)
        {
            // An empty or inverted window returns a start greater than its upper bound, so a loop
            // over it runs zero times.
            return (1, 0);
        }

        // Width is the share rounded up but never below the block length, e.g. window 8, share
        // 1/4, block 3: ceil(2) = 2, raised to 3.
        var pay = Math.Max(uzunluk, (int)Math.Ceiling(pencere * (double)dilim.Pay / dilim.Payda));
        pay = Math.Min(pay, pencere);

        // Both bounds are start hours; for window 1..8, width 3 and block 2, IlkSaatler gives 1..2
        // and the other direction gives 6..7.
        return dilim.Yon == SaatYonu.IlkSaatler
            ? (ilk, ilk + pay - uzunluk)
            : (son - pay + 1, son - uzunluk + 1);
    }
}
