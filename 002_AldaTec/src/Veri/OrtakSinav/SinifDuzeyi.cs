/*
 * Estimates a class grade by reading the first run of digits in a class name, returning 0 whenever
 * no grade from 1 to 12 can be read.
 */
namespace AldaTec.Veri.OrtakSinav;

/// <summary>Sınıf düzeyi tahmini. 1-12.</summary>
public static class SinifDuzeyi
{
    public const int EnKucuk = 1;
    public const int EnBuyuk = 12;

    /// <summary>
    /// "5A" -> 5. "9C" -> 9. Bulunamadıysa 0. Adın ilk rakam grubu ikiden uzunsa
    /// ya da 1-12 dışındaysa da 0.
    /// </summary>
    public static int Tahmin(string sinifAdi)
    {
        if (string.IsNullOrWhiteSpace(sinifAdi))
        {
            return 0;
        }

        int rakam = 0;

        while (rakam < sinifAdi.Length && !char.IsDigit(sinifAdi[rakam]))
        {
            rakam++;
        }

        if (rakam == sinifAdi.Length)
        {
            return 0;
        }

        int bitis = rakam;

        while (bitis < sinifAdi.Length && char.IsDigit(sinifAdi[bitis]))
        {
            bitis++;
        }

        // Runs longer than two digits are rejected, so "123A" gives 0.
        if (bitis - rakam > 2)
        {
            return 0;
        }

        // "10B" parses to 10, while "0A" parses to 0 and is out of range, so it returns 0.
        return int.TryParse(sinifAdi[rakam..bitis], out int duzey)
            && duzey is >= EnKucuk and <= EnBuyuk
            ? duzey
            : 0;
    }
}
