/*
 * Writes and reads change-log rows in the SQLite table Gunluk through Dapper. No method here
 * creates that table, so it must already exist. Each method opens its own connection via Ac and
 * disposes it before returning; only the connection string is shared. Timestamps are stored as
 * invariant text in ZamanBicimi and parsed back in Cevir. Dapper maps rows into the private Satir
 * shape, which is then copied into GunlukKaydi.
 */
using System.Globalization;
using Dapper;
using Microsoft.Data.Sqlite;

namespace AldaTec.Veri;

/// <summary>
/// Gunluk tablosu (değişiklik günlüğü). Her çağrı kendi bağlantısını açar ve kapatır.
/// </summary>
public sealed class GunlukDeposu
{
    private readonly string _baglantiDizesi;
    /// <summary>
    /// The format is fixed-width with the largest unit first, so plain text comparison in Buda
    /// follows time order. Fractions of a second are dropped.
    /// </summary>
    private const string ZamanBicimi = "yyyy-MM-dd HH:mm:ss";

    public GunlukDeposu(string dosyaYolu)
    {
        // With ReadWriteCreate, opening a missing file creates it instead of failing.
        _baglantiDizesi = new SqliteConnectionStringBuilder { DataSource = dosyaYolu,
            Mode = SqliteOpenMode.ReadWriteCreate }.ToString();
    }

    private SqliteConnection Ac()
    {
        var c = new SqliteConnection(_baglantiDizesi);
        c.Open();
        return c;
    }

    public long Ekle(GunlukKaydi k)
    {
        using var c = Ac();
        // The INSERT and last_insert_rowid() run in one batch on the same connection. The new row
        // id is therefore written back into k.No, which mutates the caller's object, and is also
        // returned.
        k.No = c.ExecuteScalar<long>(@"INSERT INTO Gunluk (ProgramNo, Zaman, Kaynak, Ozet, DegisiklikSayisi, Memo, OncekiJson, FarkJson)
VALUES (@ProgramNo, @Zaman, @Kaynak, @Ozet, @DegisiklikSayisi, @Memo, @OncekiJson, @FarkJson);
SELECT last_insert_rowid();",
            new { k.ProgramNo, Zaman = ZamanYaz(k.Zaman), k.Kaynak, k.Ozet, k.DegisiklikSayisi, k.Memo,
                k.OncekiJson, k.FarkJson });
        return k.No;
    }

    /// <summary>En yeni kayıt önce; en fazla <paramref name="enFazla"/> satır.</summary>
    public IReadOnlyList<GunlukKaydi> Listele(int programNo, int enFazla = 500)
    {
        using var c = Ac();
        // No grows with each insert, so ordering by No descending puts the newest entries first.
        return c.Query<Satir>(@"SELECT * FROM Gunluk WHERE ProgramNo = @programNo
ORDER BY No DESC LIMIT @enFazla", new { programNo, enFazla }).Select(Cevir).ToList();
    }

    public GunlukKaydi? Getir(long no)
    {
        using var c = Ac();
        // Returns null when no row has this No.
        var s = c.QueryFirstOrDefault<Satir>("SELECT * FROM Gunluk WHERE No = @no", new { no });
        return s is null ? null : Cevir(s);
    }

    public void MemoYaz(long no, string memo)
    {
        using var c = Ac();
        // If no row matches, nothing is changed and no error is raised.
        c.Execute("UPDATE Gunluk SET Memo = @memo WHERE No = @no", new { no, memo });
    }

    /// <summary><paramref name="gun"/> günden eski kayıtları siler; silinen sayısını döner.</summary>
    public int Buda(int programNo, int gun)
    {
        using var c = Ac();
        // The cutoff is local now minus gun days, compared as text. For example, gun = 30 deletes
        // rows written more than 30 days ago, and gun = 0 deletes everything older than this
        // second.
        return c.Execute("DELETE FROM Gunluk WHERE ProgramNo = @programNo AND Zaman < @sinir",
            new { programNo, sinir = ZamanYaz(DateTime.Now.AddDays(-gun)) });
    }

    /// <summary>Programın günlük kayıtlarının metin olarak kapladığı bayt sayısı.</summary>
    public long Boyut(int programNo)
    {
        using var c = Ac();
        // The CAST to BLOB makes length() count bytes rather than characters. Because length(NULL)
        // is NULL, a row with any NULL among the four columns adds nothing to the total. COALESCE
        // turns an empty result into 0.
        return c.ExecuteScalar<long>(@"SELECT COALESCE(SUM(length(CAST(OncekiJson AS BLOB)) + length(CAST(FarkJson AS BLOB))
    + length(CAST(Ozet AS BLOB)) + length(CAST(Memo AS BLOB))), 0) FROM Gunluk WHERE ProgramNo = @programNo",
            new { programNo });
    }

    private static string ZamanYaz(DateTime t) => t.ToString(ZamanBicimi, CultureInfo.InvariantCulture);

    private static GunlukKaydi Cevir(Satir s) => new()
    {
        No = s.No,
        ProgramNo = s.ProgramNo,
        Zaman = DateTime.TryParseExact(s.Zaman, ZamanBicimi, CultureInfo.InvariantCulture,
            DateTimeStyles.None, out var t) ? t : DateTime.MinValue,
        Kaynak = s.Kaynak,
        Ozet = s.Ozet,
        DegisiklikSayisi = s.DegisiklikSayisi,
        Memo = s.Memo,
        OncekiJson = s.OncekiJson,
        FarkJson = s.FarkJson,
    };

    private sealed class Satir
    {
        public long No { get; set; }
        public int ProgramNo { get; set; }
        public string Zaman { get; set; } = "";
        public string Kaynak { get; set; } = "";
        public string Ozet { get; set; } = "";
        public int DegisiklikSayisi { get; set; }
        public string Memo { get; set; } = "";
        public string OncekiJson { get; set; } = "";
        public string FarkJson { get; set; } = "";
    }
}
