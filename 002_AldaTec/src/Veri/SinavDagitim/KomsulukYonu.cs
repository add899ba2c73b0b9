namespace AldaTec.Veri.SinavDagitim;

/// <summary>
/// Direction in which two seats are neighbours.
/// </summary>
public enum KomsulukYonu
{
    Yatay = 0,
    /// <summary>Öndeki satırın aynı sütunu.</summary>
    Dikey,
    /// <summary>
    /// Diagonal relation between neighbouring seats.
    /// </summary>
    Capraz,
}
