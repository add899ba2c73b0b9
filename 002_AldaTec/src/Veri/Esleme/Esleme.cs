/*
 * Converts objects between their in-memory form and their SQLite row form, through pairs of
 * overloaded Cevir methods: one reads a row into an object and one writes an object back into a
 * row. Scalar fields are copied as they are, bools are stored as 0/1 integers, and dates are
 * stored as text. Arrays and matrices are packed into JSON text or blobs through MatrisCevirici,
 * using fixed sizes taken from the constants below or from literals. Nested settings objects are
 * serialized with System.Text.Json, and on reading, empty or malformed JSON falls back to a
 * default instead of throwing. The methods keep no state, so they can be called in any order, but
 * each read and write pair must use the same encoding for each column.
 */
using System;
using System.Linq;
using System.Text.Json;

namespace AldaTec.Veri.Esleme;

/// <summary>
/// Bir okul programının SQLite satırı.
/// </summary>
internal sealed class ProgramSatiri
{
    public int No { get; set; }
    public int KayitNo { get; set; }
    public string Adi { get; set; } = "";
    /// <summary>
    /// Kept as an int in the row, and the program Cevir copies it across unchanged rather than
    /// turning it into a bool as the other mappings do.
    /// </summary>
    public int AktifMi { get; set; }
    public string Id { get; set; } = "";
    public string Sifre { get; set; } = "";
    /// <summary>
    /// Holds the text that TarihYaz produces, and an empty string stands for an unset date.
    /// </summary>
    public string OlusturmaTarihi { get; set; } = "";
    public string KurumKodu { get; set; } = "";
    public string Bilgi1 { get; set; } = "";
    public string Bilgi2 { get; set; } = "";
    public string Bilgi3 { get; set; } = "";
    public string Bilgi4 { get; set; } = "";
}

// Bellekteki sınıflarla SQLite satır sınıfları arasında iki yönlü dönüşüm yapar.
static class SatirEsleyici
{
    /// <summary>
    /// GunBoyutu is the length of per-day arrays and the first dimension of the day-by-hour
    /// matrices. SaatBoyutu is their second dimension, and BaglantiBoyutu is the length of the
    /// OrtakDers link arrays. These sizes are passed into every read, so changing one changes the
    /// shape of every array loaded from existing rows.
    /// </summary>
    const int GunBoyutu = 8, SaatBoyutu = 19, BaglantiBoyutu = 51;

    // Tarihler SQLite'ta "AAAA-AA-GG SS:DD:SS" metni olarak tutulur.
    internal static string TarihYaz(DateTime t) => t == default ? "" : t.ToString("yyyy-MM-dd HH:mm:ss");
    /// <summary>
    /// Mirrors TarihYaz: null, an empty string or text that does not parse all give
    /// default(DateTime), so an unset date round-trips as "" and back to default. Fractional
    /// seconds are lost on the way out, because the write format stops at seconds.
    /// </summary>
    internal static DateTime TarihOku(string? s) => !string.IsNullOrEmpty(s) && DateTime.TryParse(s, out var t) ? t : default;

    // --- Tablo <-> Sınıf ------------------------------------------------------------------------------------------
    public static OkulProgrami Cevir(ProgramSatiri s) => new()
    {
        No = s.No, KayitNo = s.KayitNo, Adi = s.Adi, AktifMi = s.AktifMi, Id = s.Id, Sifre = s.Sifre,
        OlusturmaTarihi = TarihOku(s.OlusturmaTarihi), KurumKodu = s.KurumKodu,
        Bilgi1 = s.Bilgi1, Bilgi2 = s.Bilgi2, Bilgi3 = s.Bilgi3, Bilgi4 = s.Bilgi4,
    };

    /// <summary>
    /// Unlike the other writers, this takes no programNo, because the program row carries its own
    /// No and KayitNo from the object.
    /// </summary>
    public static ProgramSatiri Cevir(OkulProgrami p) => new()
    {
        No = p.No, KayitNo = p.KayitNo, Adi = p.Adi, AktifMi = p.AktifMi, Id = p.Id, Sifre = p.Sifre,
        OlusturmaTarihi = TarihYaz(p.OlusturmaTarihi), KurumKodu = p.KurumKodu,
        Bilgi1 = p.Bilgi1, Bilgi2 = p.Bilgi2, Bilgi3 = p.Bilgi3, Bilgi4 = p.Bilgi4,
    };

    /// <summary>
    /// Donem is normalized on reading: a stored 2 stays 2 and any other value, including 0, becomes
    /// 1. The writer copies the value back unchanged. The options array and duty table are read
    /// with fixed sizes 21 and 3 by 421, and the three nested settings objects go through the
    /// tolerant readers below.
    /// </summary>
    public static Ayarlar Cevir(AyarSatiri s) => new()
    {
        ProgramNo = s.ProgramNo, GunSayisi = s.GunSayisi, SaatSayisi = s.SaatSayisi,
        MaksimumDersDevamliligi = s.MaksimumDersDevamliligi, DerslerSiraliDagit = s.DerslerSiraliDagit != 0,
        MaksimumBaglantiSeviyesi = s.MaksimumBaglantiSeviyesi,
        OkulAdi1 = s.OkulAdi1, OkulAdi2 = s.OkulAdi2, OkulAdi3 = s.OkulAdi3,
        MudurAdi = s.MudurAdi, MudurUnvani = s.MudurUnvani,
        MudurYardimcisiAdi = s.MudurYardimcisiAdi, MudurYardimcisiUnvani = s.MudurYardimcisiUnvani,
        Il = s.Il, Ilce = s.Ilce, OgretimYili = s.OgretimYili, Donem = s.Donem == 2 ? (byte)2 : (byte)1,
        BaslangicTarihi = TarihOku(s.BaslangicTarihi), BitisTarihi = TarihOku(s.BitisTarihi),
        BelgeTarihi = s.BelgeTarihi, UygulamaTarihi = s.UygulamaTarihi, BelgeSayi = s.BelgeSayi,
        GunAdlari = MatrisCevirici.JsonToStringDizi(s.GunAdlariJson, GunBoyutu),
        KisaGunAdlari = MatrisCevirici.JsonToStringDizi(s.KisaGunAdlariJson, GunBoyutu),
        SaatBaslangicalari = MatrisCevirici.JsonToStringDizi(s.SaatBaslangicalariJson, SaatBoyutu),
        SaatBitisleri = MatrisCevirici.JsonToStringDizi(s.SaatBitisleriJson, SaatBoyutu),
        OtomatOpsiyonlari = MatrisCevirici.JsonToIntDizi(s.OtomatOpsiyonlariJson, 21),
        NobetGorevTablosu = MatrisCevirici.JsonToIntMatris2(s.NobetGorevTablosuJson, 3, 421),
        Nobet = NobetAyarlariOku(s.NobetAyarlariJson),
        DersSaati = DersSaatAyarlariOku(s.DersSaatAyarlariJson),
        BaskiAyarlari = BaskiAyarlariOku(s.BaskiAyarlariJson),
    };

    // Bozuk/eksik JSON bütün programı açmayı engellememeli; varsayılana düşülür.
    private static DersSaatAyarlari DersSaatAyarlariOku(string? json)
    {
        // A null, empty or whitespace column gives fresh defaults without calling the serializer.
        if (string.IsNullOrWhiteSpace(json)) return new DersSaatAyarlari();
        // Deserialize returns null for the JSON literal null, which is what Serialize writes for a
        // null property, so the ?? keeps a null out of Ayarlar. Only JsonException is caught; any
        // other exception still propagates.
        try { return JsonSerializer.Deserialize<DersSaatAyarlari>(json) ?? new DersSaatAyarlari(); }
        catch (JsonException) { return new DersSaatAyarlari(); }
    }

    // Bozuk/eksik JSON bütün programı açmayı engellememeli; varsayılana düşülür.
    private static NobetAyarlari NobetAyarlariOku(string? json)
    {
        // Same pattern as DersSaatAyarlariOku: blank text skips parsing and gives defaults.
        if (string.IsNullOrWhiteSpace(json)) return new NobetAyarlari();
        // A stored null literal or malformed text both end up as a new NobetAyarlari, so the
        // settings object is never null after loading.
        try { return JsonSerializer.Deserialize<NobetAyarlari>(json) ?? new NobetAyarlari(); }
        catch (JsonException) { return new NobetAyarlari(); }
    }

    // Bozuk/eksik JSON bütün programı açmayı engellememeli; boş listeye düşülür.
    private static BaskiAyari[] BaskiAyarlariOku(string? json)
    {
        // Falls back to the shared empty array instead of null, so callers can enumerate the
        // result without a null check.
        if (string.IsNullOrWhiteSpace(json)) return Array.Empty<BaskiAyari>();
        // A JSON array of any length is accepted here, since no fixed size applies to this list.
        try { return JsonSerializer.Deserialize<BaskiAyari[]>(json) ?? Array.Empty<BaskiAyari>(); }
        catch (JsonException) { return Array.Empty<BaskiAyari>(); }
    }

    /// <summary>
    /// The row's ProgramNo comes from the programNo argument, not from the object, so the same
    /// Ayarlar can be saved under another program. Nested settings are serialized with default
    /// System.Text.Json options, which the readers above also use, so property names must stay in
    /// step on both sides.
    /// </summary>
    public static AyarSatiri Cevir(Ayarlar a, int programNo) => new()
    {
        ProgramNo = programNo, GunSayisi = a.GunSayisi, SaatSayisi = a.SaatSayisi,
        MaksimumDersDevamliligi = a.MaksimumDersDevamliligi, DerslerSiraliDagit = a.DerslerSiraliDagit ? 1 : 0,
        MaksimumBaglantiSeviyesi = a.MaksimumBaglantiSeviyesi,
        OkulAdi1 = a.OkulAdi1, OkulAdi2 = a.OkulAdi2, OkulAdi3 = a.OkulAdi3,
        MudurAdi = a.MudurAdi, MudurUnvani = a.MudurUnvani,
        MudurYardimcisiAdi = a.MudurYardimcisiAdi, MudurYardimcisiUnvani = a.MudurYardimcisiUnvani,
        Il = a.Il, Ilce = a.Ilce, OgretimYili = a.OgretimYili, Donem = a.Donem,
        BaslangicTarihi = TarihYaz(a.BaslangicTarihi), BitisTarihi = TarihYaz(a.BitisTarihi),
        BelgeTarihi = a.BelgeTarihi, UygulamaTarihi = a.UygulamaTarihi, BelgeSayi = a.BelgeSayi,
        GunAdlariJson = MatrisCevirici.StringDiziToJson(a.GunAdlari),
        KisaGunAdlariJson = MatrisCevirici.StringDiziToJson(a.KisaGunAdlari),
        SaatBaslangicalariJson = MatrisCevirici.StringDiziToJson(a.SaatBaslangicalari),
        SaatBitisleriJson = MatrisCevirici.StringDiziToJson(a.SaatBitisleri),
        OtomatOpsiyonlariJson = MatrisCevirici.IntDiziToJson(a.OtomatOpsiyonlari),
        NobetGorevTablosuJson = MatrisCevirici.IntMatris2ToJson(a.NobetGorevTablosu),
        NobetAyarlariJson = JsonSerializer.Serialize(a.Nobet),
        DersSaatAyarlariJson = JsonSerializer.Serialize(a.DersSaati),
        BaskiAyarlariJson = JsonSerializer.Serialize(a.BaskiAyarlari),
    };

    /// <summary>
    /// Any nonzero value in the three flag columns reads as true. The allowed-cell grid is unpacked
    /// from a blob with GunBoyutu rows and SaatBoyutu columns.
    /// </summary>
    public static Ders Cevir(DersSatiri s) => new()
    {
        ProgramNo = s.ProgramNo, No = s.No, KayitNo = s.KayitNo, Id = s.Id, Adi = s.Adi,
        KisaAdi = s.KisaAdi, HaftalikDersSaati = s.HaftalikDersSaati, Grubu = s.Grubu, Kategori = s.Kategori,
        SiraNo = s.SiraNo, EkGorevPlanNo = s.EkGorevPlanNo,
        DevamliMi = s.DevamliMi != 0, KesinlikleBolunmesin = s.KesinlikleBolunmesin != 0, DersMi = s.DersMi != 0,
        SinifKisiti = s.SinifKisiti, SecmeliGrupId = s.SecmeliGrupId,
        Aciklama1 = s.Aciklama1, Aciklama2 = s.Aciklama2, Aciklama3 = s.Aciklama3,
        YerlesmeBicimi = MatrisCevirici.JsonToIntDizi(s.YerlesmeBicimiJson, GunBoyutu),
        MumkunHucreler = MatrisCevirici.BlobToBoolMatris(s.MumkunHucrelerBlob, GunBoyutu, SaatBoyutu),
    };

    /// <summary>
    /// Writes each bool flag as 1 or 0 and packs YerlesmeBicimi as JSON and MumkunHucreler as a
    /// blob, matching the reader above. The object's own ProgramNo is ignored in favour of
    /// programNo.
    /// </summary>
    public static DersSatiri Cevir(Ders d, int programNo) => new()
    {
        ProgramNo = programNo, No = d.No, KayitNo = d.KayitNo, Id = d.Id, Adi = d.Adi, KisaAdi = d.KisaAdi,
        HaftalikDersSaati = d.HaftalikDersSaati, Grubu = d.Grubu, Kategori = d.Kategori,
        SiraNo = d.SiraNo, EkGorevPlanNo = d.EkGorevPlanNo,
        DevamliMi = d.DevamliMi ? 1 : 0, KesinlikleBolunmesin = d.KesinlikleBolunmesin ? 1 : 0, DersMi = d.DersMi ? 1 : 0,
        SinifKisiti = d.SinifKisiti, SecmeliGrupId = d.SecmeliGrupId,
        Aciklama1 = d.Aciklama1, Aciklama2 = d.Aciklama2, Aciklama3 = d.Aciklama3,
        YerlesmeBicimiJson = MatrisCevirici.IntDiziToJson(d.YerlesmeBicimi),
        MumkunHucrelerBlob = MatrisCevirici.BoolMatrisToBlob(d.MumkunHucreler),
    };

    /// <summary>
    /// Plain field copy with no encoded columns.
    /// </summary>
    public static Bina Cevir(BinaSatiri s) => new()
    { ProgramNo = s.ProgramNo, No = s.No, KayitNo = s.KayitNo, Adi = s.Adi, KisaAdi = s.KisaAdi, Aciklama = s.Aciklama };

    /// <summary>
    /// Plain field copy; only ProgramNo is taken from the argument.
    /// </summary>
    public static BinaSatiri Cevir(Bina b, int programNo) => new()
    { ProgramNo = programNo, No = b.No, KayitNo = b.KayitNo, Adi = b.Adi, KisaAdi = b.KisaAdi, Aciklama = b.Aciklama };

    /// <summary>
    /// In this row GunlukYerlesen is JSON, while the daily first and last hour arrays and all four
    /// grids are blobs. Derslik and Ogretmen encode similar-named columns differently, so check
    /// each entity's own writer before changing one.
    /// </summary>
    public static Sinif Cevir(SinifSatiri s) => new()
    {
        ProgramNo = s.ProgramNo, No = s.No, KayitNo = s.KayitNo, Id = s.Id, Adi = s.Adi, BinaNo = s.BinaNo, Duzey = s.Duzey,
        ToplamDersSaati = s.ToplamDersSaati, AlinanDersSaati = s.AlinanDersSaati, KalanDersSaati = s.KalanDersSaati,
        YerlesmisHucreSayisi = s.YerlesmisHucreSayisi,
        GunlukYerlesen = MatrisCevirici.JsonToIntDizi(s.GunlukYerlesenJson, GunBoyutu),
        GunlukIlkSaat = MatrisCevirici.BlobToByteDizi(s.GunlukIlkSaatBlob, GunBoyutu),
        GunlukSonSaat = MatrisCevirici.BlobToByteDizi(s.GunlukSonSaatBlob, GunBoyutu),
        OrtakDersNoMatrisi = MatrisCevirici.BlobToIntMatris(s.OrtakDersNoBlob, GunBoyutu, SaatBoyutu),
        HareketliMatrisi = MatrisCevirici.BlobToBoolMatris(s.HareketliBlob, GunBoyutu, SaatBoyutu),
        DersDisiMatrisi = MatrisCevirici.BlobToIntMatris(s.DersDisiBlob, GunBoyutu, SaatBoyutu),
        KapaliMatrisi = MatrisCevirici.BlobToBoolMatris(s.KapaliBlob, GunBoyutu, SaatBoyutu),
    };

    /// <summary>
    /// GunlukIlkSaat and GunlukSonSaat are stored directly as the blob columns, without going
    /// through MatrisCevirici. On reading they come back through BlobToByteDizi with length
    /// GunBoyutu.
    /// </summary>
    public static SinifSatiri Cevir(Sinif c, int programNo) => new()
    {
        ProgramNo = programNo, No = c.No, KayitNo = c.KayitNo, Id = c.Id, Adi = c.Adi, BinaNo = c.BinaNo, Duzey = c.Duzey,
        ToplamDersSaati = c.ToplamDersSaati, AlinanDersSaati = c.AlinanDersSaati, KalanDersSaati = c.KalanDersSaati,
        YerlesmisHucreSayisi = c.YerlesmisHucreSayisi,
        GunlukYerlesenJson = MatrisCevirici.IntDiziToJson(c.GunlukYerlesen),
        GunlukIlkSaatBlob = c.GunlukIlkSaat, GunlukSonSaatBlob = c.GunlukSonSaat,
        OrtakDersNoBlob = MatrisCevirici.IntMatrisToBlob(c.OrtakDersNoMatrisi),
        HareketliBlob = MatrisCevirici.BoolMatrisToBlob(c.HareketliMatrisi),
        DersDisiBlob = MatrisCevirici.IntMatrisToBlob(c.DersDisiMatrisi),
        KapaliBlob = MatrisCevirici.BoolMatrisToBlob(c.KapaliMatrisi),
    };

    /// <summary>
    /// Unlike Sinif, GunlukYerlesen here is a byte blob rather than JSON. All four grids share the
    /// GunBoyutu by SaatBoyutu shape.
    /// </summary>
    public static Derslik Cevir(DerslikSatiri s) => new()
    {
        ProgramNo = s.ProgramNo, No = s.No, KayitNo = s.KayitNo, Id = s.Id, Adi = s.Adi, KisaAdi = s.KisaAdi,
        ToplamDersSaati = s.ToplamDersSaati, AlinanDersSaati = s.AlinanDersSaati, KalanDersSaati = s.KalanDersSaati,
        YerlesmisHucreSayisi = s.YerlesmisHucreSayisi,
        GunlukYerlesen = MatrisCevirici.BlobToByteDizi(s.GunlukYerlesenBlob, GunBoyutu),
        GunlukIlkSaat = MatrisCevirici.BlobToByteDizi(s.GunlukIlkSaatBlob, GunBoyutu),
        GunlukSonSaat = MatrisCevirici.BlobToByteDizi(s.GunlukSonSaatBlob, GunBoyutu),
        HareketliMatrisi = MatrisCevirici.BlobToBoolMatris(s.HareketliBlob, GunBoyutu, SaatBoyutu),
        OrtakDersNoMatrisi = MatrisCevirici.BlobToIntMatris(s.OrtakDersNoBlob, GunBoyutu, SaatBoyutu),
        DersDisiMatrisi = MatrisCevirici.BlobToIntMatris(s.DersDisiBlob, GunBoyutu, SaatBoyutu),
        KapaliMatrisi = MatrisCevirici.BlobToBoolMatris(s.KapaliBlob, GunBoyutu, SaatBoyutu),
    };

    /// <summary>
    /// The three per-day arrays are written to their blob columns as they are, and the grids are
    /// packed through MatrisCevirici. This matches the blob readers used in the Derslik Cevir
    /// above.
    /// </summary>
    public static DerslikSatiri Cevir(Derslik d, int programNo) => new()
    {
        ProgramNo = programNo, No = d.No, KayitNo = d.KayitNo, Id = d.Id, Adi = d.Adi, KisaAdi = d.KisaAdi,
        ToplamDersSaati = d.ToplamDersSaati, AlinanDersSaati = d.AlinanDersSaati, KalanDersSaati = d.KalanDersSaati,
        YerlesmisHucreSayisi = d.YerlesmisHucreSayisi,
        GunlukYerlesenBlob = d.GunlukYerlesen, GunlukIlkSaatBlob = d.GunlukIlkSaat, GunlukSonSaatBlob = d.GunlukSonSaat,
        HareketliBlob = MatrisCevirici.BoolMatrisToBlob(d.HareketliMatrisi),
        OrtakDersNoBlob = MatrisCevirici.IntMatrisToBlob(d.OrtakDersNoMatrisi),
        DersDisiBlob = MatrisCevirici.IntMatrisToBlob(d.DersDisiMatrisi),
        KapaliBlob = MatrisCevirici.BoolMatrisToBlob(d.KapaliMatrisi),
    };

    /// <summary>
    /// The three counters are cast from the row's integers to byte, so in the default unchecked
    /// context a stored 300 reads as 44. Two option arrays come from columns whose names differ
    /// from the properties they fill, and the writer keeps the same pairing. Duty arrays use fixed
    /// sizes of 3 by GunBoyutu, 3 by 61 and 3 by 421, and closed places are reduced to a list of
    /// positive numbers.
    /// </summary>
    public static Ogretmen Cevir(OgretmenSatiri s) => new()
    {
        ProgramNo = s.ProgramNo, No = s.No, KayitNo = s.KayitNo, Id = s.Id, AdiSoyadi = s.AdiSoyadi, KisaAdi = s.KisaAdi,
        Bransi = s.Bransi, Gorevi = s.Gorevi, Eposta = s.Eposta, Telefon = s.Telefon,
        SinifOgretmeniSinifNo = s.SinifOgretmeniSinifNo, EgitselKol = s.EgitselKol, EgitimDurumu = s.EgitimDurumu,
        ToplamDersSaati = (byte)s.ToplamDersSaati, AlinanDersSaati = (byte)s.AlinanDersSaati,
        YerlesmisHucreSayisi = (byte)s.YerlesmisHucreSayisi, DersSayisi = s.DersSayisi, OncelikPuani = s.OncelikPuani,
        GunlukYerlesen = MatrisCevirici.BlobToByteDizi(s.GunlukYerlesenBlob, GunBoyutu),
        GunlukIlkSaat = MatrisCevirici.JsonToIntDizi(s.GunlukIlkSaatJson, GunBoyutu),
        GunlukSonSaat = MatrisCevirici.JsonToIntDizi(s.GunlukSonSaatJson, GunBoyutu),
        GunlukOncelikliIlkSaat = MatrisCevirici.JsonToIntDizi(s.GunlukOncelikliIlkSaatJson, GunBoyutu),
        GunlukOncelikliSonSaat = MatrisCevirici.JsonToIntDizi(s.GunlukOncelikliSonSaatJson, GunBoyutu),
        HareketliMatrisi = MatrisCevirici.BlobToBoolMatris(s.HareketliBlob, GunBoyutu, SaatBoyutu),
        KapaliMatrisi = MatrisCevirici.BlobToBoolMatris(s.KapaliBlob, GunBoyutu, SaatBoyutu),
        OrtakDersNoMatrisi = MatrisCevirici.BlobToIntMatris(s.OrtakDersNoBlob, GunBoyutu, SaatBoyutu),
        DersDisiMatrisi = MatrisCevirici.BlobToIntMatris(s.DersDisiBlob, GunBoyutu, SaatBoyutu),
        EkGorevPlanMatrisi = MatrisCevirici.BlobToIntMatris(s.EkGorevPlanBlob, GunBoyutu, SaatBoyutu),
        EtkinOpsiyonlari = MatrisCevirici.JsonToIntDizi(s.SinifGrubuKontrollerJson, 21),
        OzelOpsiyonlari = MatrisCevirici.JsonToIntDizi(s.SosyalKulupKontrollerJson, 21),
        NobetGunleri1 = MatrisCevirici.JsonToIntMatris2(s.NobetGunleri1Json, 3, GunBoyutu),
        NobetGunleri2 = MatrisCevirici.JsonToIntMatris2(s.NobetGunleri2Json, 3, GunBoyutu),
        NobetDersListesi = MatrisCevirici.JsonToIntMatris2(s.NobetDersListesiJson, 3, 61),
        NobetTarihleri = MatrisCevirici.JsonToIntMatris2(s.NobetTarihleriJson, 3, 421),
        NobetTarihKilitleri = MatrisCevirici.BlobToBoolMatris2(s.NobetTarihKilitleriBlob, 3, 421),
        NobetMuaf = s.NobetMuaf != 0,
        NobetKapaliGunler = BoolDiziOku(s.NobetKapaliGunlerJson, GunBoyutu),
        NobetKapaliYerler = MatrisCevirici.JsonToIntDizi(s.NobetKapaliYerlerJson,
                YerListesiBoyutu(s.NobetKapaliYerlerJson)).Where(no => no > 0).ToList(),
        OtomatikIzinGunu = s.OtomatikIzinGunu, OtomatikIzinSaatleri = s.OtomatikIzinSaatleri,
    };

    /// <summary>
    /// Gives the element count of a stored int array so that JsonToIntDizi can be asked for exactly
    /// that many values. For "[3,0,7]" it returns 3.
    /// </summary>
    private static int YerListesiBoyutu(string? json)
    {
        // No text means a length of 0, so the closed-place list loads empty.
        if (string.IsNullOrWhiteSpace(json)) return 0;
        // The text is parsed here once to count the elements, and JsonToIntDizi parses it again
        // for the values. A JSON null or malformed text counts as 0.
        try { return JsonSerializer.Deserialize<int[]>(json)?.Length ?? 0; }
        catch (JsonException) { return 0; }
    }

    /// <summary>
    /// Turns a stored int array into bools of exactly boyut elements.
    /// </summary>
    private static bool[] BoolDiziOku(string? json, int boyut)
    {
        // Reads through MatrisCevirici with the same size, so the loop below indexes up to boyut -
        // 1 of this result.
        var ints = MatrisCevirici.JsonToIntDizi(json, boyut);
        // The result length is fixed by boyut, not by how many values the JSON held.
        var sonuc = new bool[boyut];
        // Any nonzero value counts as true, so a stored [0,2,1] reads as false, true, true.
        for (int i = 0; i < boyut; i++) sonuc[i] = ints[i] != 0;
        // Returns a new array each call, so no array is shared between teachers.
        return sonuc;
    }

    /// <summary>
    /// The inverse of BoolDiziOku: true becomes 1 and false becomes 0, and the JSON array has the
    /// same length as dizi.
    /// </summary>
    private static string BoolDiziYaz(bool[] dizi) =>
        MatrisCevirici.IntDiziToJson(dizi.Select(v => v ? 1 : 0).ToArray());

    /// <summary>
    /// Writes the byte counters back into wider integer columns and stores GunlukYerlesen as a blob
    /// directly. NobetKapaliYerler is written as the full list, but the reader keeps only positive
    /// numbers, so a 0 or a negative entry disappears after one save and load.
    /// </summary>
    public static OgretmenSatiri Cevir(Ogretmen t, int programNo) => new()
    {
        ProgramNo = programNo, No = t.No, KayitNo = t.KayitNo, Id = t.Id, AdiSoyadi = t.AdiSoyadi, KisaAdi = t.KisaAdi,
        Bransi = t.Bransi, Gorevi = t.Gorevi, Eposta = t.Eposta, Telefon = t.Telefon,
        SinifOgretmeniSinifNo = t.SinifOgretmeniSinifNo, EgitselKol = t.EgitselKol, EgitimDurumu = t.EgitimDurumu,
        ToplamDersSaati = t.ToplamDersSaati, AlinanDersSaati = t.AlinanDersSaati,
        YerlesmisHucreSayisi = t.YerlesmisHucreSayisi, DersSayisi = t.DersSayisi, OncelikPuani = t.OncelikPuani,
        GunlukYerlesenBlob = t.GunlukYerlesen,
        GunlukIlkSaatJson = MatrisCevirici.IntDiziToJson(t.GunlukIlkSaat),
        GunlukSonSaatJson = MatrisCevirici.IntDiziToJson(t.GunlukSonSaat),
        GunlukOncelikliIlkSaatJson = MatrisCevirici.IntDiziToJson(t.GunlukOncelikliIlkSaat),
        GunlukOncelikliSonSaatJson = MatrisCevirici.IntDiziToJson(t.GunlukOncelikliSonSaat),
        HareketliBlob = MatrisCevirici.BoolMatrisToBlob(t.HareketliMatrisi),
        KapaliBlob = MatrisCevirici.BoolMatrisToBlob(t.KapaliMatrisi),
        OrtakDersNoBlob = MatrisCevirici.IntMatrisToBlob(t.OrtakDersNoMatrisi),
        DersDisiBlob = MatrisCevirici.IntMatrisToBlob(t.DersDisiMatrisi),
        EkGorevPlanBlob = MatrisCevirici.IntMatrisToBlob(t.EkGorevPlanMatrisi),
        SinifGrubuKontrollerJson = MatrisCevirici.IntDiziToJson(t.EtkinOpsiyonlari),
        SosyalKulupKontrollerJson = MatrisCevirici.IntDiziToJson(t.OzelOpsiyonlari),
        NobetGunleri1Json = MatrisCevirici.IntMatris2ToJson(t.NobetGunleri1),
        NobetGunleri2Json = MatrisCevirici.IntMatris2ToJson(t.NobetGunleri2),
        NobetDersListesiJson = MatrisCevirici.IntMatris2ToJson(t.NobetDersListesi),
        NobetTarihleriJson = MatrisCevirici.IntMatris2ToJson(t.NobetTarihleri),
        NobetTarihKilitleriBlob = MatrisCevirici.BoolMatris2ToBlob(t.NobetTarihKilitleri),
        NobetMuaf = t.NobetMuaf ? 1 : 0,
        NobetKapaliGunlerJson = BoolDiziYaz(t.NobetKapaliGunler),
        NobetKapaliYerlerJson = MatrisCevirici.IntDiziToJson(t.NobetKapaliYerler.ToArray()),
        OtomatikIzinGunu = t.OtomatikIzinGunu, OtomatikIzinSaatleri = t.OtomatikIzinSaatleri,
    };

    /// <summary>
    /// Builds a shared lesson from its row. The four link arrays are each read with BaglantiBoyutu
    /// elements, and the per-day arrays with GunBoyutu. The three block grids, plus the movable and
    /// closed grids, are all GunBoyutu by SaatBoyutu blobs. Each flag column reads as true when
    /// nonzero.
    /// </summary>
    public static OrtakDers Cevir(OrtakDersSatiri s) => new()
    {
        ProgramNo = s.ProgramNo, No = s.No, KayitNo = s.KayitNo, DersNo = s.DersNo,
        HaftalikDersSaati = s.HaftalikDersSaati, DevamliMi = s.DevamliMi != 0,
        KesinlikleBolunmesin = s.KesinlikleBolunmesin != 0, YerlesmisSaat = s.YerlesmisSaat,
        SinifSayisi = s.SinifSayisi, OgretmenSayisi = s.OgretmenSayisi, DerslikSayisi = s.DerslikSayisi,
        SerbestSayisi = s.SerbestSayisi, SiraliDerslikMi = s.SiraliDerslikMi != 0,
        SinifKisiti = s.SinifKisiti, SecmeliGrupId = s.SecmeliGrupId, SecmeliGun = s.SecmeliGun, SecmeliSaat = s.SecmeliSaat,
        BirlesikSinifKullan = s.BirlesikSinifKullan != 0, BirlesikOgretmenKullan = s.BirlesikOgretmenKullan != 0,
        BirlesikSinifAdi = s.BirlesikSinifAdi, BirlesikOgretmenAdi = s.BirlesikOgretmenAdi,
        YerlesmeBicimi = MatrisCevirici.JsonToIntDizi(s.YerlesmeBicimiJson, GunBoyutu),
        SinifNolari = MatrisCevirici.JsonToIntDizi(s.SinifNolariJson, BaglantiBoyutu),
        OgretmenNolari = MatrisCevirici.JsonToIntDizi(s.OgretmenNolariJson, BaglantiBoyutu),
        BagliDersNolari = MatrisCevirici.JsonToIntDizi(s.BagliDersNolariJson, BaglantiBoyutu),
        DerslikNolari = MatrisCevirici.JsonToIntDizi(s.DerslikNolariJson, BaglantiBoyutu),
        GunlukIlkSaat = MatrisCevirici.JsonToIntDizi(s.GunlukIlkSaatJson, GunBoyutu),
        GunlukSonSaat = MatrisCevirici.JsonToIntDizi(s.GunlukSonSaatJson, GunBoyutu),
        GunlukYerlesen = MatrisCevirici.JsonToIntDizi(s.GunlukYerlesenJson, GunBoyutu),
        BlokGunMatrisi = MatrisCevirici.BlobToIntMatris(s.BlokGunBlob, GunBoyutu, SaatBoyutu),
        BlokBaslangicSaatMatrisi = MatrisCevirici.BlobToIntMatris(s.BlokBaslangicSaatBlob, GunBoyutu, SaatBoyutu),
        BlokUzunlukMatrisi = MatrisCevirici.BlobToIntMatris(s.BlokUzunlukBlob, GunBoyutu, SaatBoyutu),
        HareketliMatrisi = MatrisCevirici.BlobToBoolMatris(s.HareketliBlob, GunBoyutu, SaatBoyutu),
        KapaliMatrisi = MatrisCevirici.BlobToBoolMatris(s.KapaliBlob, GunBoyutu, SaatBoyutu),
    };

    /// <summary>
    /// Every list here is JSON, and every grid is a blob, matching the reader above field for
    /// field. Flags are written as 1 or 0, and ProgramNo comes from the argument.
    /// </summary>
    public static OrtakDersSatiri Cevir(OrtakDers c, int programNo) => new()
    {
        ProgramNo = programNo, No = c.No, KayitNo = c.KayitNo, DersNo = c.DersNo,
        HaftalikDersSaati = c.HaftalikDersSaati, DevamliMi = c.DevamliMi ? 1 : 0,
        KesinlikleBolunmesin = c.KesinlikleBolunmesin ? 1 : 0, YerlesmisSaat = c.YerlesmisSaat,
        SinifSayisi = c.SinifSayisi, OgretmenSayisi = c.OgretmenSayisi, DerslikSayisi = c.DerslikSayisi,
        SerbestSayisi = c.SerbestSayisi, SiraliDerslikMi = c.SiraliDerslikMi ? 1 : 0,
        SinifKisiti = c.SinifKisiti, SecmeliGrupId = c.SecmeliGrupId, SecmeliGun = c.SecmeliGun, SecmeliSaat = c.SecmeliSaat,
        BirlesikSinifKullan = c.BirlesikSinifKullan ? 1 : 0, BirlesikOgretmenKullan = c.BirlesikOgretmenKullan ? 1 : 0,
        BirlesikSinifAdi = c.BirlesikSinifAdi, BirlesikOgretmenAdi = c.BirlesikOgretmenAdi,
        YerlesmeBicimiJson = MatrisCevirici.IntDiziToJson(c.YerlesmeBicimi),
        SinifNolariJson = MatrisCevirici.IntDiziToJson(c.SinifNolari),
        OgretmenNolariJson = MatrisCevirici.IntDiziToJson(c.OgretmenNolari),
        BagliDersNolariJson = MatrisCevirici.IntDiziToJson(c.BagliDersNolari),
        DerslikNolariJson = MatrisCevirici.IntDiziToJson(c.DerslikNolari),
        GunlukIlkSaatJson = MatrisCevirici.IntDiziToJson(c.GunlukIlkSaat),
        GunlukSonSaatJson = MatrisCevirici.IntDiziToJson(c.GunlukSonSaat),
        GunlukYerlesenJson = MatrisCevirici.IntDiziToJson(c.GunlukYerlesen),
        BlokGunBlob = MatrisCevirici.IntMatrisToBlob(c.BlokGunMatrisi),
        BlokBaslangicSaatBlob = MatrisCevirici.IntMatrisToBlob(c.BlokBaslangicSaatMatrisi),
        BlokUzunlukBlob = MatrisCevirici.IntMatrisToBlob(c.BlokUzunlukMatrisi),
        HareketliBlob = MatrisCevirici.BoolMatrisToBlob(c.HareketliMatrisi),
        KapaliBlob = MatrisCevirici.BoolMatrisToBlob(c.KapaliMatrisi),
    };

    /// <summary>
    /// Duty counts are 3 by GunBoyutu, assigned counts have a fixed length of 61, and the
    /// distribution is 61 by 101. All four are stored as JSON.
    /// </summary>
    public static NobetYeri Cevir(NobetYeriSatiri s) => new()
    {
        ProgramNo = s.ProgramNo, No = s.No, KayitNo = s.KayitNo, Adi = s.Adi, Bina = s.Bina,
        BinaNo = s.BinaNo, KisaAdi = s.KisaAdi,
        GunlukIhtiyac = MatrisCevirici.JsonToIntDizi(s.GunlukIhtiyacJson, GunBoyutu),
        GorevSayilari = MatrisCevirici.JsonToIntMatris2(s.GorevSayilariJson, 3, GunBoyutu),
        AtananDersSayilari = MatrisCevirici.JsonToIntDizi(s.AtananDersSayilariJson, 61),
        DersDagilimi = MatrisCevirici.JsonToIntMatris2(s.DersDagilimiJson, 61, 101),
    };

    /// <summary>
    /// Writes the four arrays back as JSON. The reader supplies their sizes, so the writer passes
    /// no dimensions.
    /// </summary>
    public static NobetYeriSatiri Cevir(NobetYeri n, int programNo) => new()
    {
        ProgramNo = programNo, No = n.No, KayitNo = n.KayitNo, Adi = n.Adi, Bina = n.Bina,
        BinaNo = n.BinaNo, KisaAdi = n.KisaAdi,
        GunlukIhtiyacJson = MatrisCevirici.IntDiziToJson(n.GunlukIhtiyac),
        GorevSayilariJson = MatrisCevirici.IntMatris2ToJson(n.GorevSayilari),
        AtananDersSayilariJson = MatrisCevirici.IntDiziToJson(n.AtananDersSayilari),
        DersDagilimiJson = MatrisCevirici.IntMatris2ToJson(n.DersDagilimi),
    };

    /// <summary>
    /// One duty assignment: Kilitli is true for any nonzero stored value.
    /// </summary>
    public static Nobet Cevir(NobetSatiri s) => new()
    {
        ProgramNo = s.ProgramNo, Gun = s.Gun, NobetYeriNo = s.NobetYeriNo,
        Sira = s.Sira, OgretmenNo = s.OgretmenNo, Kilitli = s.Kilitli != 0,
    };

    /// <summary>
    /// Kilitli is written as 1 or 0, and ProgramNo is taken from the argument rather than from the
    /// object.
    /// </summary>
    public static NobetSatiri Cevir(Nobet n, int programNo) => new()
    {
        ProgramNo = programNo, Gun = n.Gun, NobetYeriNo = n.NobetYeriNo,
        Sira = n.Sira, OgretmenNo = n.OgretmenNo, Kilitli = n.Kilitli ? 1 : 0,
    };
}
