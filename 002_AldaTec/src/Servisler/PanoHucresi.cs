namespace AldaTec.Servisler;

/// <summary>
/// Ders programi panosunda gun+saat hucresi dolu oldugunda saglanan bilgi.
/// </summary>
public readonly record struct PanoHucresi(
    int Gun,
    int Saat,
    int OrtakDersNo,
    bool Hareketli,
    bool Kapali,
    bool BlokBaslangici,
    int BlokUzunlugu);
