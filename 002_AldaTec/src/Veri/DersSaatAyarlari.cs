namespace AldaTec.Veri;

/// <summary>
/// Kategoriye göre ders saati tercihleri (bkz. <see cref="Algoritma.DersSaatKurali"/>);
/// Ayarlar.DersSaatAyarlariJson olarak saklanır.
/// </summary>
public sealed class DersSaatAyarlari
{
    public bool Etkin { get; set; }
    public List<SaatTercihi> Tercihler { get; set; } = [];
}

/// <summary>Bir ders kategorisinin günün hangi ucunda, kaç kademede aranacağı.</summary>
public sealed class SaatTercihi
{
    public string Kategori { get; set; } = "";
    public SaatYonu Yon { get; set; }
    public int Kademe { get; set; } = 1;
}
