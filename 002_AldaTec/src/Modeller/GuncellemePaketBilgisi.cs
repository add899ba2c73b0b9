/*
 * Describes an available update package: presence, size, date, SHA-256 text and download URL.
 */
namespace AldaTec.Modeller;

public class GuncellemePaketBilgisi
{
    public bool Mevcut { get; set; }
    public long Boyut { get; set; }
    public DateTime? Tarih { get; set; }
    public string? Sha256 { get; set; }
    public string? IndirmeUrl { get; set; }
}
