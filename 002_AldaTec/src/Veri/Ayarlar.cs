namespace AldaTec.Veri;

/// <summary>
/// Bir programın ayarları: gün/saat düzeni, okul başlıkları, otomat seçenekleri, nöbet ve ders
/// saati kuralları. Dizilerin boyları, satır eşleyicinin okuduğu boylardır.
/// </summary>
public sealed class Ayarlar
{
    public int ProgramNo { get; set; }
    public int GunSayisi { get; set; } = 5;
    public int SaatSayisi { get; set; } = 8;
    public int MaksimumDersDevamliligi { get; set; } = 6;
    public bool DerslerSiraliDagit { get; set; } = true;
    public int MaksimumBaglantiSeviyesi { get; set; } = 16;
    public string OkulAdi1 { get; set; } = "";
    public string OkulAdi2 { get; set; } = "";
    public string OkulAdi3 { get; set; } = "";
    public string MudurAdi { get; set; } = "";
    public string MudurUnvani { get; set; } = "";
    public string MudurYardimcisiAdi { get; set; } = "";
    public string MudurYardimcisiUnvani { get; set; } = "";
    public string Il { get; set; } = "";
    public string Ilce { get; set; } = "";
    public string OgretimYili { get; set; } = "";
    public byte Donem { get; set; } = 1;
    public DateTime BaslangicTarihi { get; set; }
    public DateTime BitisTarihi { get; set; }
    public string BelgeTarihi { get; set; } = "";
    public string UygulamaTarihi { get; set; } = "";
    public string BelgeSayi { get; set; } = "";
    /// <summary>Gün 1..7 indeksli; 0 kullanılmaz.</summary>
    public string[] GunAdlari { get; set; } = Bos(8);
    public string[] KisaGunAdlari { get; set; } = Bos(8);
    /// <summary>Saat 1..18 indeksli; 0 kullanılmaz.</summary>
    public string[] SaatBaslangicalari { get; set; } = Bos(19);
    public string[] SaatBitisleri { get; set; } = Bos(19);
    /// <summary>Madde numarası indeksli (bkz. OtomatAyarlari); 19. yuva dosyanın düzen sürümüdür.</summary>
    public int[] OtomatOpsiyonlari { get; set; } = Algoritma.OtomatAyarlari.YeniOkulDizisi();
    public int[,] NobetGorevTablosu { get; set; } = new int[3, 421];
    public NobetAyarlari Nobet { get; set; } = new();
    public DersSaatAyarlari DersSaati { get; set; } = new();
    public BaskiAyari[] BaskiAyarlari { get; set; } = [];

    private static string[] Bos(int boyut) => Enumerable.Repeat("", boyut).ToArray();
}

/// <summary>Bir baskı ayarı; yalnız dizi olarak saklanır.</summary>
public sealed class BaskiAyari
{
}
