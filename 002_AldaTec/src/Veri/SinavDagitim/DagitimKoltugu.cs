/*
 * Describes one seat of a hall layout: its hall, place and X/Y coordinates, plus a neighbour list
 * that starts empty and is filled afterwards.
 */
using AldaTec.Veri.OrtakSinav;

namespace AldaTec.Veri.SinavDagitim
{
    /// <summary>Salon düzeninin bir koltuğu ve komşuları.</summary>
    public sealed class DagitimKoltugu
    {
        public int Indeks { get; init; }
        public long SalonNo { get; init; }
        public KoltukYeri Yer { get; init; }
        public int X { get; init; }
        public int Y { get; init; }
        public List<Komsu> Komsular { get; } = [];
    }
}
