using AldaTec.Veri;

namespace AldaTec.Tests;

/// <summary>Tests share the static Uygulama, so they run one at a time.</summary>
[CollectionDefinition(nameof(OkulDosyasi), DisableParallelization = true)]
public sealed class OkulDosyasiKoleksiyonu;

/// <summary>Opens a fresh school database file in a temporary folder, as the desktop start does.</summary>
public sealed class OkulDosyasi : IDisposable
{
    public string Klasor { get; } = Path.Combine(Path.GetTempPath(), "aldatec-test-" + Guid.NewGuid().ToString("N"));

    public OkulDosyasi(int musteriId = 7)
    {
        OkulVeritabaniKurucu.EminOl(Klasor, musteriId, "Deneme Lisesi");
        Uygulama.Ac(VeritabaniCozucu.MusteriIle(Klasor, musteriId, "test"));
    }

    public void Dispose()
    {
        SqliteDeposu.BaglantilariSerbestBirak();
        try { Directory.Delete(Klasor, recursive: true); } catch (IOException) { }
    }
}
