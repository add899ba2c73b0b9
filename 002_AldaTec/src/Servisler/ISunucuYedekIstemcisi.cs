using AldaTec.Modeller;

namespace AldaTec.Servisler;

/// <summary>
/// Uzak sunucu yedek deposunu yöneten istemci.
/// </summary>
public interface ISunucuYedekIstemcisi
{
    /// <summary>Bu istemci için sunucu adresi tanımlandı mı?</summary>
    bool Yapilandirildi { get; }

    /// <summary>Depo bilgisini getirir.</summary>
    Task<SunucuYedekBilgisi> BilgiAsync(CancellationToken iptal = default);

    /// <summary>Sunucudaki yedekleri listeler.</summary>
    Task<IReadOnlyList<SunucuYedekSatiri>> ListeleAsync(CancellationToken iptal = default);

    /// <summary>Verilen içeriği dosyaAdi ile sunucuya yükler.</summary>
    Task<SunucuYedekSatiri> GonderAsync(string dosyaAdi, byte[] icerik, CancellationToken iptal = default);

    /// <summary>Yedeği indirir; dosyaAdi verilmezse null geçilir.</summary>
    Task<byte[]> IndirAsync(string? dosyaAdi = null, CancellationToken iptal = default);

    /// <summary>dosyaAdi ile belirtilen yedeği siler.</summary>
    Task<bool> SilAsync(string dosyaAdi, CancellationToken iptal = default);

    /// <summary>dosyaAdi ile belirtilen yedeğin geri yüklendiğini bildirir.</summary>
    Task GeriYuklemeBildirAsync(string dosyaAdi, string? kaynak = null, CancellationToken iptal = default);
}
