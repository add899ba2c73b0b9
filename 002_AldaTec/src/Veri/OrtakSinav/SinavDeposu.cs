/*
 * Keeps a school's students, exam halls, exams and each exam's prepared data (class-course pairs,
 * participants, chosen halls, seating) in a SQLite file, using Dapper for every query. Each public
 * method opens its own connection through Ac and disposes it before returning, so nothing is
 * shared between calls except the connection string. Private row classes mirror table columns,
 * Cevir turns them into domain objects, and Parametre flattens domain objects back (bools to 0/1,
 * enums to int, lists and rules to JSON text, dates to invariant strings). Deletes that would
 * orphan rows in dependent tables run in one transaction, children first, and the Yaz methods
 * replace an exam's rows by delete-then-insert inside a transaction.
 */
using System.Globalization;
using System.Text.Json;
using Dapper;
using Microsoft.Data.Sqlite;

namespace AldaTec.Veri.OrtakSinav;

public sealed class SinavDeposu
{
    /// <summary>
    /// Built once in the constructor; every Ac call opens a fresh connection from it.
    /// </summary>
    private readonly string _baglantiDizesi;

    /// <summary>Sınav tarih/saat alanları bu biçimde saklanır.</summary>
    private const string TarihBicimi = "yyyy-MM-dd";

    /// <summary>
    /// The backslash makes the colon literal instead of the culture's time separator, so 9:05 is
    /// written as "09:05", which Cevir reads back with "HH:mm".
    /// </summary>
    private const string SaatBicimi = "HH\\:mm";

    /// <summary>
    /// Creation timestamps are stored to the second; text that does not match this pattern reads
    /// back as DateTime.MinValue.
    /// </summary>
    private const string ZamanBicimi = "yyyy-MM-dd HH:mm:ss";

    /// <summary>
    /// Only prepares the connection string; ReadWriteCreate lets SQLite create the file on first
    /// open if it does not exist.
    /// </summary>
    public SinavDeposu(string dosyaYolu)
    {
        var b = new SqliteConnectionStringBuilder
        {
            DataSource = dosyaYolu,
            Mode = SqliteOpenMode.ReadWriteCreate,
        };
        _baglantiDizesi = b.ToString();
    }

    /// <summary>
    /// The returned connection is already open and belongs to the caller, which must dispose it;
    /// every caller here does so with a using declaration.
    /// </summary>
    private SqliteConnection Ac()
    {
        var baglanti = new SqliteConnection(_baglantiDizesi);
        baglanti.Open();
        return baglanti;
    }

    #region Öğrenciler

    /// <summary>Öğrenci ekleme sorgusu; tekli ve toplu eklemede ortaktır.</summary>
    private const string OgrenciEkleSql = """
        INSERT INTO Ogrenciler (ProgramNo, SinifNo, OkulNo, TcNo, Adi, Soyadi, Cinsiyet, AktifMi, SiraNo)
        VALUES (@ProgramNo, @SinifNo, @OkulNo, @TcNo, @Adi, @Soyadi, @Cinsiyet, @AktifMi, @SiraNo)
        """;

    /// <summary>Ogrenciler tablosunun satırı — sütun adlarının aynısı.</summary>
    private sealed class OgrenciSatiri
    {
        /// <summary>
        /// Filled by the database on insert and returned through last_insert_rowid.
        /// </summary>
        public long No { get; set; }
        public int ProgramNo { get; set; }
        public int SinifNo { get; set; }
        public string OkulNo { get; set; } = "";
        public string TcNo { get; set; } = "";
        public string Adi { get; set; } = "";
        public string Soyadi { get; set; } = "";
        public string Cinsiyet { get; set; } = "";
        /// <summary>
        /// Stored as an integer column; Cevir treats any non-zero value as active.
        /// </summary>
        public int AktifMi { get; set; }
        public int SiraNo { get; set; }
    }

    private static Ogrenci Cevir(OgrenciSatiri s) => new()
    {
        No = s.No,
        ProgramNo = s.ProgramNo,
        SinifNo = s.SinifNo,
        OkulNo = s.OkulNo,
        TcNo = s.TcNo,
        Adi = s.Adi,
        Soyadi = s.Soyadi,
        Cinsiyet = s.Cinsiyet,
        AktifMi = s.AktifMi != 0,
        SiraNo = s.SiraNo,
    };

    /// <summary>Ekle/güncelle sorgularının ortak parametreleri.</summary>
    private static object Parametre(Ogrenci o) => new
    {
        o.No,
        o.ProgramNo,
        o.SinifNo,
        o.OkulNo,
        o.TcNo,
        o.Adi,
        o.Soyadi,
        o.Cinsiyet,
        AktifMi = o.AktifMi ? 1 : 0,
        o.SiraNo,
    };

    /// <summary>Bir programın öğrencileri. Sınıf verilirse yalnız o sınıfınkiler.</summary>
    /// <remarks>
    /// Okul no metin kolonu olduğu için <c>CAST(... AS INTEGER)</c> ile sayıya çevrilerek de
    /// sıralanır ("8" ile "21" arasında karşılaştırma metin olarak yapılmasın diye).
    /// </remarks>
    public IReadOnlyList<Ogrenci> OgrencileriListele(int programNo, int sinifNo = 0)
    {
        // Numeric cast first so "8" sorts before "21"; SQLite casts text without a leading number
        // to 0, so values like "A3" and "B1" tie there and fall back to the plain text OkulNo
        // comparison.
        const string OgrenciSiraLimiti = "ORDER BY SinifNo, SiraNo, CAST(OkulNo AS INTEGER), OkulNo, Soyadi, Adi";
        using var b = Ac();
        // A sinifNo of zero or below drops the class filter and returns every class of the
        // program; the unused parameter is still passed.
        var satirlar = b.Query<OgrenciSatiri>($"""
            SELECT * FROM Ogrenciler
            WHERE ProgramNo = @programNo {(sinifNo > 0 ? "AND SinifNo = @sinifNo" : "")}
            {OgrenciSiraLimiti}
            """, new { programNo, sinifNo });
        return satirlar.Select(Cevir).ToList();
    }

    /// <summary>
    /// Verilen sınıfların öğrencileri; sınıf no → o sınıfın öğrencileri (sıra no ve okul no sırasında).
    /// </summary>
    /// <remarks>
    /// Her sınıfı tek tek <see cref="OgrencileriListele"/> ile çağırmak N+1 sorgu doğururdu.
    /// </remarks>
    public Dictionary<int, List<Ogrenci>> SiniflarinOgrencileri(int programNo, IEnumerable<int> sinifNolar)
    {
        // Duplicates are removed before building the IN list, and an empty input returns an empty
        // dictionary without opening a connection.
        var nolar = sinifNolar.Distinct().ToList();
        if (nolar.Count == 0)
            return new();
        using var b = Ac();
        // Dapper expands @nolar into an IN list; GroupBy keeps source order inside each group, so
        // each list keeps the SQL ordering, and a class with no students gets no key at all.
        return b.Query<OgrenciSatiri>("""
            SELECT * FROM Ogrenciler
            WHERE ProgramNo = @programNo AND SinifNo IN @nolar
            ORDER BY SinifNo, SiraNo, CAST(OkulNo AS INTEGER), OkulNo, Soyadi, Adi
            """, new { programNo, nolar })
            .Select(Cevir)
            .GroupBy(o => o.SinifNo)
            .ToDictionary(g => g.Key, g => g.ToList());
    }

    /// <summary>Sınıf no → AKTİF öğrenci sayısı.</summary>
    public Dictionary<int, int> SinifBazliOgrenciSayilari(int programNo)
    {
        using var b = Ac();
        // Rows map to the tuple by column position; inactive students are not counted and a class
        // with only inactive students has no key.
        return b.Query<(int SinifNo, int Sayi)>("""
            SELECT SinifNo, COUNT(*) AS Sayi FROM Ogrenciler
            WHERE ProgramNo = @programNo AND AktifMi = 1
            GROUP BY SinifNo
            """, new { programNo })
            .ToDictionary(x => x.SinifNo, x => x.Sayi);
    }

    /// <summary>Sınıfın öğrencilerini kalıcı olarak siler; sınav katılımı ve yerleşim
    /// kayıtlarındaki satırları da temizleyerek bütünlüğü korur.
    /// Silinen öğrenci sayısını döndürür.</summary>
    public int SinifinOgrencileriniSil(int programNo, int sinifNo)
    {
        using var b = Ac();
        // All deletes share this transaction, so a failure midway leaves every table untouched
        // when the uncommitted transaction is disposed.
        using var tx = b.BeginTransaction();
        // Ids are collected first because the child tables refer to students by OgrenciNo, not by
        // class.
        var nolar = b.Query<long>(
            "SELECT No FROM Ogrenciler WHERE ProgramNo = @programNo AND SinifNo = @sinifNo",
            new { programNo, sinifNo }, tx).ToList();
        if (nolar.Count > 0)
        {
            // Seating and participant rows go before the students they point to, so no child row
            // ever refers to a removed student.
            b.Execute(
                "DELETE FROM SinavYerlesimleri WHERE OgrenciNo IN @nolar",
                new { nolar }, tx);
            b.Execute(
                "DELETE FROM SinavKatilimcilari WHERE OgrenciNo IN @nolar",
                new { nolar }, tx);
            b.Execute(
                "DELETE FROM Ogrenciler WHERE No IN @nolar",
                new { nolar }, tx);
        }
        // Committed even when the class was empty, in which case the method returns 0.
        tx.Commit();
        return nolar.Count;
    }

    /// <summary>
    /// Sınıftaki öğrencilerin boş olmayan okul numaraları; büyük/küçük harf duyarsız küme.
    /// </summary>
    public HashSet<string> SinifinOkulNolari(int programNo, int sinifNo)
    {
        using var b = Ac();
        // Empty numbers are filtered in SQL; the set ignores case, so "a12" and "A12" count as one
        // entry.
        return b.Query<string>("""
            SELECT OkulNo FROM Ogrenciler
            WHERE ProgramNo = @programNo AND SinifNo = @sinifNo AND OkulNo <> ''
            """, new { programNo, sinifNo })
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
    }

    public int OgrenciSayisi(int programNo)
    {
        using var b = Ac();
        // Counts every student of the program, active or not, unlike SinifBazliOgrenciSayilari.
        return b.ExecuteScalar<int>(
            "SELECT COUNT(*) FROM Ogrenciler WHERE ProgramNo = @programNo",
            new { programNo });
    }

    /// <summary>No veritabanınca üretilir.</summary>
    public long OgrenciEkle(Ogrenci o)
    {
        using var b = Ac();
        // The appended SELECT runs on the same connection right after the insert, so
        // last_insert_rowid yields this row's new No; the No in the parameters is ignored by the
        // INSERT.
        return b.ExecuteScalar<long>($"""
            {OgrenciEkleSql}; SELECT last_insert_rowid();
            """, Parametre(o));
    }

    /// <summary>Bir işlemde toplu ekleme — önizlemeyi onaylayan kullanıcının bekletilmemesi için.</summary>
    public int OgrencileriEkle(IEnumerable<Ogrenci> ogrenciler)
    {
        // Parameters are built before a connection is opened; an empty input returns 0 without
        // touching the database.
        var liste = ogrenciler.Select(Parametre).ToList();
        if (liste.Count == 0)
            return 0;
        using var b = Ac();
        // One transaction covers every row, so either all students are inserted or, if any insert
        // fails, the disposed transaction rolls all of them back.
        using var tx = b.BeginTransaction();
        // Dapper bir dizi parametreyle istemi toplu olarak yürütür.
        var sayi = b.Execute(OgrenciEkleSql, liste, tx);
        // Execute sums the affected rows, so inserting 30 students returns 30.
        tx.Commit();
        return sayi;
    }

    /// <summary>
    /// Matches by No and never changes ProgramNo; moving a student to another class is done through
    /// SinifNo.
    /// </summary>
    public void OgrenciGuncelle(Ogrenci o)
    {
        using var b = Ac();
        b.Execute("""
            UPDATE Ogrenciler SET
                SinifNo = @SinifNo, OkulNo = @OkulNo, TcNo = @TcNo,
                Adi = @Adi, Soyadi = @Soyadi, Cinsiyet = @Cinsiyet,
                AktifMi = @AktifMi, SiraNo = @SiraNo
            WHERE No = @No
            """, Parametre(o));
    }

    /// <summary>
    /// Öğrenciyi, yerleşim ve katılımcı kayıtlarıyla birlikte siler; bunlar silinmezse
    /// yetim satırlar kalırdı.
    /// </summary>
    public void OgrenciSil(long no)
    {
        // Children are removed before the student inside one transaction so no seating or
        // participant row is left pointing at a missing student.
        using var b = Ac();
        using var tx = b.BeginTransaction();
        b.Execute("DELETE FROM SinavYerlesimleri WHERE OgrenciNo = @no", new { no }, tx);
        b.Execute("DELETE FROM SinavKatilimcilari WHERE OgrenciNo = @no", new { no }, tx);
        b.Execute("DELETE FROM Ogrenciler WHERE No = @no", new { no }, tx);
        tx.Commit();
    }
    #endregion

    #region Salonlar

    /// <summary>Salonlar tablo satırı — sorgu satırı bununla eşleşir.</summary>
    private sealed class SalonSatiri
    {
        public long No { get; set; }
        public int ProgramNo { get; set; }
        public string Adi { get; set; } = "";
        public string KisaAdi { get; set; } = "";
        public int SiraTipi { get; set; }
        public int SatirSayisi { get; set; }
        public int SutunSayisi { get; set; }
        /// <summary>
        /// JSON array of corridor positions; the "[]" default reads as an empty array.
        /// </summary>
        public string KoridorlarJson { get; set; } = "[]";
        /// <summary>
        /// Stored as an int; Cevir maps any value not defined in the KapiKosesi enum to SagOn.
        /// </summary>
        public int KapiKosesi { get; set; }
        /// <summary>
        /// JSON array of seat strings, written by Parametre from each seat's ToString.
        /// </summary>
        public string DevreDisiJson { get; set; } = "[]";
        public int SiraNo { get; set; }
    }

    /// <summary>
    /// Corridor and disabled-seat lists are parsed leniently, so a damaged JSON column yields empty
    /// lists instead of an exception.
    /// </summary>
    private static Salon Cevir(SalonSatiri s) => new()
    {
        No = s.No,
        ProgramNo = s.ProgramNo,
        Adi = s.Adi,
        KisaAdi = s.KisaAdi,
        SiraTipi = s.SiraTipi,
        SatirSayisi = s.SatirSayisi,
        SutunSayisi = s.SutunSayisi,
        Koridorlar = IntDiziOku(s.KoridorlarJson),
        KapiKosesi = Enum.IsDefined(typeof(KapiKosesi), s.KapiKosesi)
            ? (KapiKosesi)s.KapiKosesi
            : KapiKosesi.SagOn,
        DevreDisi = KoltuklariOku(s.DevreDisiJson),
        SiraNo = s.SiraNo,
    };

    /// <summary>Ekle/güncelle sorgularının ortak parametreleri.</summary>
    private static object Parametre(Salon s) => new
    {
        s.No,
        s.ProgramNo,
        s.Adi,
        s.KisaAdi,
        s.SiraTipi,
        s.SatirSayisi,
        s.SutunSayisi,
        KoridorlarJson = JsonSerializer.Serialize(s.Koridorlar),
        KapiKosesi = (int)s.KapiKosesi,
        DevreDisiJson = JsonSerializer.Serialize(s.DevreDisi.Select(k => k.ToString()).ToArray()),
        s.SiraNo,
    };

    /// <summary>
    /// Null, blank, malformed JSON and the literal "null" all give an empty array; "[3,6]" gives
    /// {3, 6}.
    /// </summary>
    private static int[] IntDiziOku(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return [];
        try
        {
            return JsonSerializer.Deserialize<int[]>(json) ?? [];
        }
        catch (JsonException)
        {
            return [];
        }
    }

    /// <summary>
    /// Malformed JSON gives an empty list, but a single unreadable seat string is only skipped:
    /// ["x", valid] keeps the valid seat.
    /// </summary>
    private static List<KoltukYeri> KoltuklariOku(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return [];
        try
        {
            var metinler = JsonSerializer.Deserialize<string[]>(json) ?? [];
            // Capacity is preset to the string count, the most seats that can be added.
            var koltuklar = new List<KoltukYeri>(metinler.Length);
            foreach (var m in metinler)
                if (KoltukYeri.Coz(m, out var k))
                    koltuklar.Add(k);
            return koltuklar;
        }
        catch (JsonException)
        {
            return [];
        }
    }

    public IReadOnlyList<Salon> SalonlariListele(int programNo)
    {
        using var b = Ac();
        // No breaks ties between halls with the same SiraNo, so the order is stable.
        var satirlar = b.Query<SalonSatiri>(
            "SELECT * FROM Salonlar WHERE ProgramNo = @programNo ORDER BY SiraNo, No",
            new { programNo });
        return satirlar.Select(Cevir).ToList();
    }

    public Salon? SalonGetir(long no)
    {
        using var b = Ac();
        // QueryFirstOrDefault yields null when no row matches, which the method passes on as null.
        var satir = b.QueryFirstOrDefault<SalonSatiri>(
            "SELECT * FROM Salonlar WHERE No = @no", new { no });
        return satir is null ? null : Cevir(satir);
    }

    /// <summary>No veritabanınca üretilir.</summary>
    public long SalonEkle(Salon s)
    {
        using var b = Ac();
        // Returns the new hall's No from last_insert_rowid on the same connection.
        return b.ExecuteScalar<long>("""
            INSERT INTO Salonlar (ProgramNo, Adi, KisaAdi, SiraTipi, SatirSayisi, SutunSayisi,
                                  KoridorlarJson, KapiKosesi, DevreDisiJson, SiraNo)
            VALUES (@ProgramNo, @Adi, @KisaAdi, @SiraTipi, @SatirSayisi, @SutunSayisi,
                    @KoridorlarJson, @KapiKosesi, @DevreDisiJson, @SiraNo);
            SELECT last_insert_rowid();
            """, Parametre(s));
    }

    /// <summary>Bir işlemde toplu ekleme — önizlemeyi onaylayan kullanıcının bekletilmemesi için.</summary>
    public int SalonlariEkle(IEnumerable<Salon> salonlar)
    {
        // Parameters, including JSON text, are built before a connection is opened; an empty input
        // returns 0.
        var liste = salonlar.Select(Parametre).ToList();
        if (liste.Count == 0)
            return 0;
        using var b = Ac();
        using var tx = b.BeginTransaction();
        // A single transaction covers all inserts; the returned count is the sum of affected rows.
        var sayi = b.Execute("""
            INSERT INTO Salonlar (ProgramNo, Adi, KisaAdi, SiraTipi, SatirSayisi, SutunSayisi,
                                  KoridorlarJson, KapiKosesi, DevreDisiJson, SiraNo)
            VALUES (@ProgramNo, @Adi, @KisaAdi, @SiraTipi, @SatirSayisi, @SutunSayisi,
                    @KoridorlarJson, @KapiKosesi, @DevreDisiJson, @SiraNo)
            """, liste, tx);
        tx.Commit();
        return sayi;
    }

    public void SalonGuncelle(Salon s)
    {
        using var b = Ac();
        // Matches by No; ProgramNo is not changed.
        b.Execute("""
            UPDATE Salonlar SET
                Adi = @Adi, KisaAdi = @KisaAdi, SiraTipi = @SiraTipi,
                SatirSayisi = @SatirSayisi, SutunSayisi = @SutunSayisi,
                KoridorlarJson = @KoridorlarJson, KapiKosesi = @KapiKosesi,
                DevreDisiJson = @DevreDisiJson, SiraNo = @SiraNo
            WHERE No = @No
            """, Parametre(s));
    }

    /// <summary>
    /// Salonu, sınavlardaki yerleşim ve salon kayıtlarıyla birlikte siler; bırakılırsa
    /// <c>SinavYerlesimleri</c> / <c>SinavSalonlari</c> yetim satırlar biriktirirdi.
    /// </summary>
    public void SalonSil(long no)
    {
        using var b = Ac();
        using var tx = b.BeginTransaction();
        // Seating rows go first, then the hall's exam selections, then the hall itself, all in one
        // transaction.
        b.Execute("DELETE FROM SinavYerlesimleri WHERE SalonNo = @no", new { no }, tx);
        b.Execute("DELETE FROM SinavSalonlari    WHERE SalonNo = @no", new { no }, tx);
        b.Execute("DELETE FROM Salonlar          WHERE No      = @no", new { no }, tx);
        tx.Commit();
    }

    public int SalonSayisi(int programNo)
    {
        using var b = Ac();
        return b.ExecuteScalar<int>(
            "SELECT COUNT(*) FROM Salonlar WHERE ProgramNo = @programNo",
            new { programNo });
    }
    #endregion

    #region Sınavlar

    /// <summary>Sınavlar tablo satırı — sorgu satırı bununla eşleşir.</summary>
    private sealed class SinavSatiri
    {
        public long No { get; set; }
        public int ProgramNo { get; set; }
        public string Adi { get; set; } = "";
        /// <summary>
        /// Stored as yyyy-MM-dd text; because the pattern is zero-padded, text order equals date
        /// order, which SinavlariListele relies on.
        /// </summary>
        public string Tarih { get; set; } = "";
        public string Saat { get; set; } = "";
        public int Sure { get; set; }
        public int KitapcikSayisi { get; set; }
        /// <summary>
        /// Cevir recognises only Dagitildi; every other stored value reads back as Taslak.
        /// </summary>
        public int Durum { get; set; }
        public int Tohum { get; set; }
        /// <summary>
        /// JSON of SinavKurallari; blank or malformed text reads back as a default rules object.
        /// </summary>
        public string KurallarJson { get; set; } = "";
        public string Aciklama { get; set; } = "";
        /// <summary>
        /// Empty text when the creation time was default; it then reads back as DateTime.MinValue.
        /// </summary>
        public string OlusturmaTarihi { get; set; } = "";
    }

    /// <summary>
    /// Unparseable date or time text becomes the type's default value instead of throwing; a
    /// MinValue creation time equals default, so Parametre writes it back as empty text.
    /// </summary>
    private static Sinav Cevir(SinavSatiri s) => new()
    {
        No = s.No,
        ProgramNo = s.ProgramNo,
        Adi = s.Adi,
        Tarih = DateOnly.TryParseExact(s.Tarih, TarihBicimi, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            ? d
            : default,
        Saat = TimeOnly.TryParseExact(s.Saat, "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var t)
            ? t
            : default,
        Sure = s.Sure,
        KitapcikSayisi = s.KitapcikSayisi,
        Durum = s.Durum == (int)SinavDurumu.Dagitildi ? SinavDurumu.Dagitildi : SinavDurumu.Taslak,
        Tohum = s.Tohum,
        Kurallar = KurallariOku(s.KurallarJson),
        Aciklama = s.Aciklama,
        OlusturmaTarihi = DateTime.TryParseExact(s.OlusturmaTarihi, ZamanBicimi, CultureInfo.InvariantCulture, DateTimeStyles.None, out var z)
            ? z
            : DateTime.MinValue,
    };

    /// <summary>
    /// Blank, malformed or "null" JSON all fall back to a freshly constructed SinavKurallari.
    /// </summary>
    private static SinavKurallari KurallariOku(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return new SinavKurallari();
        try
        {
            return JsonSerializer.Deserialize<SinavKurallari>(json) ?? new SinavKurallari();
        }
        catch (JsonException)
        {
            return new SinavKurallari();
        }
    }

    /// <summary>Ekle/güncelle sorgularının ortak parametreleri.</summary>
    private static object Parametre(Sinav s) => new
    {
        s.No,
        s.ProgramNo,
        s.Adi,
        Tarih = s.Tarih.ToString(TarihBicimi, CultureInfo.InvariantCulture),
        Saat = s.Saat.ToString(SaatBicimi, CultureInfo.InvariantCulture),
        s.Sure,
        s.KitapcikSayisi,
        Durum = (int)s.Durum,
        s.Tohum,
        KurallarJson = JsonSerializer.Serialize(s.Kurallar),
        s.Aciklama,
        OlusturmaTarihi = s.OlusturmaTarihi == default
            ? ""
            : s.OlusturmaTarihi.ToString(ZamanBicimi, CultureInfo.InvariantCulture),
    };

    public IReadOnlyList<Sinav> SinavlariListele(int programNo)
    {
        using var b = Ac();
        // Zero-padded date and time text sorts chronologically, so the newest exam comes first; No
        // DESC breaks ties between exams at the same moment.
        var satirlar = b.Query<SinavSatiri>(
            """
            SELECT * FROM Sinavlar WHERE ProgramNo = @programNo
            ORDER BY Tarih DESC, Saat DESC, No DESC
            """,
            new { programNo });
        return satirlar.Select(Cevir).ToList();
    }

    public Sinav? SinavGetir(long no)
    {
        using var b = Ac();
        // Returns null when no exam has this No.
        var satir = b.QueryFirstOrDefault<SinavSatiri>(
            "SELECT * FROM Sinavlar WHERE No = @no", new { no });
        return satir is null ? null : Cevir(satir);
    }

    /// <summary>No veritabanınca üretilir.</summary>
    public long SinavEkle(Sinav s)
    {
        using var b = Ac();
        // OlusturmaTarihi is written only here; a default value is stored as empty text.
        return b.ExecuteScalar<long>("""
            INSERT INTO Sinavlar (ProgramNo, Adi, Tarih, Saat, Sure, KitapcikSayisi,
                                  Durum, Tohum, KurallarJson, Aciklama, OlusturmaTarihi)
            VALUES (@ProgramNo, @Adi, @Tarih, @Saat, @Sure, @KitapcikSayisi,
                    @Durum, @Tohum, @KurallarJson, @Aciklama, @OlusturmaTarihi);
            SELECT last_insert_rowid();
            """, Parametre(s));
    }

    public void SinavGuncelle(Sinav s)
    {
        using var b = Ac();
        // ProgramNo and OlusturmaTarihi are left out, so an update never changes an exam's program
        // or creation time.
        b.Execute("""
            UPDATE Sinavlar SET
                Adi = @Adi, Tarih = @Tarih, Saat = @Saat, Sure = @Sure,
                KitapcikSayisi = @KitapcikSayisi, Durum = @Durum, Tohum = @Tohum,
                KurallarJson = @KurallarJson, Aciklama = @Aciklama
            WHERE No = @No
            """, Parametre(s));
    }

    /// <summary>
    /// Sınavı ve hazırlık verisini (yerleşim, katılımcılar, salonlar, sınıf-dersler) birlikte
    /// kaldırır. Hazırlık dört tabloya yazılmıştı; birini silip kalanları bırakmak veritabanını
    /// tutarsız bırakırdı.
    /// </summary>
    public void SinavSil(long no)
    {
        // All four preparation tables are cleared before the exam row, inside one transaction, so
        // a failure keeps everything as it was.
        using var b = Ac();
        using var tx = b.BeginTransaction();
        b.Execute("DELETE FROM SinavYerlesimleri  WHERE SinavNo = @no", new { no }, tx);
        b.Execute("DELETE FROM SinavKatilimcilari WHERE SinavNo = @no", new { no }, tx);
        b.Execute("DELETE FROM SinavSalonlari     WHERE SinavNo = @no", new { no }, tx);
        b.Execute("DELETE FROM SinavSinifDersleri WHERE SinavNo = @no", new { no }, tx);
        b.Execute("DELETE FROM Sinavlar           WHERE No      = @no", new { no }, tx);
        tx.Commit();
    }
    #endregion

    #region Sınavın sınıf-ders yapısı

    /// <summary>Sınava kabul edilen sınıf-ders kesitleri.</summary>
    public IReadOnlyList<SinavSinifDers> SinifDersleriniGetir(long sinavNo)
    {
        using var b = Ac();
        // SELECT * relies on Dapper matching column names to SinavSinifDers property names.
        return b.Query<SinavSinifDers>(
            "SELECT * FROM SinavSinifDersleri WHERE SinavNo = @sinavNo ORDER BY SinifNo, DersNo",
            new { sinavNo }).ToList();
    }

    /// <summary>Tümünü değiştirir.</summary>
    public void SinifDersleriniYaz(long sinavNo, IEnumerable<SinavSinifDers> kayitlar)
    {
        // The delete runs even for an empty input, so passing no records clears the exam's
        // class-course pairs.
        var liste = kayitlar.ToList();
        using var b = Ac();
        using var tx = b.BeginTransaction();
        // Rows are removed by the sinavNo argument; inserted rows carry the SinavNo of each
        // record.
        b.Execute("DELETE FROM SinavSinifDersleri WHERE SinavNo = @sinavNo", new { sinavNo }, tx);
        if (liste.Count > 0)
            b.Execute("""
                INSERT INTO SinavSinifDersleri (SinavNo, SinifNo, DersNo)
                VALUES (@SinavNo, @SinifNo, @DersNo)
                """, liste, tx);
        tx.Commit();
    }
    #endregion

    #region Katılımcılar

    /// <summary>Sınavın tüm katılımcı kayıtları, hariç tutulanlar dahil.</summary>
    public IReadOnlyList<SinavKatilimci> KatilimcilariGetir(long sinavNo)
    {
        using var b = Ac();
        return b.Query<SinavKatilimci>(
            "SELECT * FROM SinavKatilimcilari WHERE SinavNo = @sinavNo",
            new { sinavNo }).ToList();
    }

    /// <summary>Tümünü değiştirir (katılımcı üretimi baştan hesaplanır).</summary>
    public void KatilimcilariYaz(long sinavNo, IEnumerable<SinavKatilimci> kayitlar)
    {
        // HaricMi is stored as 0/1; the list is built before the connection opens, so a failing
        // enumeration leaves the table untouched.
        var liste = kayitlar
            .Select(k => new { k.SinavNo, k.OgrenciNo, k.DersNo, HaricMi = k.HaricMi ? 1 : 0 })
            .ToList();
        using var b = Ac();
        using var tx = b.BeginTransaction();
        // Every participant row of the exam is removed first, so an empty input leaves the exam
        // with no participants.
        b.Execute("DELETE FROM SinavKatilimcilari WHERE SinavNo = @sinavNo", new { sinavNo }, tx);
        if (liste.Count > 0)
            b.Execute("""
                INSERT INTO SinavKatilimcilari (SinavNo, OgrenciNo, DersNo, HaricMi)
                VALUES (@SinavNo, @OgrenciNo, @DersNo, @HaricMi)
                """, liste, tx);
        tx.Commit();
    }

    /// <summary>Sınava girecek (hariç tutulmamış) öğrencilerin numaraları.</summary>
    public HashSet<long> GirecekOgrenciNolari(long sinavNo)
    {
        using var b = Ac();
        // Only rows with HaricMi 0 count; a student listed for several DersNo values appears once
        // in the set.
        return b.Query<long>(
            """
            SELECT OgrenciNo FROM SinavKatilimcilari
            WHERE SinavNo = @sinavNo AND HaricMi = 0
            """, new { sinavNo }).ToHashSet();
    }
    #endregion

    #region Sınavın salonları

    /// <summary>Sınav için seçilen salonlar, sıra no sırasında.</summary>
    public IReadOnlyList<SinavSalon> SalonlariGetir(long sinavNo)
    {
        using var b = Ac();
        // SalonNo breaks ties between halls with the same SiraNo.
        return b.Query<SinavSalon>(
            "SELECT * FROM SinavSalonlari WHERE SinavNo = @sinavNo ORDER BY SiraNo, SalonNo",
            new { sinavNo }).ToList();
    }

    /// <summary>Tümünü değiştirir (seçim baştan yazılır).</summary>
    public void SalonlariYaz(long sinavNo, IEnumerable<SinavSalon> kayitlar)
    {
        var liste = kayitlar.ToList();
        using var b = Ac();
        using var tx = b.BeginTransaction();
        // Clearing before inserting means an empty input removes every hall selection for the
        // exam.
        b.Execute("DELETE FROM SinavSalonlari WHERE SinavNo = @sinavNo", new { sinavNo }, tx);
        if (liste.Count > 0)
            b.Execute("""
                INSERT INTO SinavSalonlari (SinavNo, SalonNo, GozetmenNo, SiraNo)
                VALUES (@SinavNo, @SalonNo, @GozetmenNo, @SiraNo)
                """, liste, tx);
        tx.Commit();
    }
    #endregion

    #region Yerleşim

    /// <summary>Sınavın yerleşimi; salon verilirse yalnız o salonunki.</summary>
    public IReadOnlyList<SinavYerlesim> YerlesimleriGetir(long sinavNo, long salonNo = 0)
    {
        using var b = Ac();
        // A salonNo of zero or below drops the hall filter; rows come ordered by hall, then row,
        // column and seat.
        return b.Query<SinavYerlesim>($"""
            SELECT * FROM SinavYerlesimleri
            WHERE SinavNo = @sinavNo {(salonNo > 0 ? "AND SalonNo = @salonNo" : "")}
            ORDER BY SalonNo, Satir, Sutun, Koltuk
            """, new { sinavNo, salonNo }).ToList();
    }

    /// <summary>Tüm yerleşimi değiştirir.</summary>
    public void YerlesimleriYaz(long sinavNo, IEnumerable<SinavYerlesim> kayitlar)
    {
        var liste = kayitlar.ToList();
        using var b = Ac();
        using var tx = b.BeginTransaction();
        // The whole seating of the exam is removed first, so an empty input leaves the exam
        // unseated.
        b.Execute("DELETE FROM SinavYerlesimleri WHERE SinavNo = @sinavNo", new { sinavNo }, tx);
        if (liste.Count > 0)
            b.Execute("""
                INSERT INTO SinavYerlesimleri (SinavNo, SalonNo, Satir, Sutun, Koltuk, OgrenciNo, Kitapcik)
                VALUES (@SinavNo, @SalonNo, @Satir, @Sutun, @Koltuk, @OgrenciNo, @Kitapcik)
                """, liste, tx);
        tx.Commit();
    }

    public int SinavSayisi(int programNo)
    {
        using var b = Ac();
        // Counts every exam of the program, drafts included.
        return b.ExecuteScalar<int>(
            "SELECT COUNT(*) FROM Sinavlar WHERE ProgramNo = @programNo",
            new { programNo });
    }
    #endregion
}
