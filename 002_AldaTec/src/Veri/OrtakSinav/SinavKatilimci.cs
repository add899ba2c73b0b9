namespace AldaTec.Veri.OrtakSinav;

/// <summary>
/// Bir öğrencinin bir sınava dahil oluşu; ders bazında. Aynı öğrencinin aynı sınavda
/// iki dersi varsa iki kayıt olur.
/// </summary>
public sealed class SinavKatilimci
{
    /// <summary>
    /// A student's rows are keyed by exam and subject together, never by student alone.
    /// </summary>
    public long SinavNo { get; set; }

    /// <summary>Okul Ogrenci.OgrenciNo.</summary>
    public long OgrenciNo { get; set; }

    /// <summary>Okul Ders.DersNo.</summary>
    public int DersNo { get; set; }

    /// <summary>Katılımcı listesine eklenmiş ama fiilen çıkarılmış.</summary>
    public bool HaricMi { get; set; }
}
