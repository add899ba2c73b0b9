namespace AldaTec.Veri.Algoritma;

/// <summary>Kapanmış dönemlerden, öğretmenlerin daha önce tuttuğu nöbet yerlerinin kümesi.</summary>
public sealed class NobetGecmisi
{
    // Öğretmen No → daha önce tuttuğu geçerli nöbet yerlerinin No'ları.
    private readonly Dictionary<int, HashSet<int>> _tutulanlar;

    private NobetGecmisi(Dictionary<int, HashSet<int>> tutulanlar) => _tutulanlar = tutulanlar;

    public static NobetGecmisi Bos { get; } = new(new Dictionary<int, HashSet<int>>());
    public bool Var => _tutulanlar.Count > 0;

    public bool DahaOnceTuttuMu(int ogretmenNo, int yerNo) =>
        _tutulanlar.TryGetValue(ogretmenNo, out var yerler) && yerler.Contains(yerNo);

    /// <summary>
    /// For an unknown teacher a new empty set is returned on each call; the stored sets are handed
    /// out as they are.
    /// </summary>
    public IReadOnlyCollection<int> Yerleri(int ogretmenNo) =>
        _tutulanlar.TryGetValue(ogretmenNo, out var yerler) ? yerler : new HashSet<int>();

    /// <summary>
    /// Her öğretmen için dönemleri en yeniden eskiye tarar ve tuttuğu yerleri birleştirir.
    /// Birleşim tüm geçerli yerleri kapsadığında küme en yeni dönemdeki yerlerden yeniden başlar;
    /// en yeni dönem de tüm yerleri kapsıyorsa küme boşalır (yeni tur).
    ///
    /// Dönemler Anahtar'a, eşitlikte No'ya göre sıralanır.
    /// </summary>
    /// <param name="donemler">Kapanmış dönemler.</param>
    /// <param name="gecerliYerler">Hesaba katılacak nöbet yerlerinin No'ları.</param>
    public static NobetGecmisi Kur(IEnumerable<NobetDonemi> donemler, IReadOnlyCollection<int> gecerliYerler)
    {
        // With fewer than two valid posts every teacher holds the same post, so the history
        // carries nothing and the shared empty instance is returned.
        int n = gecerliYerler.Count;
        if (n < 2) return Bos;                                           // tek yer varsa geçmiş gerekmez

        // En yeniden eskiye; aynı Anahtar'da büyük No önce gelir.
        var sirali = donemler.OrderByDescending(d => d.Anahtar).ThenByDescending(d => d.No).ToList();
        if (sirali.Count == 0) return Bos;

        // Dönem bazında: src[0] = en yeni, src[sirali.Count-1] = en eski.
        var src = sirali
            .Select(d => d.Satirlar
                .Where(s => s.OgretmenNo > 0 && gecerliYerler.Contains(s.NobetYeriNo))
                .GroupBy(s => s.OgretmenNo)
                .ToDictionary(gr => gr.Key, gr => gr.Select(s => s.NobetYeriNo).ToHashSet()))
            .ToList();

        var sonuc = new Dictionary<int, HashSet<int>>();
        foreach (int ogretmen in src.SelectMany(d => d.Keys).Distinct())
        {
            var u = new HashSet<int>();
            foreach (var d in src)
            {
                if (!d.TryGetValue(ogretmen, out var yerler)) continue;
                u.UnionWith(yerler);
                // Once the union reaches n, every valid post was held in this round, so the set
                // restarts from the newest period only. Example: with n = 3, newest {A}, older {B,
                // C} gives a union of 3, so the set becomes {A}.
                if (u.Count >= n)                                       // tüm yerler tutuldu → en yeni dönemden yeniden başla
                {
                    u = (src[0].TryGetValue(ogretmen, out var onceki)
                            ? new HashSet<int>(onceki) : new HashSet<int>())!;
                    // Both branches break; the scan of older periods always stops after a restart.
                    if (u.Count >= n) { u = new HashSet<int>(); break; } // en yeni dönem de hepsini kapsıyor → yeni tur
                    break;
                }
            }
            // Teachers whose set ends empty are left out, so a lookup for them finds nothing, the
            // same as a teacher never seen.
            if (u.Count > 0) sonuc[ogretmen] = u!;
        }

        // When no teacher remains, the shared empty instance is returned, so Var is false.
        return sonuc.Count == 0 ? Bos : new NobetGecmisi(sonuc);
    }
}
