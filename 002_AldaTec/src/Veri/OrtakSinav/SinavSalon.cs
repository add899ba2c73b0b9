namespace AldaTec.Veri.OrtakSinav;

/// <summary>Planlı sınavda kullanılan salon, gözetmen ve salon sırası.</summary>
public sealed class SinavSalon
{
    /// <summary>
    /// A room used in an exam is identified by exam and room together; SiraNo orders the rooms
    /// within one exam.
    /// </summary>
    public long SinavNo { get; set; }

    /// <summary>Okul Salon.SalonNo.</summary>
    public long SalonNo { get; set; }

    /// <summary>Gözetmen personel numarası.</summary>
    public int GozetmenNo { get; set; }

    /// <summary>Sınav içindeki salon sırası.</summary>
    public int SiraNo { get; set; }
}
