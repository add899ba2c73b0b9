/*
 * Holds the SQLite script that creates the database's tables and indexes, as one constant string
 * for a caller to execute. The timetable tables are keyed by (ProgramNo, No) and reference
 * Programlar with ON DELETE CASCADE, so their rows go away with their program row. Gunluk,
 * NobetDonemleri and the exam tables (Ogrenciler through SinavYerlesimleri) have no foreign key,
 * so their rows outlive a deleted program. The exam child tables point to Sinavlar, Salonlar,
 * Ogrenciler and classes only through plain number columns, and the schema itself enforces none of
 * those links.
 */
namespace AldaTec.Veri;

/// <summary>
/// SQLite şeması.
///
/// Küçük dizi alanları JSON YAZI olarak tutulur (ör. DersSaatAyarlariJson).
/// Kimliklerine göre ARANAN/BİRLEŞTİRİLEN alanlar düz sütundur: ProgramNo,
/// SinifNo, DersNo, OgretmenNo.
/// </summary>
internal static class Sema
{
    public const string OlusturmaSorgulari = @"PRAGMA foreign_keys = ON;

CREATE TABLE IF NOT EXISTS Programlar (
    No                  INTEGER PRIMARY KEY,
    KayitNo             INTEGER NOT NULL,
    Adi                 TEXT    NOT NULL DEFAULT '',
    AktifMi             INTEGER NOT NULL DEFAULT 0,
    Id                  TEXT    NOT NULL DEFAULT '',
    Sifre               TEXT    NOT NULL DEFAULT '',
    OlusturmaTarihi     TEXT    NOT NULL DEFAULT '',
    KurumKodu           TEXT    NOT NULL DEFAULT '',
    Bilgi1              TEXT    NOT NULL DEFAULT '',
    Bilgi2              TEXT    NOT NULL DEFAULT '',
    Bilgi3              TEXT    NOT NULL DEFAULT '',
    Bilgi4              TEXT    NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS Ayarlar (
    ProgramNo                  INTEGER PRIMARY KEY,
    GunSayisi                  INTEGER NOT NULL DEFAULT 5,
    SaatSayisi                 INTEGER NOT NULL DEFAULT 8,
    MaksimumDersDevamliligi    INTEGER NOT NULL DEFAULT 6,
    DerslerSiraliDagit         INTEGER NOT NULL DEFAULT 1,
    MaksimumBaglantiSeviyesi   INTEGER NOT NULL DEFAULT 16,
    OkulAdi1                   TEXT    NOT NULL DEFAULT '',
    OkulAdi2                   TEXT    NOT NULL DEFAULT '',
    OkulAdi3                   TEXT    NOT NULL DEFAULT '',
    MudurAdi                   TEXT    NOT NULL DEFAULT '',
    MudurUnvani                TEXT    NOT NULL DEFAULT '',
    MudurYardimcisiAdi         TEXT    NOT NULL DEFAULT '',
    MudurYardimcisiUnvani      TEXT    NOT NULL DEFAULT '',
    Il                         TEXT    NOT NULL DEFAULT '',
    Ilce                       TEXT    NOT NULL DEFAULT '',
    OgretimYili                TEXT    NOT NULL DEFAULT '',
    Donem                      INTEGER NOT NULL DEFAULT 1,
    BaslangicTarihi            TEXT    NOT NULL DEFAULT '',
    BitisTarihi                TEXT    NOT NULL DEFAULT '',
    BelgeTarihi                TEXT    NOT NULL DEFAULT '',
    UygulamaTarihi             TEXT    NOT NULL DEFAULT '',
    BelgeSayi                  TEXT    NOT NULL DEFAULT '',
    GunAdlariJson              TEXT    NOT NULL DEFAULT '[]',
    KisaGunAdlariJson          TEXT    NOT NULL DEFAULT '[]',
    SaatBaslangicalariJson     TEXT    NOT NULL DEFAULT '[]',
    SaatBitisleriJson          TEXT    NOT NULL DEFAULT '[]',
    OtomatOpsiyonlariJson      TEXT    NOT NULL DEFAULT '[]',
    NobetGorevTablosuJson      TEXT    NOT NULL DEFAULT '[]',
    NobetAyarlariJson          TEXT    NOT NULL DEFAULT '',
    DersSaatAyarlariJson       TEXT    NOT NULL DEFAULT '',
    BaskiAyarlariJson          TEXT    NOT NULL DEFAULT '[]',
    FOREIGN KEY (ProgramNo) REFERENCES Programlar(No) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS Dersler (
    ProgramNo               INTEGER NOT NULL,
    No                      INTEGER NOT NULL,
    KayitNo                 INTEGER NOT NULL,
    Id                      TEXT    NOT NULL DEFAULT '',
    Adi                     TEXT    NOT NULL DEFAULT '',
    KisaAdi                 TEXT    NOT NULL DEFAULT '',
    HaftalikDersSaati       INTEGER NOT NULL DEFAULT 0,
    Grubu                   TEXT    NOT NULL DEFAULT '',
    Kategori                TEXT    NOT NULL DEFAULT '',
    SiraNo                  INTEGER NOT NULL DEFAULT 0,
    EkGorevPlanNo           INTEGER NOT NULL DEFAULT 0,
    DevamliMi               INTEGER NOT NULL DEFAULT 0,
    KesinlikleBolunmesin    INTEGER NOT NULL DEFAULT 0,
    DersMi                  INTEGER NOT NULL DEFAULT 1,
    SinifKisiti             INTEGER NOT NULL DEFAULT 0,
    SecmeliGrupId           INTEGER NOT NULL DEFAULT 0,
    Aciklama1               INTEGER NOT NULL DEFAULT 0,
    Aciklama2               INTEGER NOT NULL DEFAULT 0,
    Aciklama3               INTEGER NOT NULL DEFAULT 0,
    YerlesmeBicimiJson      TEXT    NOT NULL DEFAULT '[]',
    MumkunHucrelerBlob      BLOB,
    PRIMARY KEY (ProgramNo, No),
    FOREIGN KEY (ProgramNo) REFERENCES Programlar(No) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS Binalar (
    ProgramNo               INTEGER NOT NULL,
    No                      INTEGER NOT NULL,
    KayitNo                 INTEGER NOT NULL,
    Adi                     TEXT    NOT NULL DEFAULT '',
    KisaAdi                 TEXT    NOT NULL DEFAULT '',
    Aciklama                TEXT    NOT NULL DEFAULT '',
    PRIMARY KEY (ProgramNo, No),
    FOREIGN KEY (ProgramNo) REFERENCES Programlar(No) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS Siniflar (
    ProgramNo               INTEGER NOT NULL,
    No                      INTEGER NOT NULL,
    KayitNo                 INTEGER NOT NULL,
    Id                      TEXT    NOT NULL DEFAULT '',
    Adi                     TEXT    NOT NULL DEFAULT '',
    BinaNo                  INTEGER NOT NULL DEFAULT 0,
    Duzey                   INTEGER NOT NULL DEFAULT 0,
    ToplamDersSaati         INTEGER NOT NULL DEFAULT 0,
    AlinanDersSaati         INTEGER NOT NULL DEFAULT 0,
    KalanDersSaati          INTEGER NOT NULL DEFAULT 0,
    YerlesmisHucreSayisi    INTEGER NOT NULL DEFAULT 0,
    GunlukYerlesenJson      TEXT    NOT NULL DEFAULT '[]',
    GunlukIlkSaatBlob       BLOB,
    GunlukSonSaatBlob       BLOB,
    OrtakDersNoBlob         BLOB,
    HareketliBlob           BLOB,
    DersDisiBlob            BLOB,
    KapaliBlob              BLOB,
    PRIMARY KEY (ProgramNo, No),
    FOREIGN KEY (ProgramNo) REFERENCES Programlar(No) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS Derslikler (
    ProgramNo               INTEGER NOT NULL,
    No                      INTEGER NOT NULL,
    KayitNo                 INTEGER NOT NULL,
    Id                      TEXT    NOT NULL DEFAULT '',
    Adi                     TEXT    NOT NULL DEFAULT '',
    KisaAdi                 TEXT    NOT NULL DEFAULT '',
    ToplamDersSaati         INTEGER NOT NULL DEFAULT 0,
    AlinanDersSaati         INTEGER NOT NULL DEFAULT 0,
    KalanDersSaati          INTEGER NOT NULL DEFAULT 0,
    YerlesmisHucreSayisi    INTEGER NOT NULL DEFAULT 0,
    GunlukYerlesenBlob      BLOB,
    GunlukIlkSaatBlob       BLOB,
    GunlukSonSaatBlob       BLOB,
    HareketliBlob           BLOB,
    OrtakDersNoBlob         BLOB,
    DersDisiBlob            BLOB,
    KapaliBlob              BLOB,
    PRIMARY KEY (ProgramNo, No),
    FOREIGN KEY (ProgramNo) REFERENCES Programlar(No) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS Ogretmenler (
    ProgramNo                       INTEGER NOT NULL,
    No                              INTEGER NOT NULL,
    KayitNo                         INTEGER NOT NULL,
    Id                              TEXT    NOT NULL DEFAULT '',
    AdiSoyadi                       TEXT    NOT NULL DEFAULT '',
    KisaAdi                         TEXT    NOT NULL DEFAULT '',
    Bransi                          TEXT    NOT NULL DEFAULT '',
    Gorevi                          TEXT    NOT NULL DEFAULT '',
    Eposta                          TEXT    NOT NULL DEFAULT '',
    Telefon                         TEXT    NOT NULL DEFAULT '',
    SinifOgretmeniSinifNo           INTEGER NOT NULL DEFAULT 0,
    EgitselKol                      TEXT    NOT NULL DEFAULT '',
    EgitimDurumu                    TEXT    NOT NULL DEFAULT '',
    ToplamDersSaati                 INTEGER NOT NULL DEFAULT 0,
    AlinanDersSaati                 INTEGER NOT NULL DEFAULT 0,
    YerlesmisHucreSayisi            INTEGER NOT NULL DEFAULT 0,
    DersSayisi                      INTEGER NOT NULL DEFAULT 0,
    OncelikPuani                    INTEGER NOT NULL DEFAULT 0,
    GunlukYerlesenBlob              BLOB,
    GunlukIlkSaatJson               TEXT    NOT NULL DEFAULT '[]',
    GunlukSonSaatJson               TEXT    NOT NULL DEFAULT '[]',
    GunlukOncelikliIlkSaatJson      TEXT    NOT NULL DEFAULT '[]',
    GunlukOncelikliSonSaatJson      TEXT    NOT NULL DEFAULT '[]',
    HareketliBlob                   BLOB,
    KapaliBlob                      BLOB,
    OrtakDersNoBlob                 BLOB,
    DersDisiBlob                    BLOB,
    EkGorevPlanBlob                 BLOB,
    SinifGrubuKontrollerJson        TEXT    NOT NULL DEFAULT '[]',
    SosyalKulupKontrollerJson       TEXT    NOT NULL DEFAULT '[]',
    NobetGunleri1Json               TEXT    NOT NULL DEFAULT '[]',
    NobetGunleri2Json               TEXT    NOT NULL DEFAULT '[]',
    NobetDersListesiJson            TEXT    NOT NULL DEFAULT '[]',
    NobetTarihleriJson              TEXT    NOT NULL DEFAULT '[]',
    NobetTarihKilitleriBlob         BLOB,
    PRIMARY KEY (ProgramNo, No),
    FOREIGN KEY (ProgramNo) REFERENCES Programlar(No) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS OrtakDersler (
    ProgramNo               INTEGER NOT NULL,
    No                      INTEGER NOT NULL,
    KayitNo                 INTEGER NOT NULL,
    DersNo                  INTEGER NOT NULL DEFAULT 0,
    HaftalikDersSaati       INTEGER NOT NULL DEFAULT 0,
    DevamliMi               INTEGER NOT NULL DEFAULT 0,
    KesinlikleBolunmesin    INTEGER NOT NULL DEFAULT 0,
    YerlesmisSaat           INTEGER NOT NULL DEFAULT 0,
    SinifSayisi             INTEGER NOT NULL DEFAULT 0,
    OgretmenSayisi          INTEGER NOT NULL DEFAULT 0,
    DerslikSayisi           INTEGER NOT NULL DEFAULT 0,
    SerbestSayisi           INTEGER NOT NULL DEFAULT 0,
    SiraliDerslikMi         INTEGER NOT NULL DEFAULT 0,
    SinifKisiti             INTEGER NOT NULL DEFAULT 0,
    SecmeliGrupId           INTEGER NOT NULL DEFAULT 0,
    SecmeliGun              INTEGER NOT NULL DEFAULT 0,
    SecmeliSaat             INTEGER NOT NULL DEFAULT 0,
    BirlesikSinifKullan     INTEGER NOT NULL DEFAULT 0,
    BirlesikOgretmenKullan  INTEGER NOT NULL DEFAULT 0,
    BirlesikSinifAdi        TEXT    NOT NULL DEFAULT '',
    BirlesikOgretmenAdi     TEXT    NOT NULL DEFAULT '',
    YerlesmeBicimiJson      TEXT    NOT NULL DEFAULT '[]',
    SinifNolariJson         TEXT    NOT NULL DEFAULT '[]',
    OgretmenNolariJson      TEXT    NOT NULL DEFAULT '[]',
    BagliDersNolariJson     TEXT    NOT NULL DEFAULT '[]',
    DerslikNolariJson       TEXT    NOT NULL DEFAULT '[]',
    GunlukIlkSaatJson       TEXT    NOT NULL DEFAULT '[]',
    GunlukSonSaatJson       TEXT    NOT NULL DEFAULT '[]',
    GunlukYerlesenJson      TEXT    NOT NULL DEFAULT '[]',
    BlokGunBlob             BLOB,
    BlokBaslangicSaatBlob   BLOB,
    BlokUzunlukBlob         BLOB,
    HareketliBlob           BLOB,
    KapaliBlob              BLOB,
    PRIMARY KEY (ProgramNo, No),
    FOREIGN KEY (ProgramNo) REFERENCES Programlar(No) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS NobetYerleri (
    ProgramNo               INTEGER NOT NULL,
    No                      INTEGER NOT NULL,
    KayitNo                 INTEGER NOT NULL,
    Adi                     TEXT    NOT NULL DEFAULT '',
    Bina                    TEXT    NOT NULL DEFAULT '',
    BinaNo                  INTEGER NOT NULL DEFAULT 0,
    KisaAdi                 TEXT    NOT NULL DEFAULT '',
    GunlukIhtiyacJson       TEXT    NOT NULL DEFAULT '[]',
    GorevSayilariJson       TEXT    NOT NULL DEFAULT '[]',
    AtananDersSayilariJson  TEXT    NOT NULL DEFAULT '[]',
    DersDagilimiJson        TEXT    NOT NULL DEFAULT '[]',
    PRIMARY KEY (ProgramNo, No),
    FOREIGN KEY (ProgramNo) REFERENCES Programlar(No) ON DELETE CASCADE
);

/*
    Haftalık nöbet çizelgesi — gün × nöbet yeri × sıra.

    Ayrı tabloda durur: bir yerin kaç öğretmen istediği değiştiğinde
    öğretmen kayıtlarına dokunmak gerekmesin. Kilitli satırlar otomatik
    dağıtımda korunur.
*/
CREATE TABLE IF NOT EXISTS Nobetler (
    ProgramNo               INTEGER NOT NULL,
    Gun                     INTEGER NOT NULL,
    NobetYeriNo             INTEGER NOT NULL,
    Sira                    INTEGER NOT NULL,
    OgretmenNo              INTEGER NOT NULL DEFAULT 0,
    Kilitli                 INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY (ProgramNo, Gun, NobetYeriNo, Sira),
    FOREIGN KEY (ProgramNo) REFERENCES Programlar(No) ON DELETE CASCADE
);

/*
    Onaylanmış nöbet dönemleri — ""2026 Eylül"" çizelgesinin dondurulmuş hâli.

    Gunluk gibi BİLEREK dış anahtarsızdır: Kaydet() listede olmayan
    programları 'DELETE FROM Programlar' ile siliyor, ON DELETE CASCADE
    konsaydı onaylanmış dönemler de programla birlikte silinirdi.
    Dönemler geçmişi tutuyor, kaybı telafi edilemezdi.

    CizelgeJson: o dönemin haftalık çizelgesi (gün, yer, öğretmen).
    Yer ve öğretmen ADLARI da içinde durur — kayıt sonradan silinse bile
    geçen dönemin çizelgesi okunabilir kalsın.
*/
CREATE TABLE IF NOT EXISTS NobetDonemleri (
    No              INTEGER PRIMARY KEY AUTOINCREMENT,
    ProgramNo       INTEGER NOT NULL,
    Yil             INTEGER NOT NULL,
    Ay              INTEGER NOT NULL,
    OnayTarihi      TEXT    NOT NULL DEFAULT '',
    Onaylayan       TEXT    NOT NULL DEFAULT '',
    Memo            TEXT    NOT NULL DEFAULT '',
    CizelgeJson     TEXT    NOT NULL DEFAULT '[]'
);

CREATE INDEX IF NOT EXISTS idx_NobetDonemleri_Program
    ON NobetDonemleri(ProgramNo, Yil DESC, Ay DESC);

/*
    Değişiklik günlüğü — panoda ne zaman ne değişti.

    Program tablolarının aksine BİLEREK dış anahtarsızdır. Kaydet() listede
    olmayan programları 'DELETE FROM Programlar' ile siliyor; ON DELETE
    CASCADE konsaydı günlük de programla birlikte silinirdi. Günlük
    geçmişi tutuyor — kaybı telafi edilemezdi.

    OncekiJson: değişiklikten HEMEN ÖNCEKİ tam yerleşim fotoğrafı
    (YerlesimAnligi). ""O saatteki programa dön"" bunu geri yükler; hiçbir
    ileri/geri oynatma yok, tek adımda o ana dönülür.
    FarkJson  : yalnız değişenlerin listesi — ekranda okunan özet budur.
    Memo      : kullanıcının o değişikliğe düştüğü not.
*/
CREATE TABLE IF NOT EXISTS Gunluk (
    No              INTEGER PRIMARY KEY AUTOINCREMENT,
    ProgramNo       INTEGER NOT NULL,
    Zaman           TEXT    NOT NULL DEFAULT '',
    Kaynak          TEXT    NOT NULL DEFAULT '',
    Ozet            TEXT    NOT NULL DEFAULT '',
    DegisiklikSayisi INTEGER NOT NULL DEFAULT 0,
    Memo            TEXT    NOT NULL DEFAULT '',
    OncekiJson      TEXT    NOT NULL DEFAULT '',
    FarkJson        TEXT    NOT NULL DEFAULT ''
);

CREATE INDEX IF NOT EXISTS idx_Gunluk_Program         ON Gunluk(ProgramNo, No DESC);

/*
    ─── ORTAK SINAV MODÜLÜ ──────────────────────────────────────────

    Bu bölümdeki tabloların hiçbirinde Programlar'a dış anahtar YOKTUR
    ve bu bilinçlidir — Gunluk ve NobetDonemleri ile aynı gerekçe:
    SqliteDeposu.Kaydet() listede olmayan programları 'DELETE FROM
    Programlar' ile siliyor. ON DELETE CASCADE konsaydı okulun bütün
    öğrencileri, salon düzenleri ve geçmiş sınavları programla birlikte
    silinirdi; sınav verisi bellekte tutulmuyor, doğrudan bu tablolarda
    yaşıyor.

    Aynı sebeple sınav verisi VeriDeposu.Aktif'e de yüklenmez: 1500
    öğrenciyi her ekran açılışında belleğe okumanın anlamı yok ve
    dağıtım motorunun sıcak yolu bu veriye hiç bakmıyor. Erişim
    SinavDeposu üzerinden, sorgu bazlıdır.
*/

CREATE TABLE IF NOT EXISTS Ogrenciler (
    No              INTEGER PRIMARY KEY AUTOINCREMENT,
    ProgramNo       INTEGER NOT NULL,
    SinifNo         INTEGER NOT NULL DEFAULT 0,
    OkulNo          TEXT    NOT NULL DEFAULT '',
    TcNo            TEXT    NOT NULL DEFAULT '',
    Adi             TEXT    NOT NULL DEFAULT '',
    Soyadi          TEXT    NOT NULL DEFAULT '',
    Cinsiyet        TEXT    NOT NULL DEFAULT '',
    AktifMi         INTEGER NOT NULL DEFAULT 1,
    SiraNo          INTEGER NOT NULL DEFAULT 0
);

CREATE INDEX IF NOT EXISTS idx_Ogrenciler_Sinif
    ON Ogrenciler(ProgramNo, SinifNo, SiraNo);

/*
    Sınav salonu ve oturma düzeni.

    Derslikler tablosuna BAĞLANMADI, kendi kaydıdır. Sebep o ekranın
    kendi kuralı: ""Sadece paylaşılan mekânları girin — sınıfın kendi
    odası gerekmez."" Sınav salonlarının çoğu ise tam olarak sınıfların
    kendi odalarıdır (9-A'nın sınıfı). Salonları dersliğe bağlamak, ders
    programını ilgilendirmeyen otuz derslik kaydı açmak demekti.

    Kroki her zaman ÖN TARAF YUKARIDA çizilir — tahta ve öğretmen masası
    tanım gereği önde olduğu için ayrıca bir yön alanı tutmaya gerek yok;
    satır 1 en ön sıradır. Değişken olan tek şey kapının hangi köşede
    durduğudur.

    SiraTipi      : 1 = tekli sıra, 2 = çiftli sıra
    KapiKosesi    : 1 sol-ön, 2 sağ-ön, 3 sol-arka, 4 sağ-arka
    KoridorlarJson: hangi sütunlardan SONRA koridor var, örn. [2,4]
    DevreDisiJson : kullanılmayan koltuklar, ""satir.sutun.koltuk"" dizisi
*/
CREATE TABLE IF NOT EXISTS Salonlar (
    No              INTEGER PRIMARY KEY AUTOINCREMENT,
    ProgramNo       INTEGER NOT NULL,
    Adi             TEXT    NOT NULL DEFAULT '',
    KisaAdi         TEXT    NOT NULL DEFAULT '',
    SiraTipi        INTEGER NOT NULL DEFAULT 2,
    SatirSayisi     INTEGER NOT NULL DEFAULT 5,
    SutunSayisi     INTEGER NOT NULL DEFAULT 3,
    KoridorlarJson  TEXT    NOT NULL DEFAULT '[]',
    KapiKosesi      INTEGER NOT NULL DEFAULT 2,
    DevreDisiJson   TEXT    NOT NULL DEFAULT '[]',
    SiraNo          INTEGER NOT NULL DEFAULT 0
);

CREATE INDEX IF NOT EXISTS idx_Salonlar_Program ON Salonlar(ProgramNo, SiraNo);

/*
    Bir sınav OTURUMUDUR — tek bir ders değil.

    Aynı oturumda 9-A matematik, 9-B kimya sınavına girebilir; hangi
    sınıfın hangi derse gireceği SinavSinifDersleri'nde durur.

    Durum : 0 taslak, 1 dağıtıldı
    Tohum : dağıtımın rastgelelik tohumu — aynı tohum aynı yerleşimi
            üretir, ""her bastığımda değişiyor"" olmasın diye saklanır.
*/
CREATE TABLE IF NOT EXISTS Sinavlar (
    No              INTEGER PRIMARY KEY AUTOINCREMENT,
    ProgramNo       INTEGER NOT NULL,
    Adi             TEXT    NOT NULL DEFAULT '',
    Tarih           TEXT    NOT NULL DEFAULT '',
    Saat            TEXT    NOT NULL DEFAULT '',
    Sure            INTEGER NOT NULL DEFAULT 40,
    KitapcikSayisi  INTEGER NOT NULL DEFAULT 2,
    Durum           INTEGER NOT NULL DEFAULT 0,
    Tohum           INTEGER NOT NULL DEFAULT 0,
    KurallarJson    TEXT    NOT NULL DEFAULT '',
    Aciklama        TEXT    NOT NULL DEFAULT '',
    OlusturmaTarihi TEXT    NOT NULL DEFAULT ''
);

CREATE INDEX IF NOT EXISTS idx_Sinavlar_Program
    ON Sinavlar(ProgramNo, Tarih DESC, Saat DESC);

CREATE TABLE IF NOT EXISTS SinavSinifDersleri (
    SinavNo         INTEGER NOT NULL,
    SinifNo         INTEGER NOT NULL,
    DersNo          INTEGER NOT NULL,
    PRIMARY KEY (SinavNo, SinifNo, DersNo)
);

/*
    Katılımcılar sınıf-ders eşlemesinden TÜRETİLİR ama ayrı tabloda
    durur: seçmeli derslerde sınıfın yarısı başka sınava giriyor ve
    kullanıcı tek tek çıkarabilmeli.
*/
CREATE TABLE IF NOT EXISTS SinavKatilimcilari (
    SinavNo         INTEGER NOT NULL,
    OgrenciNo       INTEGER NOT NULL,
    DersNo          INTEGER NOT NULL DEFAULT 0,
    HaricMi         INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY (SinavNo, OgrenciNo)
);

CREATE TABLE IF NOT EXISTS SinavSalonlari (
    SinavNo         INTEGER NOT NULL,
    SalonNo         INTEGER NOT NULL,
    GozetmenNo      INTEGER NOT NULL DEFAULT 0,
    SiraNo          INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY (SinavNo, SalonNo)
);

/*
    Dağıtım sonucu. Koltuk: 1 = sol, 2 = sağ (tekli sırada yalnız 1).
    Kitapcik: 0 = atanmadı, 1 = A, 2 = B …
*/
CREATE TABLE IF NOT EXISTS SinavYerlesimleri (
    SinavNo         INTEGER NOT NULL,
    SalonNo         INTEGER NOT NULL,
    Satir           INTEGER NOT NULL,
    Sutun           INTEGER NOT NULL,
    Koltuk          INTEGER NOT NULL,
    OgrenciNo       INTEGER NOT NULL DEFAULT 0,
    Kitapcik        INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY (SinavNo, SalonNo, Satir, Sutun, Koltuk)
);

CREATE INDEX IF NOT EXISTS idx_SinavYerlesimleri_Ogrenci
    ON SinavYerlesimleri(SinavNo, OgrenciNo);

CREATE INDEX IF NOT EXISTS idx_Dersler_Program        ON Dersler(ProgramNo);
CREATE INDEX IF NOT EXISTS idx_Siniflar_Program       ON Siniflar(ProgramNo);
CREATE INDEX IF NOT EXISTS idx_Binalar_Program        ON Binalar(ProgramNo);
CREATE INDEX IF NOT EXISTS idx_Derslikler_Program     ON Derslikler(ProgramNo);
CREATE INDEX IF NOT EXISTS idx_Ogretmenler_Program    ON Ogretmenler(ProgramNo);
CREATE INDEX IF NOT EXISTS idx_OrtakDersler_Program   ON OrtakDersler(ProgramNo);
CREATE INDEX IF NOT EXISTS idx_NobetYerleri_Program   ON NobetYerleri(ProgramNo);
CREATE INDEX IF NOT EXISTS idx_Nobetler_Program       ON Nobetler(ProgramNo);";
}
