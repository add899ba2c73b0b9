using AldaTec.Lisans;

namespace AldaTec.Tests;

internal sealed class SabitDonanim(string id) : IDonanimIdProvider
{
    public string DonanimIdGetir() => id;
}

internal sealed class BellekDepo(string? anahtar) : ILisansDepo
{
    public string? Anahtar { get; private set; } = anahtar;
    public int Okuma { get; private set; }
    public Task<string?> AnahtarOkuAsync() { Okuma++; return Task.FromResult(Anahtar); }
    public Task AnahtarKaydetAsync(string a) { Anahtar = a; return Task.CompletedTask; }
    public Task AnahtariTemizleAsync() { Anahtar = null; return Task.CompletedTask; }
}

public sealed class LisansTestleri
{
    private static readonly LisansServisi Bu = new(new SabitDonanim("BU-BILGISAYAR"), new BellekDepo(null));

    private static async Task<LisansDurum> Durum(string? anahtar) =>
        (await new LisansServisi(new SabitDonanim("BU-BILGISAYAR"), new BellekDepo(anahtar)).MevcutLisansiDogrulaAsync()).Durum;

    /// <summary>Keys made here are ones the check must refuse: another computer's, or expired.</summary>
    private static string Anahtar(string makineKodu, DateTime bitis) => AesLisansSifreleyici.Uret(new LisansBilgisi
    {
        MakineKodu = makineKodu, MusteriId = 7, BitisTarihi = bitis, ModulIdleri = [Modul.DersDagitim],
    });

    [Fact]
    public async Task GecersizAnahtarlar_DogruDurumlaReddedilir()
    {
        var baskaBilgisayar = Anahtar(AesLisansSifreleyici.KarsilikKoduUret("BASKA-BILGISAYAR"), DateTime.UtcNow.AddYears(1));
        var suresiDolmus = Anahtar(Bu.KarsilikKodu(), DateTime.UtcNow.AddDays(-2));
        var bayt = Convert.FromBase64String(baskaBilgisayar);
        bayt[^1] ^= 0x5A;

        Assert.Equal(LisansDurum.Yok, await Durum(null));
        Assert.Equal(LisansDurum.SifreCozulemedi, await Durum("bu bir anahtar değil!"));
        Assert.Equal(LisansDurum.SifreCozulemedi, await Durum(Convert.ToBase64String(bayt)));
        Assert.Equal(LisansDurum.DonanimEslesmiyor, await Durum(baskaBilgisayar));
        Assert.Equal(LisansDurum.SuresiDoldu, await Durum(suresiDolmus));

        var depo = new BellekDepo(null);
        var sonuc = await new LisansServisi(new SabitDonanim("BU-BILGISAYAR"), depo).AnahtariDogrulaVeKaydetAsync(suresiDolmus);
        Assert.False(sonuc.Gecerli);
        Assert.Null(depo.Anahtar);
    }

    [Fact]
    public void KarsilikKodu_AyniDonanimIcinSabittir()
    {
        var kod = Bu.KarsilikKodu();
        Assert.Matches("^[A-HJ-NP-Z2-9]{4}(-[A-HJ-NP-Z2-9]{4}){3}$", kod);
        Assert.Equal(kod, new LisansServisi(new SabitDonanim("BU-BILGISAYAR"), new BellekDepo(null)).KarsilikKodu());
        Assert.NotEqual(kod, AesLisansSifreleyici.KarsilikKoduUret("BASKA-BILGISAYAR"));
    }
}
