/*
 * Stores a VeriDeposu's school-programme data in a SQLite file through Dapper and loads it back.
 * EminOlVeritabaniHazir has to run first: it creates the folder, runs the schema script, which
 * only creates tables and indexes that are missing, and then adds the columns listed in
 * SonradanEklenenKolonlar. Yukle clears the store, reads every programme row, then reads the
 * settings, entities and duty rows of one programme into dictionaries keyed by No. Kaydet does the
 * reverse in one transaction: it upserts the programme list, then replaces each per-programme
 * table by deleting that programme's rows and inserting the current ones. Every method that
 * touches the file opens and disposes its own connection, so no connection outlives a call, and
 * SatirEsleyici does every row conversion in both directions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Dapper;
using Microsoft.Data.Sqlite;
using AldaTec.Veri.Esleme;

namespace AldaTec.Veri;

/// <summary>
/// Repository over one SQLite file. Its only state is the immutable path and connection string, so
/// one instance can serve many calls; it keeps nothing else between them.
/// </summary>
public sealed class SqliteDeposu : IDisposable
{
    /// <summary>
    /// Built once in the constructor and passed to every connection Ac opens, so foreign-key
    /// enforcement and the open mode are the same on each connection.
    /// </summary>
    private readonly string _baglantiDizesi;

    /// <summary>
    /// Every statement uses IF NOT EXISTS, so running this on an existing file only creates missing
    /// tables and indexes and never changes the columns of a table that already exists. Columns
    /// introduced later must therefore also go into SonradanEklenenKolonlar. The per-programme
    /// tables are keyed by (ProgramNo, No) and cascade from Programlar. Ogretmenler here lacks
    /// NobetMuaf, NobetKapaliGunlerJson, NobetKapaliYerlerJson, OtomatikIzinGunu and
    /// OtomatikIzinSaatleri, which OgretmenEkleSql writes; those columns exist only after
    /// EksikKolonlariEkle has run.
    /// </summary>
    private const string SemaSql = """
        PRAGMA foreign_keys = ON;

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
            Onaylanmış nöbet dönemleri — "2026 Eylül" çizelgesinin dondurulmuş hâli.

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
            (YerlesimAnligi). "O saatteki programa dön" bunu geri yükler; hiçbir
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
            kendi kuralı: "Sadece paylaşılan mekânları girin — sınıfın kendi
            odası gerekmez." Sınav salonlarının çoğu ise tam olarak sınıfların
            kendi odalarıdır (9-A'nın sınıfı). Salonları dersliğe bağlamak, ders
            programını ilgilendirmeyen otuz derslik kaydı açmak demekti.

            Kroki her zaman ÖN TARAF YUKARIDA çizilir — tahta ve öğretmen masası
            tanım gereği önde olduğu için ayrıca bir yön alanı tutmaya gerek yok;
            satır 1 en ön sıradır. Değişken olan tek şey kapının hangi köşede
            durduğudur.

            SiraTipi      : 1 = tekli sıra, 2 = çiftli sıra
            KapiKosesi    : 1 sol-ön, 2 sağ-ön, 3 sol-arka, 4 sağ-arka
            KoridorlarJson: hangi sütunlardan SONRA koridor var, örn. [2,4]
            DevreDisiJson : kullanılmayan koltuklar, "satir.sutun.koltuk" dizisi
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
                    üretir, "her bastığımda değişiyor" olmasın diye saklanır.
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
        CREATE INDEX IF NOT EXISTS idx_Nobetler_Program       ON Nobetler(ProgramNo);
        """;

    private const string DersEkleSql = """
        INSERT INTO Dersler (
            ProgramNo, No, KayitNo, Id, Adi, KisaAdi, HaftalikDersSaati, Grubu, Kategori,
            SiraNo, EkGorevPlanNo, DevamliMi, KesinlikleBolunmesin, DersMi, SinifKisiti, SecmeliGrupId,
            Aciklama1, Aciklama2, Aciklama3, YerlesmeBicimiJson, MumkunHucrelerBlob
        ) VALUES (
            @ProgramNo, @No, @KayitNo, @Id, @Adi, @KisaAdi, @HaftalikDersSaati, @Grubu, @Kategori,
            @SiraNo, @EkGorevPlanNo, @DevamliMi, @KesinlikleBolunmesin, @DersMi, @SinifKisiti, @SecmeliGrupId,
            @Aciklama1, @Aciklama2, @Aciklama3, @YerlesmeBicimiJson, @MumkunHucrelerBlob
        )
        """;

    /// <summary>
    /// Insert for one building row. The (ProgramNo, No) primary key makes two buildings with the
    /// same No in one programme fail the save.
    /// </summary>
    private const string BinaEkleSql = """
        INSERT INTO Binalar (ProgramNo, No, KayitNo, Adi, KisaAdi, Aciklama)
        VALUES (@ProgramNo, @No, @KayitNo, @Adi, @KisaAdi, @Aciklama)
        """;

    /// <summary>
    /// Insert for one class row. Its daily placement and cell arrays arrive already encoded as JSON
    /// text or blobs by SatirEsleyici.
    /// </summary>
    private const string SinifEkleSql = """
        INSERT INTO Siniflar (
            ProgramNo, No, KayitNo, Id, Adi, BinaNo, Duzey,
            ToplamDersSaati, AlinanDersSaati, KalanDersSaati, YerlesmisHucreSayisi,
            GunlukYerlesenJson, GunlukIlkSaatBlob, GunlukSonSaatBlob,
            OrtakDersNoBlob, HareketliBlob, DersDisiBlob, KapaliBlob
        ) VALUES (
            @ProgramNo, @No, @KayitNo, @Id, @Adi, @BinaNo, @Duzey,
            @ToplamDersSaati, @AlinanDersSaati, @KalanDersSaati, @YerlesmisHucreSayisi,
            @GunlukYerlesenJson, @GunlukIlkSaatBlob, @GunlukSonSaatBlob,
            @OrtakDersNoBlob, @HareketliBlob, @DersDisiBlob, @KapaliBlob
        )
        """;

    /// <summary>
    /// Insert for one classroom row. Same shape as SinifEkleSql, except the daily placement is a
    /// blob here rather than JSON.
    /// </summary>
    private const string DerslikEkleSql = """
        INSERT INTO Derslikler (
            ProgramNo, No, KayitNo, Id, Adi, KisaAdi,
            ToplamDersSaati, AlinanDersSaati, KalanDersSaati, YerlesmisHucreSayisi,
            GunlukYerlesenBlob, GunlukIlkSaatBlob, GunlukSonSaatBlob,
            HareketliBlob, OrtakDersNoBlob, DersDisiBlob, KapaliBlob
        ) VALUES (
            @ProgramNo, @No, @KayitNo, @Id, @Adi, @KisaAdi,
            @ToplamDersSaati, @AlinanDersSaati, @KalanDersSaati, @YerlesmisHucreSayisi,
            @GunlukYerlesenBlob, @GunlukIlkSaatBlob, @GunlukSonSaatBlob,
            @HareketliBlob, @OrtakDersNoBlob, @DersDisiBlob, @KapaliBlob
        )
        """;

    /// <summary>
    /// The last five columns are created only by EksikKolonlariEkle. Running this before
    /// EminOlVeritabaniHazir on a fresh file fails on unknown columns and rolls back the whole
    /// Kaydet.
    /// </summary>
    private const string OgretmenEkleSql = """
        INSERT INTO Ogretmenler (
            ProgramNo, No, KayitNo, Id, AdiSoyadi, KisaAdi, Bransi, Gorevi, Eposta, Telefon,
            SinifOgretmeniSinifNo, EgitselKol, EgitimDurumu, ToplamDersSaati, AlinanDersSaati,
            YerlesmisHucreSayisi, DersSayisi, OncelikPuani,
            GunlukYerlesenBlob, GunlukIlkSaatJson, GunlukSonSaatJson,
            GunlukOncelikliIlkSaatJson, GunlukOncelikliSonSaatJson,
            HareketliBlob, KapaliBlob, OrtakDersNoBlob, DersDisiBlob, EkGorevPlanBlob,
            SinifGrubuKontrollerJson, SosyalKulupKontrollerJson,
            NobetGunleri1Json, NobetGunleri2Json, NobetDersListesiJson,
            NobetTarihleriJson, NobetTarihKilitleriBlob,
            NobetMuaf, NobetKapaliGunlerJson, NobetKapaliYerlerJson,
            OtomatikIzinGunu, OtomatikIzinSaatleri
        ) VALUES (
            @ProgramNo, @No, @KayitNo, @Id, @AdiSoyadi, @KisaAdi, @Bransi, @Gorevi, @Eposta, @Telefon,
            @SinifOgretmeniSinifNo, @EgitselKol, @EgitimDurumu, @ToplamDersSaati, @AlinanDersSaati,
            @YerlesmisHucreSayisi, @DersSayisi, @OncelikPuani,
            @GunlukYerlesenBlob, @GunlukIlkSaatJson, @GunlukSonSaatJson,
            @GunlukOncelikliIlkSaatJson, @GunlukOncelikliSonSaatJson,
            @HareketliBlob, @KapaliBlob, @OrtakDersNoBlob, @DersDisiBlob, @EkGorevPlanBlob,
            @SinifGrubuKontrollerJson, @SosyalKulupKontrollerJson,
            @NobetGunleri1Json, @NobetGunleri2Json, @NobetDersListesiJson,
            @NobetTarihleriJson, @NobetTarihKilitleriBlob,
            @NobetMuaf, @NobetKapaliGunlerJson, @NobetKapaliYerlerJson,
            @OtomatikIzinGunu, @OtomatikIzinSaatleri
        )
        """;

    /// <summary>
    /// Insert for one shared-lesson row. Its class, teacher, linked-lesson and classroom number
    /// lists are stored as JSON arrays, and the block day, start and length data as blobs.
    /// </summary>
    private const string OrtakDersEkleSql = """
        INSERT INTO OrtakDersler (
            ProgramNo, No, KayitNo, DersNo, HaftalikDersSaati, DevamliMi, KesinlikleBolunmesin, YerlesmisSaat,
            SinifSayisi, OgretmenSayisi, DerslikSayisi, SerbestSayisi,
            SiraliDerslikMi, SinifKisiti, SecmeliGrupId, SecmeliGun, SecmeliSaat,
            BirlesikSinifKullan, BirlesikOgretmenKullan, BirlesikSinifAdi, BirlesikOgretmenAdi,
            YerlesmeBicimiJson, SinifNolariJson, OgretmenNolariJson,
            BagliDersNolariJson, DerslikNolariJson,
            GunlukIlkSaatJson, GunlukSonSaatJson, GunlukYerlesenJson,
            BlokGunBlob, BlokBaslangicSaatBlob, BlokUzunlukBlob,
            HareketliBlob, KapaliBlob
        ) VALUES (
            @ProgramNo, @No, @KayitNo, @DersNo, @HaftalikDersSaati, @DevamliMi, @KesinlikleBolunmesin, @YerlesmisSaat,
            @SinifSayisi, @OgretmenSayisi, @DerslikSayisi, @SerbestSayisi,
            @SiraliDerslikMi, @SinifKisiti, @SecmeliGrupId, @SecmeliGun, @SecmeliSaat,
            @BirlesikSinifKullan, @BirlesikOgretmenKullan, @BirlesikSinifAdi, @BirlesikOgretmenAdi,
            @YerlesmeBicimiJson, @SinifNolariJson, @OgretmenNolariJson,
            @BagliDersNolariJson, @DerslikNolariJson,
            @GunlukIlkSaatJson, @GunlukSonSaatJson, @GunlukYerlesenJson,
            @BlokGunBlob, @BlokBaslangicSaatBlob, @BlokUzunlukBlob,
            @HareketliBlob, @KapaliBlob
        )
        """;

    /// <summary>
    /// Insert for one duty-place row. Its daily need, task count, assigned-lesson count and lesson
    /// spread are kept as JSON arrays.
    /// </summary>
    private const string NobetYeriEkleSql = """
        INSERT INTO NobetYerleri (
            ProgramNo, No, KayitNo, Adi, Bina, BinaNo, KisaAdi,
            GunlukIhtiyacJson, GorevSayilariJson, AtananDersSayilariJson, DersDagilimiJson
        ) VALUES (
            @ProgramNo, @No, @KayitNo, @Adi, @Bina, @BinaNo, @KisaAdi,
            @GunlukIhtiyacJson, @GorevSayilariJson, @AtananDersSayilariJson, @DersDagilimiJson
        )
        """;

    /// <summary>
    /// One cell of the weekly duty grid. The primary key (ProgramNo, Gun, NobetYeriNo, Sira) means
    /// two entries in TumNobetler for the same day, place and order break the save.
    /// </summary>
    private const string NobetEkleSql = """
        INSERT INTO Nobetler (ProgramNo, Gun, NobetYeriNo, Sira, OgretmenNo, Kilitli)
        VALUES (@ProgramNo, @Gun, @NobetYeriNo, @Sira, @OgretmenNo, @Kilitli)
        """;

    /// <summary>
    /// ON CONFLICT DO UPDATE changes the existing programme row instead of removing it, so the
    /// upsert itself never triggers the cascade that would wipe that programme's child rows. Only
    /// the explicit delete in ProgramlariKaydet does that.
    /// </summary>
    private const string ProgramEkleSql = """
        INSERT INTO Programlar (No, KayitNo, Adi, AktifMi, Id, Sifre, OlusturmaTarihi,
                                KurumKodu, Bilgi1, Bilgi2, Bilgi3, Bilgi4)
        VALUES (@No, @KayitNo, @Adi, @AktifMi, @Id, @Sifre, @OlusturmaTarihi,
                @KurumKodu, @Bilgi1, @Bilgi2, @Bilgi3, @Bilgi4)
        ON CONFLICT (No) DO UPDATE SET
            KayitNo = excluded.KayitNo, Adi = excluded.Adi, AktifMi = excluded.AktifMi,
            Id = excluded.Id, Sifre = excluded.Sifre, OlusturmaTarihi = excluded.OlusturmaTarihi,
            KurumKodu = excluded.KurumKodu, Bilgi1 = excluded.Bilgi1, Bilgi2 = excluded.Bilgi2,
            Bilgi3 = excluded.Bilgi3, Bilgi4 = excluded.Bilgi4
        """;

    /// <summary>
    /// Ayarlar has ProgramNo as its primary key, so each programme has at most one settings row.
    /// INSERT OR REPLACE swaps the whole row on every save instead of merging fields.
    /// </summary>
    private const string AyarEkleSql = """
        INSERT OR REPLACE INTO Ayarlar (
            ProgramNo, GunSayisi, SaatSayisi, MaksimumDersDevamliligi, DerslerSiraliDagit,
            MaksimumBaglantiSeviyesi, OkulAdi1, OkulAdi2, OkulAdi3,
            MudurAdi, MudurUnvani, MudurYardimcisiAdi, MudurYardimcisiUnvani,
            Il, Ilce, OgretimYili, Donem,
            BaslangicTarihi, BitisTarihi, BelgeTarihi, UygulamaTarihi, BelgeSayi,
            GunAdlariJson, KisaGunAdlariJson, SaatBaslangicalariJson, SaatBitisleriJson,
            OtomatOpsiyonlariJson, NobetGorevTablosuJson, NobetAyarlariJson,
            DersSaatAyarlariJson, BaskiAyarlariJson
        ) VALUES (
            @ProgramNo, @GunSayisi, @SaatSayisi, @MaksimumDersDevamliligi, @DerslerSiraliDagit,
            @MaksimumBaglantiSeviyesi, @OkulAdi1, @OkulAdi2, @OkulAdi3,
            @MudurAdi, @MudurUnvani, @MudurYardimcisiAdi, @MudurYardimcisiUnvani,
            @Il, @Ilce, @OgretimYili, @Donem,
            @BaslangicTarihi, @BitisTarihi, @BelgeTarihi, @UygulamaTarihi, @BelgeSayi,
            @GunAdlariJson, @KisaGunAdlariJson, @SaatBaslangicalariJson, @SaatBitisleriJson,
            @OtomatOpsiyonlariJson, @NobetGorevTablosuJson, @NobetAyarlariJson,
            @DersSaatAyarlariJson, @BaskiAyarlariJson
        )
        """;

    /// <summary>
    /// Each entry is (table, column, column definition) for a column added after the table was
    /// first created. EksikKolonlariEkle issues ALTER TABLE for the ones a file lacks. Every
    /// definition carries a DEFAULT because SQLite rejects ADD COLUMN with NOT NULL and no non-null
    /// default; existing rows take that default. A new entry can go anywhere in the array, and
    /// entries already present in SemaSql are simply skipped.
    /// </summary>
    private static readonly (string Tablo, string Kolon, string Tanim)[] SonradanEklenenKolonlar =
    {
        ("Ogretmenler", "Telefon", "TEXT NOT NULL DEFAULT ''"),
        ("Ayarlar", "SaatBitisleriJson", "TEXT NOT NULL DEFAULT '[]'"),
        ("Siniflar", "BinaNo", "INTEGER NOT NULL DEFAULT 0"),
        ("NobetYerleri", "BinaNo", "INTEGER NOT NULL DEFAULT 0"),
        ("NobetYerleri", "GunlukIhtiyacJson", "TEXT NOT NULL DEFAULT '[]'"),
        ("Ogretmenler", "NobetMuaf", "INTEGER NOT NULL DEFAULT 0"),
        ("Ogretmenler", "NobetKapaliGunlerJson", "TEXT NOT NULL DEFAULT '[]'"),
        ("Ogretmenler", "NobetKapaliYerlerJson", "TEXT NOT NULL DEFAULT '[]'"),
        ("Ayarlar", "NobetAyarlariJson", "TEXT NOT NULL DEFAULT ''"),
        ("Dersler", "Kategori", "TEXT NOT NULL DEFAULT ''"),
        ("Ayarlar", "DersSaatAyarlariJson", "TEXT NOT NULL DEFAULT ''"),
        ("Siniflar", "Duzey", "INTEGER NOT NULL DEFAULT 0"),
        ("Dersler", "KesinlikleBolunmesin", "INTEGER NOT NULL DEFAULT 0"),
        ("OrtakDersler", "KesinlikleBolunmesin", "INTEGER NOT NULL DEFAULT 0"),
        ("Ogretmenler", "OtomatikIzinGunu", "INTEGER NOT NULL DEFAULT 0"),
        ("Ogretmenler", "OtomatikIzinSaatleri", "INTEGER NOT NULL DEFAULT 0"),
        ("Ayarlar", "Il", "TEXT NOT NULL DEFAULT ''"),
        ("Ayarlar", "Ilce", "TEXT NOT NULL DEFAULT ''"),
        ("Ayarlar", "OgretimYili", "TEXT NOT NULL DEFAULT ''"),
        ("Ayarlar", "Donem", "INTEGER NOT NULL DEFAULT 1"),
        ("Ogretmenler", "EgitselKol", "TEXT NOT NULL DEFAULT ''")
    };

    /// <summary>
    /// Only builds the connection string and opens no file. The first Ac creates the database file,
    /// but not a missing folder, which is why EminOlVeritabaniHazir creates it.
    /// </summary>
    public SqliteDeposu(string dosyaYolu)
    {
        // Kept as given, unresolved, and used again by EminOlVeritabaniHazir to find the folder.
        DosyaYolu = dosyaYolu;
        // ForeignKeys = true turns enforcement on for every connection opened with this string.
        // The cascades and the order of writes inside Kaydet depend on it.
        _baglantiDizesi = new SqliteConnectionStringBuilder
        {
            DataSource = dosyaYolu,
            Mode = SqliteOpenMode.ReadWriteCreate,
            ForeignKeys = true
        }.ToString();
    }

    /// <summary>
    /// Path of the database file as passed to the constructor.
    /// </summary>
    public string DosyaYolu { get; }

    /// <summary>
    /// Must run before Yukle or Kaydet on a new or older file. The order is folder, then tables and
    /// indexes, then added columns; each step is a no-op when already done, so calling it on every
    /// start is harmless.
    /// </summary>
    public void EminOlVeritabaniHazir()
    {
        // For a bare file name such as "veri.db" this returns an empty string, so no folder is
        // created and the file lands in the current directory.
        string klasor = Path.GetDirectoryName(DosyaYolu);
        // A null or empty folder is skipped rather than passed to CreateDirectory, which would
        // throw on it.
        if (!string.IsNullOrEmpty(klasor) && !Directory.Exists(klasor))
            Directory.CreateDirectory(klasor);

        using SqliteConnection baglanti = Ac();
        baglanti.Execute(SemaSql);
        EksikKolonlariEkle(baglanti);
    }

    /// <summary>
    /// For each listed (table, column) pair, reads the table's current column names and adds the
    /// column only when it is absent. A second call therefore adds nothing.
    /// </summary>
    private static void EksikKolonlariEkle(SqliteConnection baglanti)
    {
        foreach (var (tablo, kolon, tanim) in SonradanEklenenKolonlar)
        {
            IEnumerable<string> mevcutKolonlar =
                baglanti.Query<string>("SELECT name FROM pragma_table_info('" + tablo + "')");
            // Compared case-insensitively because SQLite column names are case-insensitive:
            // "telefon" already present counts as Telefon, and adding it again would fail.
            if (!mevcutKolonlar.Contains(kolon, StringComparer.OrdinalIgnoreCase))
                baglanti.Execute($"ALTER TABLE {tablo} ADD COLUMN {kolon} {tanim}");
        }
    }

    /// <summary>
    /// Fills depo with one programme's data, except for Programlar, whose rows are all read. A
    /// programNo with no rows just leaves the per-programme collections empty after Temizle; it is
    /// not an error.
    /// </summary>
    public void Yukle(int programNo, VeriDeposu depo)
    {
        // Cleared first so nothing from a previously loaded programme survives, since every loop
        // below only adds or overwrites keys.
        depo.Temizle();
        using SqliteConnection baglanti = Ac();
        // One anonymous parameter object shared by every per-programme query; @p in each SQL binds
        // to its p property.
        var parametre = new { p = programNo };

        // Every programme is read, not just programNo, because Kaydet removes the Programlar rows
        // missing from depo.ProgramListesi. If depo held only one programme, the others would
        // disappear on the next save.
        foreach (ProgramSatiri satir in baglanti.Query<ProgramSatiri>(
                     "SELECT * FROM Programlar ORDER BY KayitNo"))
        {
            // Converts the row into an OkulProgrami; the dictionary keys below use the converted
            // No.
            OkulProgrami program = SatirEsleyici.Cevir(satir);
            // Keyed by No, so a later row with the same No overwrites an earlier one;
            // Programlar.No is the primary key, which rules that out here.
            depo.TumProgramlar[program.No] = program;
        }

        // QuerySingleOrDefault throws if more than one row matches. The ProgramNo primary key
        // keeps it to at most one.
        AyarSatiri ayar = baglanti.QuerySingleOrDefault<AyarSatiri>(
            "SELECT * FROM Ayarlar WHERE ProgramNo = @p", parametre);
        // With no settings row the Ayarlar object is not replaced and stays as Temizle left it.
        if (ayar != null)
            depo.Ayarlar = SatirEsleyici.Cevir(ayar);

        // Rows are read in KayitNo order and stored by No. The (ProgramNo, No) key guarantees one
        // row per No within a programme.
        foreach (DersSatiri satir in baglanti.Query<DersSatiri>(
                     "SELECT * FROM Dersler WHERE ProgramNo = @p ORDER BY KayitNo", parametre))
        {
            // Converted by the SatirEsleyici overload for DersSatiri, which turns the stored JSON
            // and blob columns back into the lesson's fields.
            Ders ders = SatirEsleyici.Cevir(satir);
            // Stored under its own No, the same key Kaydet later writes back through DersListesi.
            depo.TumDersler[ders.No] = ders;
        }

        // Buildings of this programme, read in KayitNo order.
        foreach (BinaSatiri satir in baglanti.Query<BinaSatiri>(
                     "SELECT * FROM Binalar WHERE ProgramNo = @p ORDER BY KayitNo", parametre))
        {
            // Converted by the SatirEsleyici overload for BinaSatiri.
            Bina bina = SatirEsleyici.Cevir(satir);
            // Stored under its own No.
            depo.TumBinalar[bina.No] = bina;
        }

        // Classes of this programme, read in KayitNo order.
        foreach (SinifSatiri satir in baglanti.Query<SinifSatiri>(
                     "SELECT * FROM Siniflar WHERE ProgramNo = @p ORDER BY KayitNo", parametre))
        {
            // Converted by the SatirEsleyici overload for SinifSatiri, which decodes its JSON and
            // blob columns.
            Sinif sinif = SatirEsleyici.Cevir(satir);
            // Stored under its own No.
            depo.TumSiniflar[sinif.No] = sinif;
        }

        // Classrooms of this programme, read in KayitNo order.
        foreach (DerslikSatiri satir in baglanti.Query<DerslikSatiri>(
                     "SELECT * FROM Derslikler WHERE ProgramNo = @p ORDER BY KayitNo", parametre))
        {
            // Converted by the SatirEsleyici overload for DerslikSatiri.
            Derslik derslik = SatirEsleyici.Cevir(satir);
            // Stored under its own No.
            depo.TumDerslikler[derslik.No] = derslik;
        }

        // Teachers of this programme. SELECT * also returns the columns added later, which
        // OgretmenSatiri is expected to map.
        foreach (OgretmenSatiri satir in baglanti.Query<OgretmenSatiri>(
                     "SELECT * FROM Ogretmenler WHERE ProgramNo = @p ORDER BY KayitNo", parametre))
        {
            // Converted by the SatirEsleyici overload for OgretmenSatiri.
            Ogretmen ogretmen = SatirEsleyici.Cevir(satir);
            // Stored under its own No.
            depo.TumOgretmenler[ogretmen.No] = ogretmen;
        }

        // Shared lessons of this programme, read in KayitNo order.
        foreach (OrtakDersSatiri satir in baglanti.Query<OrtakDersSatiri>(
                     "SELECT * FROM OrtakDersler WHERE ProgramNo = @p ORDER BY KayitNo", parametre))
        {
            // Converted by the SatirEsleyici overload for OrtakDersSatiri, including its number
            // lists and block blobs.
            OrtakDers ortakDers = SatirEsleyici.Cevir(satir);
            // Stored under its own No.
            depo.TumOrtakDersler[ortakDers.No] = ortakDers;
        }

        // Duty places of this programme, read in KayitNo order.
        foreach (NobetYeriSatiri satir in baglanti.Query<NobetYeriSatiri>(
                     "SELECT * FROM NobetYerleri WHERE ProgramNo = @p ORDER BY KayitNo", parametre))
        {
            // Converted by the SatirEsleyici overload for NobetYeriSatiri.
            NobetYeri nobetYeri = SatirEsleyici.Cevir(satir);
            // Stored under its own No.
            depo.TumNobetYerleri[nobetYeri.No] = nobetYeri;
        }

        // The ordering follows the primary key, so TumNobetler comes out grouped by day, then
        // place, then order. It is a list with no key, unlike the dictionaries above.
        foreach (NobetSatiri satir in baglanti.Query<NobetSatiri>(
                     "SELECT * FROM Nobetler WHERE ProgramNo = @p ORDER BY Gun, NobetYeriNo, Sira", parametre))
        {
            // Appended in query order; Temizle runs before, so the list is not expected to hold
            // earlier entries.
            depo.TumNobetler.Add(SatirEsleyici.Cevir(satir));
        }
    }

    /// <summary>
    /// Returns the first row with AktifMi = 1 by KayitNo. With several active rows the lowest
    /// KayitNo wins, and with none the result is null.
    /// </summary>
    public OkulProgrami AktifProgramiBul()
    {
        using SqliteConnection baglanti = Ac();
        // QueryFirstOrDefault returns null rather than throwing when no row matches, which feeds
        // the null branch below.
        ProgramSatiri satir = baglanti.QueryFirstOrDefault<ProgramSatiri>(
            "SELECT * FROM Programlar WHERE AktifMi = 1 ORDER BY KayitNo LIMIT 1");
        // A missing row yields null; otherwise the row is converted into an OkulProgrami.
        return satir == null ? null : SatirEsleyici.Cevir(satir);
    }

    /// <summary>
    /// Reads all programmes in KayitNo order without loading anything else into a VeriDeposu.
    /// </summary>
    public IReadOnlyList<OkulProgrami> ProgramlariListele()
    {
        using SqliteConnection baglanti = Ac();
        // ToList builds the whole list before the using disposes the connection, so callers never
        // enumerate a closed connection. The explicit type arguments select the
        // ProgramSatiri-to-OkulProgrami overload of Cevir.
        return baglanti.Query<ProgramSatiri>("SELECT * FROM Programlar ORDER BY KayitNo")
            .Select<ProgramSatiri, OkulProgrami>(SatirEsleyici.Cevir)
            .ToList();
    }

    /// <summary>
    /// Writes depo back as programme programNo. programNo must appear in depo.ProgramListesi:
    /// otherwise ProgramlariKaydet deletes its row, the first child insert then violates a foreign
    /// key, and the whole save rolls back.
    /// </summary>
    public void Kaydet(int programNo, VeriDeposu depo)
    {
        using SqliteConnection baglanti = Ac();
        using SqliteTransaction islem = baglanti.BeginTransaction();
        // Everything runs in one transaction, so a failure in any table leaves the file exactly as
        // it was before the call.
        try
        {
            // Runs first so the parent Programlar row exists before any child row referencing it
            // is inserted; the foreign keys are checked per statement.
            ProgramlariKaydet(baglanti, islem, depo);
            // Written after the programme rows for the same foreign-key reason.
            AyarlariKaydet(baglanti, islem, programNo, depo);
            // Each TabloyuYenile call deletes only this programme's rows of one table, so the
            // other programmes' rows in that table stay.
            TabloyuYenile(baglanti, islem, "Dersler", programNo, DersEkleSql,
                depo.DersListesi.Select(d => SatirEsleyici.Cevir(d, programNo)));
            // Buildings are rewritten the same way, from BinaListesi.
            TabloyuYenile(baglanti, islem, "Binalar", programNo, BinaEkleSql,
                depo.BinaListesi.Select(b => SatirEsleyici.Cevir(b, programNo)));
            // Classes are rewritten from SinifListesi.
            TabloyuYenile(baglanti, islem, "Siniflar", programNo, SinifEkleSql,
                depo.SinifListesi.Select(s => SatirEsleyici.Cevir(s, programNo)));
            // Classrooms are rewritten from DerslikListesi.
            TabloyuYenile(baglanti, islem, "Derslikler", programNo, DerslikEkleSql,
                depo.DerslikListesi.Select(d => SatirEsleyici.Cevir(d, programNo)));
            // Needs the columns added by EksikKolonlariEkle, see OgretmenEkleSql.
            TabloyuYenile(baglanti, islem, "Ogretmenler", programNo, OgretmenEkleSql,
                depo.OgretmenListesi.Select(o => SatirEsleyici.Cevir(o, programNo)));
            // Shared lessons are rewritten from OrtakDersListesi.
            TabloyuYenile(baglanti, islem, "OrtakDersler", programNo, OrtakDersEkleSql,
                depo.OrtakDersListesi.Select(od => SatirEsleyici.Cevir(od, programNo)));
            // Duty places are rewritten from NobetYeriListesi.
            TabloyuYenile(baglanti, islem, "NobetYerleri", programNo, NobetYeriEkleSql,
                depo.NobetYeriListesi.Select(n => SatirEsleyici.Cevir(n, programNo)));
            // Unlike the entity tables this reads TumNobetler directly, since duty cells have no
            // No key.
            TabloyuYenile(baglanti, islem, "Nobetler", programNo, NobetEkleSql,
                depo.TumNobetler.Select(n => SatirEsleyici.Cevir(n, programNo)));
            // Nothing becomes visible to other connections until this commit succeeds.
            islem.Commit();
        }
        catch
        {
            // Any exception, including a constraint violation partway through, undoes every delete
            // and insert made so far.
            islem.Rollback();
            // A bare throw rethrows with the original stack trace, so callers see the real cause.
            throw;
        }
    }

    /// <summary>
    /// Replaces one table's rows for programNo by deleting them, then inserting satirlar. An empty
    /// sequence leaves that programme with no rows in the table.
    /// </summary>
    private static void TabloyuYenile<T>(IDbConnection baglanti, IDbTransaction islem, string tablo,
        int programNo, string ekleSql, IEnumerable<T> satirlar)
    {
        // The table name is concatenated because SQL parameters cannot name tables. Kaydet passes
        // only fixed table names.
        baglanti.Execute("DELETE FROM " + tablo + " WHERE ProgramNo = @p", new { p = programNo }, islem);
        // Materialises the lazy Select once so Count can be read and the sequence is not
        // enumerated twice.
        IList<T> liste = satirlar as IList<T> ?? satirlar.ToList();
        // Skips the insert when there are no rows, so an empty list just leaves the table cleared
        // for this programme.
        if (liste.Count > 0)
            baglanti.Execute(ekleSql, liste, islem);
    }

    /// <summary>
    /// Brings Programlar in line with depo.ProgramListesi: delete first, then upsert.
    /// </summary>
    private static void ProgramlariKaydet(IDbConnection baglanti, IDbTransaction islem, VeriDeposu depo)
    {
        // Programme rows missing from depo.ProgramListesi are removed and the others are updated
        // in place, so after a save Programlar holds exactly that list. With foreign keys on, the
        // tables declared with ON DELETE CASCADE to Programlar lose the removed programmes' rows
        // as well, while the programmes kept, other than the one being saved, keep theirs; the
        // non-FK tables keep theirs.
        baglanti.Execute("DELETE FROM Programlar WHERE No NOT IN @nolar",
            new { nolar = depo.ProgramListesi.Select(p => p.No).ToList() }, islem);
        // Explicit type arguments choose the OkulProgrami-to-ProgramSatiri overload of Cevir.
        List<ProgramSatiri> satirlar = depo.ProgramListesi
            .Select<OkulProgrami, ProgramSatiri>(SatirEsleyici.Cevir)
            .ToList();
        // With an empty list there is nothing to upsert.
        if (satirlar.Count == 0)
            return;
        // Programlar.No is the primary key, so of two programmes with the same No in
        // depo.ProgramListesi the later one is the row kept.
        baglanti.Execute(ProgramEkleSql, satirlar, islem);
    }

    /// <summary>
    /// Writes the single settings row for programNo, replacing any earlier one.
    /// </summary>
    private static void AyarlariKaydet(IDbConnection baglanti, IDbTransaction islem, int programNo, VeriDeposu depo)
    {
        // Also changes the in-memory settings, so depo.Ayarlar afterwards carries the number it
        // was saved under.
        depo.Ayarlar.ProgramNo = programNo;
        baglanti.Execute(AyarEkleSql, SatirEsleyici.Cevir(depo.Ayarlar, programNo), islem);
    }

    /// <summary>
    /// Opens a new connection on each call; the caller owns it and disposes it through using.
    /// </summary>
    private SqliteConnection Ac()
    {
        // Uses the shared connection string, so each connection gets the same foreign-key setting
        // and open mode.
        var baglanti = new SqliteConnection(_baglantiDizesi);
        // Opening here lets callers start executing or begin a transaction at once; a missing file
        // is created at this point.
        baglanti.Open();
        // Returned already open.
        return baglanti;
    }

    /// <summary>
    /// Static because it acts on the library's connection pool for the whole process, not on this
    /// instance.
    /// </summary>
    public static void BaglantilariSerbestBirak()
    {
        // ClearAllPools closes the connections the pool is still holding, so the database file is
        // no longer kept open by idle pooled connections.
        SqliteConnection.ClearAllPools();
    }

    /// <summary>
    /// Nothing to release: no connection or transaction is kept between calls.
    /// </summary>
    public void Dispose()
    {
    }
}
