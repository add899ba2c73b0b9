/*
 * Exposes the logged-in user's identity and school, and offers asynchronous logout.
 */
namespace AldaTec.Servisler;

public interface IKullaniciOturumu
{
    bool GirisYapildi { get; }
    int MusteriId { get; }
    string? KullaniciAdi { get; }
    string? AdiSoyadi { get; }
    string? OkulAdi { get; }
    Task CikisAsync();
}
