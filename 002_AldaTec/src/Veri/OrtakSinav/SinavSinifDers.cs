namespace AldaTec.Veri.OrtakSinav;

/// <summary>Planlı sınavın kapsadığı sınıf-ders eşleşmesi.</summary>
public sealed class SinavSinifDers
{
    /// <summary>
    /// One row per class-subject pair, so an exam covering two subjects of the same class has two
    /// rows.
    /// </summary>
    public long SinavNo { get; set; }

    /// <summary>Okul Sinif.SinifNo.</summary>
    public int SinifNo { get; set; }

    /// <summary>Okul Ders.DersNo.</summary>
    public int DersNo { get; set; }
}
