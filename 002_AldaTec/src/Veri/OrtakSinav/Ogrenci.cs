/*
 * Holds one student's numbers, name parts, gender and active flag. AdiSoyadi joins the first and
 * last name with a space and trims it, so a missing part leaves no stray space.
 */
namespace AldaTec.Veri.OrtakSinav;

/// <summary>
/// Ortak sınavda kullanılan temel öğrenci bilgisi.
/// </summary>
public sealed class Ogrenci
{  public long No { get; set; }

    public int ProgramNo { get; set; }

    public int SinifNo { get; set; }

    public string OkulNo { get; set; } = "";

    public string TcNo { get; set; } = "";

    public string Adi { get; set; } = "";

    public string Soyadi { get; set; } = "";

    public string AdiSoyadi => (Adi + " " + Soyadi).Trim();

    public string Cinsiyet { get; set; } = "";

    public int SiraNo { get; set; }

    public bool AktifMi { get; set; } = true;
}
