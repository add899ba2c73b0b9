/*
 * Holds three classes that are pure data: Ders, Bina and Derslik, each with settable properties
 * and no behaviour of its own. All three carry ProgramNo, No and KayitNo. The per-day arrays have
 * length 8 and the day/hour matrices are [8, 19], so day and hour numbers index them directly and
 * slot 0 stays unused.
 */
namespace AldaTec.Veri;

public sealed class Ders
{
    public int ProgramNo { get; set; }
    public int No { get; set; }
    public int KayitNo { get; set; }
    public string Id { get; set; } = "";
    public string Adi { get; set; } = "";
    public string KisaAdi { get; set; } = "";
    public int HaftalikDersSaati { get; set; }
    public string Grubu { get; set; } = "";
    public string Kategori { get; set; } = "";
    public int SiraNo { get; set; }
    public int EkGorevPlanNo { get; set; }
    public bool DevamliMi { get; set; }
    public bool KesinlikleBolunmesin { get; set; }
    /// <summary>
    /// A new Ders counts as a lesson unless this is set to false.
    /// </summary>
    public bool DersMi { get; set; } = true;
    public int SinifKisiti { get; set; }
    public int SecmeliGrupId { get; set; }
    public int Aciklama1 { get; set; }
    public int Aciklama2 { get; set; }
    public int Aciklama3 { get; set; }
    /// <summary>Blok uzunlukları, 1..7 indeksli (ör. "2+2+1").</summary>
    public int[] YerlesmeBicimi { get; set; } = new int[8];
    /// <summary>Gün 1..7, saat 1..18 indeksli.</summary>
    public bool[,] MumkunHucreler { get; set; } = new bool[8, 19];
}

public sealed class Bina
{
    public int ProgramNo { get; set; }
    public int No { get; set; }
    public int KayitNo { get; set; }
    public string Adi { get; set; } = "";
    public string KisaAdi { get; set; } = "";
    public string Aciklama { get; set; } = "";
}

public sealed class Derslik
{
    public int ProgramNo { get; set; }
    public int No { get; set; }
    public int KayitNo { get; set; }
    public string Id { get; set; } = "";
    public string Adi { get; set; } = "";
    public string KisaAdi { get; set; } = "";
    public int ToplamDersSaati { get; set; }
    public int AlinanDersSaati { get; set; }
    public int KalanDersSaati { get; set; }
    public int YerlesmisHucreSayisi { get; set; }
    /// <summary>Gün 1..7 indeksli.</summary>
    public byte[] GunlukYerlesen { get; set; } = new byte[8];
    /// <summary>
    /// These two arrays are sized like GunlukYerlesen, so they are also indexed by day 1..7. A byte
    /// comfortably holds hour numbers up to 18.
    /// </summary>
    public byte[] GunlukIlkSaat { get; set; } = new byte[8];
    public byte[] GunlukSonSaat { get; set; } = new byte[8];
    /// <summary>Gün 1..7, saat 1..18 indeksli; 0 kullanılmaz.</summary>
    public bool[,] HareketliMatrisi { get; set; } = new bool[8, 19];
    /// <summary>
    /// These three matrices share the [8, 19] shape of HareketliMatrisi and are read with the same
    /// day and hour indices.
    /// </summary>
    public bool[,] KapaliMatrisi { get; set; } = new bool[8, 19];
    public int[,] OrtakDersNoMatrisi { get; set; } = new int[8, 19];
    public int[,] DersDisiMatrisi { get; set; } = new int[8, 19];
}
