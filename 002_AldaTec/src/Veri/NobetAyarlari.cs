/*
 * Holds duty-scheduling options with their defaults. Kopyala returns a new instance with the same
 * six values; all six are value types, so the copy can be changed without touching the original.
 */
namespace AldaTec.Veri;

public sealed class NobetAyarlari
{
    public NobetGunTercihi GunTercihi { get; set; } = NobetGunTercihi.EnAzDersGunu;
    public int HaftalikMaks { get; set; } = 1;
    public bool SadeceDersGunu { get; set; } = true;
    public bool GunlukTekNobet { get; set; } = true;
    public bool AyniBinaTercihi { get; set; } = true;
    public bool GecmisiGozet { get; set; } = true;

    public NobetAyarlari Kopyala() => new()
    {
        GunTercihi = GunTercihi,
        HaftalikMaks = HaftalikMaks,
        SadeceDersGunu = SadeceDersGunu,
        GunlukTekNobet = GunlukTekNobet,
        AyniBinaTercihi = AyniBinaTercihi,
        GecmisiGozet = GecmisiGozet,
    };
}
