namespace AldaTec.Servisler;

/// <summary>Panoda seçili hedef — sahip türü, sahip numarası ve ortak ders
/// numarası üçlüsüyle kimliklenir.</summary>
public readonly record struct PanoHedefi(PanoSahibi Sahip, int SahipNo, int OrtakDersNo);
