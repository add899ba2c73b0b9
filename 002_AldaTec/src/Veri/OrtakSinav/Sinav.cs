namespace AldaTec.Veri.OrtakSinav;

/// <summary>Bir sınav oturumu (Sinavlar tablosunun satırı).</summary>
public sealed class Sinav
{
    public long No { get; set; }
    public int ProgramNo { get; set; }
    public string Adi { get; set; } = "";
    public DateOnly Tarih { get; set; }
    public TimeOnly Saat { get; set; }
    /// <summary>Dakika.</summary>
    public int Sure { get; set; } = 40;
    public int KitapcikSayisi { get; set; } = 2;
    public SinavDurumu Durum { get; set; }
    /// <summary>Dağıtımın rastgelelik tohumu; 0 henüz yok demektir.</summary>
    public int Tohum { get; set; }
    public SinavKurallari Kurallar { get; set; } = new();
    public string Aciklama { get; set; } = "";
    public DateTime OlusturmaTarihi { get; set; }

    /// <summary>Aynı gün ve [Saat, Saat + Sure) aralıkları kesişiyorsa çakışır.</summary>
    public bool CakisiyorMu(Sinav diger)
    {
        if (Tarih != diger.Tarih) return false;
        var bas = Saat.ToTimeSpan();
        var digerBas = diger.Saat.ToTimeSpan();
        return bas < digerBas + TimeSpan.FromMinutes(diger.Sure) && digerBas < bas + TimeSpan.FromMinutes(Sure);
    }
}

/// <summary>Komşu koltuklarda neyin yan yana gelmeyeceği.</summary>
public sealed class SinavKurallari
{
    public KomsulukKurali AyniSinif { get; set; } = new() { Sol = true, Sag = true };
    public KomsulukKurali AyniDuzey { get; set; } = new();
    public KomsulukKurali AyniDers { get; set; } = new();
    public KomsulukKurali AyniKitapcik { get; set; } = new() { Sol = true, Sag = true, On = true, Arka = true };
    /// <summary>Koridorun iki yanındaki koltuklar komşu sayılır mı.</summary>
    public bool KoridorKomsuSayilir { get; set; }
    public bool SiniflariKaristir { get; set; } = true;
}

/// <summary>Bir kuralın hangi yönlerde geçerli olduğu.</summary>
public sealed class KomsulukKurali
{
    public bool Sol { get; set; }
    public bool Sag { get; set; }
    public bool On { get; set; }
    public bool Arka { get; set; }
    public bool Capraz { get; set; }
}
