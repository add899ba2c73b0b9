/*
 * Keeps the application's loaded records in integer-keyed dictionaries, plus a plain list of duty
 * entries, on one shared instance reached through Aktif. Callers fill the collections directly.
 * The rest of the class reads them as KayitNo-ordered sequences, null-returning lookups by number,
 * and counts. Temizle empties everything and resets the settings.
 */
namespace AldaTec.Veri;

/// <summary>
/// Uygulamanin tum okunmus verisini tutan merkezi depo.
/// </summary>
public sealed class VeriDeposu
{
    /// <summary>
    /// Created once when the type initializes and has no setter, so the shared instance is never
    /// swapped; only its contents change.
    /// </summary>
    public static VeriDeposu Aktif { get; } = new();

    public Ayarlar Ayarlar { get; set; } = new();

    /// <summary>
    /// The getters hand out the live dictionaries, so any caller can add, overwrite or remove
    /// entries directly.
    /// </summary>
    public Dictionary<int, OkulProgrami> TumProgramlar { get; } = [];
    public Dictionary<int, Ders> TumDersler { get; } = [];
    public Dictionary<int, Sinif> TumSiniflar { get; } = [];
    public Dictionary<int, Bina> TumBinalar { get; } = [];
    public Dictionary<int, Derslik> TumDerslikler { get; } = [];
    public Dictionary<int, Ogretmen> TumOgretmenler { get; } = [];
    public Dictionary<int, OrtakDers> TumOrtakDersler { get; } = [];
    public Dictionary<int, NobetYeri> TumNobetYerleri { get; } = [];
    /// <summary>
    /// Duty entries sit in an unkeyed list, so repeated entries are kept and no number lookup
    /// exists for them.
    /// </summary>
    public List<Nobet> TumNobetler { get; } = [];

    /// <summary>
    /// The sort is deferred and reruns on every enumeration, so it always reflects the current
    /// dictionary contents.
    /// </summary>
    public IEnumerable<OkulProgrami> ProgramListesi =>
        TumProgramlar.Values.OrderBy(p => p.KayitNo);

    public IEnumerable<Ders> DersListesi =>
        TumDersler.Values.OrderBy(d => d.KayitNo);

    public IEnumerable<Sinif> SinifListesi =>
        TumSiniflar.Values.OrderBy(s => s.KayitNo);

    public IEnumerable<Bina> BinaListesi =>
        TumBinalar.Values.OrderBy(b => b.KayitNo);

    public IEnumerable<Derslik> DerslikListesi =>
        TumDerslikler.Values.OrderBy(d => d.KayitNo);

    public IEnumerable<Ogretmen> OgretmenListesi =>
        TumOgretmenler.Values.OrderBy(o => o.KayitNo);

    public IEnumerable<OrtakDers> OrtakDersListesi =>
        TumOrtakDersler.Values.OrderBy(c => c.KayitNo);

    public IEnumerable<NobetYeri> NobetYeriListesi =>
        TumNobetYerleri.Values.OrderBy(n => n.KayitNo);

    /// <summary>
    /// An unknown number yields null instead of throwing, so callers must check the result.
    /// </summary>
    public Ders? DersIle(int no) =>
        TumDersler.TryGetValue(no, out var d) ? d : null;

    public Sinif? SinifIle(int no) =>
        TumSiniflar.TryGetValue(no, out var s) ? s : null;

    public Bina? BinaIle(int no) =>
        TumBinalar.TryGetValue(no, out var b) ? b : null;

    public Derslik? DerslikIle(int no) =>
        TumDerslikler.TryGetValue(no, out var d) ? d : null;

    public Ogretmen? OgretmenIle(int no) =>
        TumOgretmenler.TryGetValue(no, out var o) ? o : null;

    public OrtakDers? OrtakDersIle(int no) =>
        TumOrtakDersler.TryGetValue(no, out var c) ? c : null;

    public NobetYeri? NobetYeriIle(int no) =>
        TumNobetYerleri.TryGetValue(no, out var n) ? n : null;

    public int DersSayisi => TumDersler.Count;
    public int SinifSayisi => TumSiniflar.Count;
    public int BinaSayisi => TumBinalar.Count;
    public int DerslikSayisi => TumDerslikler.Count;
    public int OgretmenSayisi => TumOgretmenler.Count;
    public int OrtakDersSayisi => TumOrtakDersler.Count;
    public int NobetYeriSayisi => TumNobetYerleri.Count;
    /// <summary>
    /// Only entries with OgretmenNo above zero count: three entries, one with OgretmenNo 0, give 2.
    /// </summary>
    public int NobetSayisi => TumNobetler.Count(n => n.OgretmenNo > 0);

    public void Temizle()
    {
        // Assigns a fresh object rather than clearing the old one, so references held elsewhere
        // keep the previous settings.
        Ayarlar = new Ayarlar();
        TumProgramlar.Clear();
        TumDersler.Clear();
        TumSiniflar.Clear();
        TumBinalar.Clear();
        TumDerslikler.Clear();
        TumOgretmenler.Clear();
        TumOrtakDersler.Clear();
        TumNobetYerleri.Clear();
        TumNobetler.Clear();
    }
}
