/*
 * One duty assignment that links a teacher to a duty place, day and slot within a program, plus a
 * lock flag.
 */
namespace AldaTec.Veri;

public sealed class Nobet
{
    public int ProgramNo { get; set; }
    /// <summary>0-tabanlı gün no.</summary>
    public int Gun { get; set; }
    public int NobetYeriNo { get; set; }
    /// <summary>0=1.nöbet, 1=2.nöbet, 2=3.nöbet.</summary>
    public int Sira { get; set; }
    public int OgretmenNo { get; set; }
    public bool Kilitli { get; set; }
}
