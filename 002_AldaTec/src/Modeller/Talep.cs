/*
 * Defines the request status codes and two request DTOs, one for customer feedback and one for
 * demo requests. Both DTOs turn their numeric status and source fields into display names. The
 * status text comes from TalepDurumlari.Ad and the source rule is value 2 for desktop and anything
 * else for web.
 */
namespace AldaTec.Modeller;

/// <summary>Talep durumları — yeni talep durum=0 ile başlar.</summary>
public static class TalepDurumlari
{
    public const short Yeni = 0;
    public const short Islemde = 1;
    public const short Tamamlandi = 2;
    public const short Reddedildi = 3;

    /// <summary>
    /// Any value not listed, including unknown codes, is shown as "Yeni", the same as 0.
    /// </summary>
    public static string Ad(short durum) => durum switch
    {
        Islemde => "İşlemde",
        Tamamlandi => "Tamamlandı",
        Reddedildi => "Reddedildi",
        _ => "Yeni"
    };
}

/// <summary>Müşteri geri-bildirim talebi.</summary>
public class MusteriTalepDto
{
    public int Id { get; set; }
    public int? MusteriId { get; set; }
    public int? KullaniciId { get; set; }
    public string? KullaniciAdi { get; set; }
    public string? Baslik { get; set; }
    public string? Aciklama { get; set; }
    public short Durum { get; set; }
    public string? Cevap { get; set; }
    public short? GirisTipi { get; set; }
    public DateTime OlusturmaTarihi { get; set; }
    public DateTime? GuncellemeTarihi { get; set; }

    public string DurumAdi => TalepDurumlari.Ad(Durum);
    /// <summary>
    /// Only GirisTipi 2 counts as desktop; null or any other value is shown as "Web".
    /// </summary>
    public string KaynakAdi => GirisTipi == 2 ? "Masaüstü" : "Web";
}

/// <summary>Demo talebi.</summary>
public class DemoTalepDto
{
    public int Id { get; set; }
    public string? AdSoyad { get; set; }
    public string? Telefon { get; set; }
    public string? Email { get; set; }
    public string? Firma { get; set; }
    public short? TalepTipi { get; set; }
    public string? Aciklama { get; set; }
    public short Durum { get; set; }
    public string? Cevap { get; set; }
    public DateTime OlusturmaTarihi { get; set; }
    public DateTime? GuncellemeTarihi { get; set; }

    public string DurumAdi => TalepDurumlari.Ad(Durum);
    /// <summary>
    /// Applies the same rule to TalepTipi: 2 is desktop and anything else, including null, is web.
    /// </summary>
    public string TipAdi => TalepTipi == 2 ? "Masaüstü" : "Web";
}
