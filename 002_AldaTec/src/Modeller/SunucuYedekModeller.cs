/*
 * Describes server-side backups: one row per backup file, and a per-customer summary with the
 * latest file and a count.
 */
namespace AldaTec.Modeller;

public class SunucuYedekSatiri
{
    public string DosyaAdi { get; set; } = "";
    public DateTime Zaman { get; set; }
    public long Boyut { get; set; }
}

public class SunucuYedekBilgisi
{
    public bool Var { get; set; }
    public int MusteriId { get; set; }
    public string? DosyaAdi { get; set; }
    public long Boyut { get; set; }
    public DateTime? Zaman { get; set; }
    public int Adet { get; set; }
}
