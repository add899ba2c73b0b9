/*
 * Combines a platform-supplied hardware ID and key store with AesLisansSifreleyici to decide
 * whether a license is usable. A stored key or a newly entered key goes through one shared check:
 * decrypt, match the machine code, check expiry, then require a customer number. Failures come
 * back as LisansDogrulamaSonucu values rather than exceptions, including storage read and write
 * errors.
 */
namespace AldaTec.Lisans;

/// <summary>
/// Donanım kimliği sağlayıcısı — her platform kendi uygulamasını verir; buradaki yalnız sözleşme.
/// </summary>
public interface IDonanimIdProvider
{
    /// <summary>Makineye özgü, kararlı bir kimlik.</summary>
    string DonanimIdGetir();
}

/// <summary>Platforma özel lisans anahtarı depolamasını soyutlar.</summary>
public interface ILisansDepo
{
    Task<string?> AnahtarOkuAsync();
    Task AnahtarKaydetAsync(string anahtar);
    Task AnahtariTemizleAsync();
}

/// <summary>
/// DonanimId + AES şifreleme + geçerlilik kontrol servisi
/// </summary>
public class LisansServisi
{
    private IDonanimIdProvider _donanimProvider;
    private ILisansDepo _depo;

    public LisansServisi(IDonanimIdProvider donanimProvider, ILisansDepo depo)
    {
        _donanimProvider = donanimProvider;
        _depo = depo;
    }

    /// <summary>
    /// Makineye özgü DonanimId değerini döndürür.
    /// </summary>
    public string DonanimIdGetir() => _donanimProvider.DonanimIdGetir();

    /// <summary>Müşteriye gösterilen, uzun DonanimId'nin indirgenmiş hali — KarsilikKodu.</summary>
    public string KarsilikKodu() => AesLisansSifreleyici.KarsilikKoduUret(DonanimIdGetir());

    public async Task<LisansDogrulamaSonucu> MevcutLisansiDogrulaAsync()
    {
        string? anahtar;
        try
        {
            anahtar = await _depo.AnahtarOkuAsync();
        }
        catch (Exception ex)
        {
            // A storage read failure is reported as Yok, the same status as a missing key.
            return LisansDogrulamaSonucu.Hata(LisansDurum.Yok, $"Lisans okunamadı: {ex.Message}");
        }

        if (string.IsNullOrWhiteSpace(anahtar))
            return LisansDogrulamaSonucu.Hata(LisansDurum.Yok, "Lisans bulunamadı.");

        return Dogrula(anahtar);
    }

    public async Task<LisansDogrulamaSonucu> AnahtariDogrulaVeKaydetAsync(string anahtar)
    {
        // The key is checked before it is saved, so an invalid entry never replaces a key already
        // stored.
        var sonuc = Dogrula(anahtar);
        if (!sonuc.Gecerli)
            return sonuc;

        try
        {
            await _depo.AnahtarKaydetAsync(anahtar);
        }
        catch (Exception ex)
        {
            return LisansDogrulamaSonucu.Hata(LisansDurum.SifreCozulemedi, $"Lisans doğrulandı ama kaydedilemedi: {ex.Message}");
        }

        return sonuc;
    }

    private LisansDogrulamaSonucu Dogrula(string anahtar)
    {
        LisansBilgisi bilgi;
        try
        {
            // Every exception from Coz (format, length, HMAC, padding, JSON) becomes
            // SifreCozulemedi and carries the exception's message.
            bilgi = AesLisansSifreleyici.Coz(anahtar);
        }
        catch (Exception ex)
        {
            return LisansDogrulamaSonucu.Hata(LisansDurum.SifreCozulemedi, ex.Message);
        }

        // The checks run in a fixed order. A key made for another machine reports
        // DonanimEslesmiyor even if it has also expired.
        if (!MakineKoduEsit(bilgi.MakineKodu, KarsilikKodu()))
            return LisansDogrulamaSonucu.Hata(LisansDurum.DonanimEslesmiyor, "Bu lisans anahtarı başka bir bilgisayar için üretilmiş.");

        // SureDoldu compares dates only, so the key stays valid through the whole UTC day of
        // BitisTarihi.
        if (bilgi.SureDoldu())
            return LisansDogrulamaSonucu.Hata(LisansDurum.SuresiDoldu, $"Lisans süresi {bilgi.BitisTarihi:dd.MM.yyyy} tarihinde doldu.");

        if (bilgi.MusteriId <= 0)
            return LisansDogrulamaSonucu.Hata(LisansDurum.SifreCozulemedi, "Lisansta müşteri numarası yok. Yeni anahtar isteyin.");

        return LisansDogrulamaSonucu.Basarili(bilgi);
    }

    // Harf/rakam dışındaki ayraçlara (-, boşluk) takılmadan, büyük/küçük harf ayırmadan karşılaştırır.
    private static bool MakineKoduEsit(string lisanstaki, string makinedeki)
    {
        // Keeps only letters and digits, uppercased, so "abcd-efgh 2345-6789" equals
        // "ABCDEFGH23456789".
        static string sade(string? s) => new((s ?? "").Where(char.IsLetterOrDigit).Select(char.ToUpperInvariant).ToArray());
        var x = sade(lisanstaki);
        // An empty license code never matches, even when the machine's own code is also empty.
        return x.Length > 0 && x == sade(makinedeki);
    }

    public Task LisansiTemizleAsync() => _depo.AnahtariTemizleAsync();
}
