using System.Text.Json.Serialization;
using AldaTec.Veri;

namespace AldaTec.Lisans;

/// <summary>
/// Lisans anahtarında şifrelenerek taşınan içerik.
/// </summary>
public class LisansBilgisi
{
    /// <summary>Lisansın üretildiği makinenin <c>KarsilikKodu</c>'su (doğrulamada bu
    /// değer o makinenin <see cref="AesLisansSifreleyici.KarsilikKoduUret"/> çıktısıyla karşılaştırılır).</summary>
    [JsonPropertyName("d")]
    public string MakineKodu { get; set; } = string.Empty;

    /// <summary>Hangi modüllerin bu lisansla açık olacağı (bkz. <see cref="Modul"/>).</summary>
    [JsonPropertyName("m")]
    public List<int> ModulIdleri { get; set; } = new();

    /// <summary>Okul (müşteri) numarası — açılan veritabanı buna göre ayrılır.</summary>
    [JsonPropertyName("f")]
    public int MusteriId { get; set; }

    /// <summary>Bitiş tarihi (UTC) — bu güne kadar (dahil) geçerli.</summary>
    [JsonPropertyName("b")]
    public DateTime BitisTarihi { get; set; }

    /// <summary>
    /// Set at creation time, then overwritten by the value stored in the key when read.
    /// </summary>
    [JsonPropertyName("u")]
    public DateTime UretimTarihi { get; set; } = DateTime.UtcNow;

    [JsonPropertyName("n")]
    public string? Notlar { get; set; }

    /// <summary>Bu okula açılan veritabanı dosyası adı — okul no'dan kendiliğinden türer.</summary>
    [JsonIgnore]
    public string? VeritabaniDosyaAdi => OkulVeritabani.DosyaAdi(MusteriId);

    /// <summary>
    /// Compares calendar dates only, so the licence still works all through its last day.
    /// </summary>
    public bool SureDoldu(DateTime? simdiUtc = null)
        => (simdiUtc ?? DateTime.UtcNow).Date > BitisTarihi.Date;

    /// <summary>
    /// Negative once expired; 0 on the last valid day.
    /// </summary>
    [JsonIgnore]
    public int KalanGun => (BitisTarihi.Date - DateTime.UtcNow.Date).Days;
}

public enum LisansDurum
{
    Gecerli,
    Yok,
    SifreCozulemedi,
    DonanimEslesmiyor,
    SuresiDoldu
}

/// <summary>
/// Outcome of a licence check; Bilgi is filled only on success, Mesaj only on failure.
/// </summary>
public class LisansDogrulamaSonucu
{
    public LisansDurum Durum { get; init; }
    public string? Mesaj { get; init; }
    public LisansBilgisi? Bilgi { get; init; }

    public bool Gecerli => Durum == LisansDurum.Gecerli;

    public static LisansDogrulamaSonucu Basarili(LisansBilgisi bilgi) => new()
    {
        Durum = LisansDurum.Gecerli,
        Bilgi = bilgi
    };

    public static LisansDogrulamaSonucu Hata(LisansDurum durum, string mesaj) => new()
    {
        Durum = durum,
        Mesaj = mesaj
    };
}

/// <summary>Modül numaraları.</summary>
public static class Modul
{
    public const int DersDagitim = 101;
    public const int OrtakSinav = 102;
    public const int EskiDersProgrami = 201; // eski lisanslarda; Ders Dağıtım'a normalleştirilir

    public static string Ad(int modulId) => modulId switch
    {
        DersDagitim => "Ders Dağıtım",
        OrtakSinav => "Ortak Sınav",
        EskiDersProgrami => "Ders Programı (eski)",
        _ => $"Modül {modulId}"
    };

    /// <summary>Eski "Ders Programı" kimliğini (201) Ders Dağıtım'a (101) çevirir; diğer
    /// kimlikleri olduğu gibi döner.</summary>
    public static int Normalle(int modulId) => modulId == EskiDersProgrami ? DersDagitim : modulId;
}
