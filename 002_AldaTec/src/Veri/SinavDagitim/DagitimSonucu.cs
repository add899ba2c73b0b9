/*
 * Holds the outcome of seating students: placement counts, the placements, recorded neighbour
 * violations, students left unseated and a swap count. Per-criterion totals and the clean flag are
 * derived from those lists.
 */
using AldaTec.Veri.OrtakSinav;

namespace AldaTec.Veri.SinavDagitim
{
    /// <summary>Dağıtıma giren bir öğrenci: numarası, sınıfı, düzeyi ve dersi.</summary>
    public readonly record struct DagitimOgrencisi(long No, int SinifNo, int Duzey, int DersNo);

    public sealed record DagitimIhlali(long SalonNo, KoltukYeri Yer, long OgrenciNo, long KomsuOgrenciNo, string Kriter, string Yon);

    /// <summary>Yerleştirme sonucu.</summary>
    public sealed class DagitimSonucu
    {
        public int YerlesenSayisi { get; init; }
        public int ToplamKoltuk { get; init; }
        public List<SinavYerlesim> Yerlesimler { get; init; } = [];
        /// <summary>
        /// Rebuilt on every read by grouping Ihlaller on Kriter; two violations of one criterion
        /// and one of another give counts 2 and 1.
        /// </summary>
        public Dictionary<string, int> KriterOzeti =>
            Ihlaller.GroupBy(i => i.Kriter).ToDictionary(g => g.Key, g => g.Count());
        public List<DagitimIhlali> Ihlaller { get; init; } = [];
        public List<long> TasanOgrenciler { get; init; } = [];
        public int TakasSayisi { get; init; }

        /// <summary>İhlal sıfır VE öğrenci taşması yoksa yerleştirme temiz.</summary>
        public bool Temiz => Ihlaller.Count == 0 && TasanOgrenciler.Count == 0;
    }
}
