/*
 * Holds one duty place within a program: its name, its building, and fixed-size default arrays for
 * per-day needs and for task and lesson counts. The setters can replace any of these arrays with
 * one of a different size.
 */
namespace AldaTec.Veri;

public sealed class NobetYeri
{
    public int ProgramNo { get; set; }
    public int No { get; set; }
    public int KayitNo { get; set; }
    public string Adi { get; set; } = "";
    public int BinaNo { get; set; }
    public string Bina { get; set; } = "";
    public int[] GunlukIhtiyac { get; set; } = new int[8];
    public string KisaAdi { get; set; } = "";
    public int[,] GorevSayilari { get; set; } = new int[3, 8];
    public int[] AtananDersSayilari { get; set; } = new int[61];
    public int[,] DersDagilimi { get; set; } = new int[61, 101];
}
