/*
 * Test doubles stand in for the hardware id and the key store, so LisansServisi can run without a
 * real machine id or disk. SabitDonanim always reports the id it was given, and BellekDepo keeps
 * the key in memory and counts reads. The tests check the status and message each kind of bad key
 * gets, and that the counter code depends only on the hardware id.
 */
using AldaTec.Lisans;

namespace AldaTec.Tests;

internal sealed class SabitDonanim(string id) : IDonanimIdProvider
{
    public string DonanimIdGetir() => id;
}

internal sealed class BellekDepo(string? anahtar) : ILisansDepo
{
    public string? Anahtar { get; private set; } = anahtar;
    /// <summary>
    /// Counts AnahtarOkuAsync calls; MasaustuTestleri uses it to show the key is read only once.
    /// </summary>
    public int Okuma { get; private set; }
    public Task<string?> AnahtarOkuAsync() { Okuma++; return Task.FromResult(Anahtar); }
    public Task AnahtarKaydetAsync(string a) { Anahtar = a; return Task.CompletedTask; }
    public Task AnahtariTemizleAsync() { Anahtar = null; return Task.CompletedTask; }
}

public sealed class LisansTestleri
{
    private static readonly LisansServisi Bu = new(new SabitDonanim("BU-BILGISAYAR"), new BellekDepo(null));

    private static Task<LisansDogrulamaSonucu> Sonuc(string? anahtar) =>
        new LisansServisi(new SabitDonanim("BU-BILGISAYAR"), new BellekDepo(anahtar)).MevcutLisansiDogrulaAsync();

    [Fact]
    public async Task GecersizAnahtarlar_DogruDurumlaReddedilir()
    {
        // Valid Base64 that decodes to 63 bytes, which the service rejects as too short.
        var kisa = Convert.ToBase64String(new byte[63]);
        // 96 bytes, each i * 37 truncated to a byte: long enough to pass the length check, so it
        // is rejected by the integrity check instead.
        var butunlukBozuk = Convert.ToBase64String(Enumerable.Range(0, 96).Select(i => (byte)(i * 37)).ToArray());

        Assert.Equal(LisansDurum.Yok, (await Sonuc(null)).Durum);
        foreach (var (anahtar, mesaj) in new[]
        {
            ("bu bir anahtar değil!", "Lisans anahtarı geçersiz format (Base64 değil)."),
            (kisa, "Lisans anahtarı çok kısa, bozuk olabilir."),
            (butunlukBozuk, "Lisans anahtarı bütünlük doğrulamasını geçemedi."),
        })
        {
            var sonuc = await Sonuc(anahtar);
            Assert.Equal((LisansDurum.SifreCozulemedi, mesaj), (sonuc.Durum, sonuc.Mesaj));
        }
    }

    [Fact]
    public void KarsilikKodu_AyniDonanimIcinSabittir()
    {
        var kod = Bu.KarsilikKodu();
        // Four groups of four characters joined by hyphens, taken from an alphabet without I, O, 0
        // and 1.
        Assert.Matches("^[A-HJ-NP-Z2-9]{4}(-[A-HJ-NP-Z2-9]{4}){3}$", kod);
        Assert.Equal(kod, new LisansServisi(new SabitDonanim("BU-BILGISAYAR"), new BellekDepo(null)).KarsilikKodu());
        // A different hardware id must give a different code.
        Assert.NotEqual(kod, AesLisansSifreleyici.KarsilikKoduUret("BASKA-BILGISAYAR"));
    }
}
