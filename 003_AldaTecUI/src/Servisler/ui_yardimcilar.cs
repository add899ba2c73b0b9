using AldaTec.Veri.Algoritma;

namespace AldaTec.UI.Servisler;

public enum BildirimTonu { Bilgi, Basarili, Uyari, Hata }

/// <summary>
/// Yerleşen ders sayısının toplama oranı, yüzde olarak. Tam yerleşim dışında
/// sonuç 1 ile 99 arasında tutulur.
/// </summary>
public static class YerlesimOrani
{
    /// <summary>
    /// The product is taken in long so that yerlesen * 100 cannot overflow int. Truncation and the
    /// clamp keep partial placement visible: 1 of 1000 shows 1, and 999 of 1000 shows 99. A
    /// yerlesen above toplam shows 100.
    /// </summary>
    public static int Yuzde(int toplam, int yerlesen)
        => toplam <= 0 || yerlesen <= 0
            ? 0
            : yerlesen >= toplam
                ? 100
                : Math.Clamp((int)(yerlesen * 100L / toplam), 1, 99);

    public static int Yuzde(Istatistik ist) => Yuzde(ist.Toplam, ist.Yerlesen);
}

/// <summary>
/// Belge üretimi ve paylaşımı için arayüz; uygulaması başka bir projede bulunur.
/// </summary>
public interface IBelgeCikti
{
    /// PDF üretimi desteklenir mi.
    bool PdfDestekli { get; }

    /// Paylaşım desteklenir mi.
    bool PaylasimDestekli { get; }

    /// PDF üretir.
    Task<byte[]> PdfUretAsync();

    /// İçeriği verilen dosya adı ve başlıkla paylaşır.
    Task<string> PaylasAsync(byte[] icerik, string dosyaAdi, string baslik);
}
