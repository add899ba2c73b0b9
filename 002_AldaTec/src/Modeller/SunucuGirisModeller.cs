/*
 * Holds the request a client sends to log in to the server and the server's reply. The reply
 * carries acceptance, customer details, expiry and a message.
 */
namespace AldaTec.Modeller;

public class SunucuGirisIstegi
{
    public int MusteriId { get; set; }
    public string? KullaniciAdi { get; set; }
    public string? DonanimId { get; set; }
    public string? PcAdi { get; set; }
    public string? Versiyon { get; set; }
    /// <summary>
    /// Defaults to 2, the value that MusteriTalepDto.KaynakAdi shows as "Masaüstü".
    /// </summary>
    public short GirisTipi { get; set; } = 2;
}

public class SunucuGirisSonucu
{
    public bool Kabul { get; set; }
    public int MusteriId { get; set; }
    public string? MusteriAdi { get; set; }
    public bool Aktif { get; set; }
    public DateTime? SonKullanimTarihi { get; set; }
    public int? KalanGun { get; set; }
    public string? Mesaj { get; set; }
}
