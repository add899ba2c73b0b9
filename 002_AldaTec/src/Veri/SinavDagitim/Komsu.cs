namespace AldaTec.Veri.SinavDagitim
{
    /// <summary>Bir koltuğun komşusu: komşu koltuğun indeksi ve yönü.</summary>
    public readonly record struct Komsu(int Indeks, KomsulukYonu Yon);
}
