using AldaTec.Lisans;

namespace AldaTec.Servisler;

/// <summary>
/// Bu cihazın etkin modülleri. Kimlikler <see cref="Modul.Normalle"/> ile
/// normalleştirilerek saklanır ve karşılaştırılır.
/// </summary>
public sealed class ModulYetkileri
{
    /// <summary>
    /// The set is replaced as a whole instead of modified in place, so a collection already
    /// returned by Idler keeps its old contents.
    /// </summary>
    private HashSet<int> _idler = new();

    public event Action? Degisti;

    /// <summary>Modül listesinin ayarlanıp ayarlanmadığı.</summary>
    public bool Yuklendi { get; private set; }

    public IReadOnlyCollection<int> Idler => _idler;

    public bool DersDagitim => Var(101);
    public bool OrtakSinav => Var(102);

    public bool Var(int modulId) => _idler.Contains(Modul.Normalle(modulId));

    public void Ayarla(IEnumerable<int> modulIdleri)
    {
        // A null list counts as empty, yet still marks the list as loaded.
        _idler = (modulIdleri ?? Array.Empty<int>()).Select(Modul.Normalle).ToHashSet();
        Yuklendi = true;
        Degisti?.Invoke();
    }

    public void Temizle()
    {
        _idler = new();
        Yuklendi = false;
        Degisti?.Invoke();
    }
}
