/*
 * Declares duty preference enums and a static class of shared integer and string constants.
 */
namespace AldaTec.Veri;

// -- Nöbet tercihleri
public enum NobetGunTercihi { Farketmez = 0, EnAzDersGunu = 1, EnCokDersGunu = 2 }
public enum SaatYonu { Yok = 0, IlkSaatler = 1, SonSaatler = 2 }

// -- Sabitler
public static class Sabitler
{
    public const int MaksimumKayitSayisi = 3600;
    /// <summary>
    /// With SaatSayisi, a day-by-period table sized from these constants has 7 × 18 = 126 cells.
    /// </summary>
    public const int GunSayisi = 7;
    public const int SaatSayisi = 18;
    public const int OrtakDersBaglantiUstSiniri = 50;
    public const string ProgramSurumu = "12.003";

    /// <summary>
    /// The view type codes run consecutively from 1 to 8, one per view, so none of them uses zero.
    /// </summary>
    public const int GorunumTipiProgram = 1;
    public const int GorunumTipiDers = 2;
    public const int GorunumTipiSinif = 3;
    public const int GorunumTipiDerslik = 4;
    public const int GorunumTipiOgretmen = 5;
    public const int GorunumTipiOrtakDers = 6;
    public const int GorunumTipiNobet = 7;
    public const int GorunumTipiPlan = 8;
}
