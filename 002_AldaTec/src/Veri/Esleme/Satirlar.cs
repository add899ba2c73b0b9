/*
 * Flat row types, from AyarSatiri to NobetSatiri, that hold their data as plain get/set properties
 * with no logic. Scalars are int or string, lists are kept as JSON text and several other values
 * are byte arrays, so nothing here parses or checks them. Every type carries ProgramNo beside its
 * own numbering. String properties start as "[]" or "", while byte arrays start as null, so
 * anything reading a blob must expect null.
 */
#nullable disable
namespace AldaTec.Veri.Esleme;

/// <summary>
/// A settings row with no range checks, so GunSayisi or SaatSayisi above the Sabitler limits are
/// kept as given. The Ayarlar values of the same names are capped by Sabitler in KuralDisiGecisler.
/// </summary>
internal sealed class AyarSatiri
{
    public int ProgramNo { get; set; }
    public string OkulAdi1 { get; set; } = "";
    public string OkulAdi2 { get; set; } = "";
    public string OkulAdi3 { get; set; } = "";
    public int GunSayisi { get; set; }
    public int SaatSayisi { get; set; }

    public string MudurAdi { get; set; } = "";
    public string MudurUnvani { get; set; } = "";
    public string MudurYardimcisiAdi { get; set; } = "";
    public string MudurYardimcisiUnvani { get; set; } = "";
    public string Il { get; set; } = "";
    public string Ilce { get; set; } = "";
    public string OgretimYili { get; set; } = "";
    /// <summary>
    /// This is the only property in these rows with a non-zero numeric default.
    /// </summary>
    public int Donem { get; set; } = 1;
    /// <summary>
    /// Dates are free text here and are neither parsed nor format-checked.
    /// </summary>
    public string BaslangicTarihi { get; set; } = "";
    public string BitisTarihi { get; set; } = "";
    public string BelgeTarihi { get; set; } = "";
    public string UygulamaTarihi { get; set; } = "";
    public string BelgeSayi { get; set; } = "";

    public int MaksimumDersDevamliligi { get; set; }
    public string GunAdlariJson { get; set; } = "[]";
    public string KisaGunAdlariJson { get; set; } = "[]";
    public string SaatBaslangicalariJson { get; set; } = "[]";
    public string SaatBitisleriJson { get; set; } = "[]";
    public int DerslerSiraliDagit { get; set; }
    /// <summary>
    /// Ayarlar.OtomatOpsiyonlari, the option array of the same name, is read by BicimiOnar with
    /// bounds checks, so a shorter list there reads as 0.
    /// </summary>
    public string OtomatOpsiyonlariJson { get; set; } = "[]";
    public int MaksimumBaglantiSeviyesi { get; set; }
    public string NobetGorevTablosuJson { get; set; } = "[]";
    /// <summary>
    /// These two start as an empty string rather than "[]", so code that handles them like the list
    /// properties has to allow for that.
    /// </summary>
    public string NobetAyarlariJson { get; set; } = "";
    public string DersSaatAyarlariJson { get; set; } = "";
    public string BaskiAyarlariJson { get; set; } = "[]";
}

/// <summary>
/// A course row. Flags such as DevamliMi and KesinlikleBolunmesin are held as int, and the
/// YerlesmeBicimi name recurs on OrtakDersSatiri.
/// </summary>
internal sealed class DersSatiri
{
    public int ProgramNo { get; set; }
    public string Id { get; set; } = "";
    public int No { get; set; }
    public int KayitNo { get; set; }
    public string Adi { get; set; } = "";
    public string KisaAdi { get; set; } = "";
    public string Grubu { get; set; } = "";
    public string Kategori { get; set; } = "";
    public int HaftalikDersSaati { get; set; }
    public int SiraNo { get; set; }
    public string YerlesmeBicimiJson { get; set; } = "[]";
    public int EkGorevPlanNo { get; set; }
    public int DevamliMi { get; set; }
    public int KesinlikleBolunmesin { get; set; }
    public int DersMi { get; set; }
    public int SinifKisiti { get; set; }
    public int SecmeliGrupId { get; set; }
    public int Aciklama1 { get; set; }
    public int Aciklama2 { get; set; }
    public int Aciklama3 { get; set; }
    public byte[] MumkunHucrelerBlob { get; set; }
}

/// <summary>
/// A building row with only numbering and text. BinaKurali.Etkin stays false while the store holds
/// no buildings.
/// </summary>
internal sealed class BinaSatiri
{
    public int ProgramNo { get; set; }
    public int No { get; set; }
    public int KayitNo { get; set; }
    public string Adi { get; set; } = "";
    public string KisaAdi { get; set; } = "";
    public string Aciklama { get; set; } = "";
}

/// <summary>
/// A room row whose hour totals, ToplamDersSaati, AlinanDersSaati and KalanDersSaati, are separate
/// ints stored with no check that they agree.
/// </summary>
internal sealed class DerslikSatiri
{
    public int ProgramNo { get; set; }
    public string Id { get; set; } = "";
    public int No { get; set; }
    public int KayitNo { get; set; }
    public string Adi { get; set; } = "";
    public string KisaAdi { get; set; } = "";
    public int ToplamDersSaati { get; set; }
    public int AlinanDersSaati { get; set; }
    public int KalanDersSaati { get; set; }
    public int YerlesmisHucreSayisi { get; set; }
    public byte[] GunlukYerlesenBlob { get; set; }
    public byte[] GunlukIlkSaatBlob { get; set; }
    public byte[] GunlukSonSaatBlob { get; set; }
    public byte[] HareketliBlob { get; set; }
    public byte[] OrtakDersNoBlob { get; set; }
    public byte[] DersDisiBlob { get; set; }
    public byte[] KapaliBlob { get; set; }
}

/// <summary>
/// A class row. On the loaded class, BinaKurali reads BinaNo 0 as no building. Unlike the room and
/// teacher rows, its daily placed data is JSON rather than a blob.
/// </summary>
internal sealed class SinifSatiri
{
    public int ProgramNo { get; set; }
    public string Id { get; set; } = "";
    public int No { get; set; }
    public int KayitNo { get; set; }
    public string Adi { get; set; } = "";
    public int BinaNo { get; set; }
    public string GunlukYerlesenJson { get; set; } = "[]";
    public int ToplamDersSaati { get; set; }
    public int AlinanDersSaati { get; set; }
    public int KalanDersSaati { get; set; }
    public int YerlesmisHucreSayisi { get; set; }
    public int Duzey { get; set; }
    public byte[] GunlukIlkSaatBlob { get; set; }
    public byte[] GunlukSonSaatBlob { get; set; }
    public byte[] OrtakDersNoBlob { get; set; }
    public byte[] HareketliBlob { get; set; }
    public byte[] DersDisiBlob { get; set; }
    public byte[] KapaliBlob { get; set; }
}

/// <summary>
/// A teacher row, the widest type here: per-day limits and duty lists are JSON text, while
/// placement state and duty locks are byte arrays. OrtakDersNoBlob shares its name with the
/// OrtakDersNoMatrisi that HucredekiBina reads by [gun, saat], where 0 marks an empty cell.
/// </summary>
internal sealed class OgretmenSatiri
{
    public int ProgramNo { get; set; }
    public string Id { get; set; } = "";
    public int No { get; set; }
    public int KayitNo { get; set; }
    public string AdiSoyadi { get; set; } = "";
    public string KisaAdi { get; set; } = "";
    public string Bransi { get; set; } = "";
    public string Gorevi { get; set; } = "";
    public string Eposta { get; set; } = "";
    public string Telefon { get; set; } = "";
    public string EgitselKol { get; set; } = "";
    public string EgitimDurumu { get; set; } = "";
    public string GunlukIlkSaatJson { get; set; } = "[]";
    public string GunlukSonSaatJson { get; set; } = "[]";
    public string GunlukOncelikliIlkSaatJson { get; set; } = "[]";
    public string GunlukOncelikliSonSaatJson { get; set; } = "[]";
    public string SinifGrubuKontrollerJson { get; set; } = "[]";
    public string SosyalKulupKontrollerJson { get; set; } = "[]";
    public int ToplamDersSaati { get; set; }
    public int AlinanDersSaati { get; set; }
    public byte[] GunlukYerlesenBlob { get; set; }
    public byte[] HareketliBlob { get; set; }
    public byte[] KapaliBlob { get; set; }
    public byte[] OrtakDersNoBlob { get; set; }
    public byte[] DersDisiBlob { get; set; }
    public byte[] EkGorevPlanBlob { get; set; }
    public byte[] NobetTarihKilitleriBlob { get; set; }
    public int NobetMuaf { get; set; }
    public string NobetGunleri1Json { get; set; } = "[]";
    public string NobetGunleri2Json { get; set; } = "[]";
    public string NobetDersListesiJson { get; set; } = "[]";
    public string NobetTarihleriJson { get; set; } = "[]";
    public string NobetKapaliGunlerJson { get; set; } = "[]";
    public string NobetKapaliYerlerJson { get; set; } = "[]";
    public int YerlesmisHucreSayisi { get; set; }
    public int DersSayisi { get; set; }
    public int SinifOgretmeniSinifNo { get; set; }
    public int OncelikPuani { get; set; }
    public int OtomatikIzinGunu { get; set; }
    public int OtomatikIzinSaatleri { get; set; }
}

/// <summary>
/// A joint course row. The class, teacher and room lists are JSON, and their counts are held
/// separately in SinifSayisi, OgretmenSayisi and DerslikSayisi with no check against the list
/// lengths. On OrtakDers, the class and teacher lists are read from index 1 up to these counts.
/// </summary>
internal sealed class OrtakDersSatiri
{
    public int ProgramNo { get; set; }
    public int No { get; set; }
    public int KayitNo { get; set; }
    public int DersNo { get; set; }
    public string BirlesikSinifAdi { get; set; } = "";
    public string BirlesikOgretmenAdi { get; set; } = "";
    public int HaftalikDersSaati { get; set; }
    public int DevamliMi { get; set; }
    public int KesinlikleBolunmesin { get; set; }
    /// <summary>
    /// A YerlesmisSaat below HaftalikDersSaati marks a course that BlokDegisimleri.Bul skips as not
    /// fully placed.
    /// </summary>
    public int YerlesmisSaat { get; set; }
    public int SinifSayisi { get; set; }
    public int OgretmenSayisi { get; set; }
    public int DerslikSayisi { get; set; }
    public int SerbestSayisi { get; set; }
    public int SiraliDerslikMi { get; set; }
    public int SinifKisiti { get; set; }
    public int SecmeliGrupId { get; set; }
    public int SecmeliGun { get; set; }
    public int SecmeliSaat { get; set; }
    public int BirlesikSinifKullan { get; set; }
    public int BirlesikOgretmenKullan { get; set; }
    public string YerlesmeBicimiJson { get; set; } = "[]";
    public string SinifNolariJson { get; set; } = "[]";
    public string OgretmenNolariJson { get; set; } = "[]";
    public string BagliDersNolariJson { get; set; } = "[]";
    public string DerslikNolariJson { get; set; } = "[]";
    public string GunlukIlkSaatJson { get; set; } = "[]";
    public string GunlukSonSaatJson { get; set; } = "[]";
    /// <summary>
    /// Block day, start hour and length are separate blobs. BlokDegisimleri reads the start and
    /// length matrices by [gun, saat], treating a start of 0 as a block starting in that cell and a
    /// length that is not positive as 1.
    /// </summary>
    public byte[] BlokGunBlob { get; set; }
    public byte[] BlokBaslangicSaatBlob { get; set; }
    public byte[] BlokUzunlukBlob { get; set; }
    public byte[] HareketliBlob { get; set; }
    public byte[] KapaliBlob { get; set; }
    public string GunlukYerlesenJson { get; set; } = "[]";
}

/// <summary>
/// A duty place row that holds BinaNo and the Bina text side by side, with nothing tying the two
/// together.
/// </summary>
internal sealed class NobetYeriSatiri
{
    public int ProgramNo { get; set; }
    public int No { get; set; }
    public int KayitNo { get; set; }
    public string Adi { get; set; } = "";
    public int BinaNo { get; set; }
    public string Bina { get; set; } = "";
    public string KisaAdi { get; set; } = "";
    public string GunlukIhtiyacJson { get; set; } = "[]";
    public string GorevSayilariJson { get; set; } = "[]";
    public string AtananDersSayilariJson { get; set; } = "[]";
    public string DersDagilimiJson { get; set; } = "[]";
}

/// <summary>
/// One row per duty assignment: Gun, NobetYeriNo and Sira locate the slot, OgretmenNo fills it and
/// Kilitli is an int flag. Nothing here prevents two rows for the same slot.
/// </summary>
internal sealed class NobetSatiri
{
    public int ProgramNo { get; set; }
    public int Gun { get; set; }
    public int NobetYeriNo { get; set; }
    public int Sira { get; set; }
    public int OgretmenNo { get; set; }
    public int Kilitli { get; set; }
}
