namespace AldaTec.Veri;

/// <summary>Gunluk tablosunun bir satırı: panoda bir değişiklik ve ondan önceki anlık görüntü.</summary>
public sealed class GunlukKaydi
{
    public long No { get; set; }
    public int ProgramNo { get; set; }
    public DateTime Zaman { get; set; }
    public string Kaynak { get; set; } = "";
    public string Ozet { get; set; } = "";
    public int DegisiklikSayisi { get; set; }
    public string Memo { get; set; } = "";
    public string OncekiJson { get; set; } = "";
    public string FarkJson { get; set; } = "";
}
