/*
 * Describes one school program: identity, active flag, creation time, institution code and four
 * free text fields, with all string properties starting non-null.
 */
namespace AldaTec.Veri;

public sealed class OkulProgrami
{
    public int No { get; set; }
    public int KayitNo { get; set; }
    public string Adi { get; set; } = "";
    public string Id { get; set; } = "";
    public string Sifre { get; set; } = "000000000000";
    public int AktifMi { get; set; }
    public DateTime OlusturmaTarihi { get; set; }
    public string KurumKodu { get; set; } = "";
    public string Bilgi1 { get; set; } = "";
    public string Bilgi2 { get; set; } = "";
    public string Bilgi3 { get; set; } = "";
    public string Bilgi4 { get; set; } = "";
}
