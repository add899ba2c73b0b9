namespace AldaTec.Veri.OrtakSinav;

/// <summary>
/// Öğrencinin koltuğu ve kitapçığı.
/// </summary>
public sealed class SinavYerlesim
{
    public long SinavNo { get; set; }
    public long SalonNo { get; set; }
    public int Satir { get; set; }
    public int Sutun { get; set; }
    public int Koltuk { get; set; }

    /// <summary>Okul Ogrenci.OgrenciNo.</summary>
    public long OgrenciNo { get; set; }

    /// <summary>Kitapçık türü.</summary>
    public int Kitapcik { get; set; }

    /// <summary>
    /// Computed from the three seat fields on every read; setting those fields changes it.
    /// </summary>
    public KoltukYeri Yer => new(Satir, Sutun, Koltuk);
}
