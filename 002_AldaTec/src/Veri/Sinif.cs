namespace AldaTec.Veri;

/// <summary>Sınıf modeli. Ders saatleri ve yerleşim durumu burada tutulur.</summary>
public sealed class Sinif
{
    public int ProgramNo { get; set; }
    public int No { get; set; }
    public int KayitNo { get; set; }
    public string Id { get; set; } = "";
    public string Adi { get; set; } = "";
    public int BinaNo { get; set; }
    public int Duzey { get; set; }
    public int ToplamDersSaati { get; set; }
    public int AlinanDersSaati { get; set; }
    public int KalanDersSaati { get; set; }
    public int YerlesmisHucreSayisi { get; set; }
    public int[] GunlukYerlesen { get; set; } = new int[8];
    /// <summary>
    /// Per-day first and last period, indexed by day 1..7.
    /// </summary>
    public byte[] GunlukIlkSaat { get; set; } = new byte[8];
    public byte[] GunlukSonSaat { get; set; } = new byte[8];
    /// <summary>
    /// Day-by-period grids, day 1..7 and period 1..18; index 0 unused.
    /// </summary>
    public int[,] OrtakDersNoMatrisi { get; set; } = new int[8, 19];
    public bool[,] HareketliMatrisi { get; set; } = new bool[8, 19];
    public int[,] DersDisiMatrisi { get; set; } = new int[8, 19];
    public bool[,] KapaliMatrisi { get; set; } = new bool[8, 19];
}

public static class SinifYardimcisi
{
    /// <summary>
    /// Sınıfın bir gündeki slot sayısı (GunlukIlkSaat .. GunlukSonSaat, dahil).
    /// 0 dönerse o gün tamamen kapalıdır.
    /// </summary>
    public static int GunlukSlotSayisi(byte ilkSaat, byte sonSaat)
    {
        // A first period of 0 or a last period before the first marks the day as closed; e.g. 3..6
        // gives 4 slots.
        if (ilkSaat < 1 || sonSaat < ilkSaat)
            return 0;
        return (sonSaat - ilkSaat) + 1;
    }

    /// <summary>
    /// Sınıfın haftalık toplam slot sayısı (tüm günlerin toplamı).
    /// </summary>
    public static int HaftalikSlotSayisi(Sinif sinif)
    {
        // Capped at 7 because the per-day arrays only hold days 1..7.
        int gunSayisi = Math.Min(VeriDeposu.Aktif.Ayarlar.GunSayisi, Sabitler.GunSayisi);
        int toplam = 0;
        for (int gun = 1; gun <= gunSayisi; gun++)
            toplam += GunlukSlotSayisi(sinif.GunlukIlkSaat[gun], sinif.GunlukSonSaat[gun]);
        return toplam;
    }
}
