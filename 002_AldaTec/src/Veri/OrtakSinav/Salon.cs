namespace AldaTec.Veri.OrtakSinav;

/// <summary>
/// Sınav salonu ve oturma düzeni (Salonlar tablosunun satırı). Satır 1 en ön sıradır.
/// </summary>
public sealed class Salon
{
    public long No { get; set; }
    public int ProgramNo { get; set; }
    public string Adi { get; set; } = "";
    public string KisaAdi { get; set; } = "";
    /// <summary>1 = tekli sıra, 2 = çiftli sıra.</summary>
    public int SiraTipi { get; set; } = 2;
    public int SatirSayisi { get; set; } = 5;
    public int SutunSayisi { get; set; } = 3;
    /// <summary>Hangi sütunlardan SONRA koridor var.</summary>
    public int[] Koridorlar { get; set; } = [];
    public KapiKosesi KapiKosesi { get; set; } = KapiKosesi.SagOn;
    /// <summary>Kullanılmayan koltuklar.</summary>
    public List<KoltukYeri> DevreDisi { get; set; } = [];
    public int SiraNo { get; set; }

    /// <summary>Bir sıradaki koltuk sayısı; en az 1.</summary>
    public int KoltukSayisi => Math.Max(1, SiraTipi);

    public bool KoridorVar(int sutun) => Koridorlar.Contains(sutun);

    /// <summary>Devre dışı olmayan koltuklar, önden arkaya ve soldan sağa.</summary>
    public IEnumerable<KoltukYeri> KullanilabilirKoltuklar()
    {
        for (var satir = 1; satir <= SatirSayisi; satir++)
            for (var sutun = 1; sutun <= SutunSayisi; sutun++)
                for (var koltuk = 1; koltuk <= KoltukSayisi; koltuk++)
                {
                    var yer = new KoltukYeri(satir, sutun, koltuk);
                    if (!DevreDisi.Contains(yer))
                        yield return yer;
                }
    }

    /// <summary>Sınıfın kendi odası için varsayılan düzende bir salon.</summary>
    public static Salon SinifIcin(Sinif sinif) => new() { Adi = sinif.Adi, KisaAdi = sinif.Adi };
}

/// <summary>Salondaki bir koltuk; metin biçimi "satir.sutun.koltuk".</summary>
public readonly record struct KoltukYeri(int Satir, int Sutun, int Koltuk)
{
    public override string ToString() => $"{Satir}.{Sutun}.{Koltuk}";

    public static bool Coz(string? metin, out KoltukYeri yer)
    {
        yer = default;
        var parcalar = (metin ?? "").Split('.');
        if (parcalar.Length != 3
            || !int.TryParse(parcalar[0], out var satir) || satir < 1
            || !int.TryParse(parcalar[1], out var sutun) || sutun < 1
            || !int.TryParse(parcalar[2], out var koltuk) || koltuk < 1)
            return false;
        yer = new KoltukYeri(satir, sutun, koltuk);
        return true;
    }
}
