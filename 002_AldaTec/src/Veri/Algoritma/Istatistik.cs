/*
 * Sums weekly hours and placed hours over joint lessons that have at least one teacher; Kalan is
 * the difference between the two totals.
 */
namespace AldaTec.Veri.Algoritma;

public sealed class Istatistik
{
    public int Toplam { get; init; }
    public int Yerlesen { get; init; }
    public int Kalan => Toplam - Yerlesen;

    /// <summary>Öğretmeni olan tüm ortak derslerin haftalık ve yerleşmiş saatlerinden
    /// toplamları hesaplar.</summary>
    public static Istatistik Hesapla()
    {
        var toplam = 0;
        var yerlesen = 0;
        foreach (var c in VeriDeposu.Aktif.TumOrtakDersler.Values)
        {
            // Lessons without a teacher are left out of both totals.
            if (c.OgretmenSayisi == 0) continue;
            toplam += c.HaftalikDersSaati;
            yerlesen += c.YerlesmisSaat;
        }

        return new Istatistik { Toplam = toplam, Yerlesen = yerlesen };
    }
}
