/*
 * Keeps approved monthly duty schedules in a SQLite table. NobetDonemi carries one approved month
 * and its rows. NobetDonemDeposu writes it by turning the rows into JSON text and the approval
 * time into invariant text. On reading, it maps the row through the private Satir shape, and Cevir
 * reverses both conversions. Each repository method opens its own connection from the stored
 * connection string and disposes it before returning, so calls share nothing but that string.
 */
using System.Text.Json;
using Dapper;
using Microsoft.Data.Sqlite;

namespace AldaTec.Veri;

/// <summary>
/// Onaylanmış bir aya ait nöbet çizelgesi. Bir kez onaylandığında projedeki
/// öğretmen/yer listesi değişse de o ayın çizelgesi bu kayıttan okunur.
/// <para>Satırlar numaranın yanında öğretmen ve yer adını da saklar.</para>
/// </summary>
public sealed class NobetDonemi
{
    public long No { get; set; }
    public int ProgramNo { get; set; }
    public int Yil { get; set; }
    public int Ay { get; set; }
    public DateTime OnayTarihi { get; set; }
    public string Onaylayan { get; set; } = "";
    public string Memo { get; set; } = "";
    public List<NobetDonemSatiri> Satirlar { get; set; } = new();

    /// <summary>
    /// The title is the year followed by the Turkish month name; a month outside 1–12 gives an
    /// empty name.
    /// </summary>
    public string Baslik => $"{Yil} {AyAdi(Ay)}";
    /// <summary>
    /// Multiplying the year by 100 keeps the month in the last two digits, so keys order by year
    /// and then by month. Year 1, month 12 gives 112.
    /// </summary>
    public int Anahtar => Yil * 100 + Ay;
    /// <summary>
    /// Only rows with a positive teacher number are counted; rows with 0 or a negative number are
    /// skipped.
    /// </summary>
    public int NobetSayisi => Satirlar.Count(s => s.OgretmenNo > 0);

    /// <summary>
    /// Index 0 is an empty placeholder so that month numbers 1–12 index the array directly.
    /// </summary>
    private static readonly string[] AyAdlari = { "", "Ocak", "Şubat", "Mart", "Nisan", "Mayıs", "Haziran",
        "Temmuz", "Ağustos", "Eylül", "Ekim", "Kasım", "Aralık" };
    public static string AyAdi(int ay) => ay is >= 1 and <= 12 ? AyAdlari[ay] : "";
    public static IEnumerable<(int No, string Ad)> Aylar()
    {
        for (var i = 1; i <= 12; i++) yield return (i, AyAdlari[i]);
    }
}

/// <summary>Bir nöbetin öğretmen+yer adıyla saklanan ayna kaydı.</summary>
public sealed class NobetDonemSatiri
{
    public int Gun { get; set; }
    public int NobetYeriNo { get; set; }
    public string YerAdi { get; set; } = "";
    public int OgretmenNo { get; set; }
    public string OgretmenAdi { get; set; } = "";
}

public sealed class NobetDonemDeposu
{
    private readonly string _baglantiDizesi;
    private const string ZamanBicimi = "yyyy-MM-dd HH:mm:ss";

    public NobetDonemDeposu(string dosyaYolu)
    {
        // ReadWriteCreate makes opening a missing path create the database file.
        _baglantiDizesi = new SqliteConnectionStringBuilder { DataSource = dosyaYolu,
            Mode = SqliteOpenMode.ReadWriteCreate }.ToString();
    }

    private SqliteConnection Ac()
    {
        var c = new SqliteConnection(_baglantiDizesi);
        c.Open();
        return c;
    }

    public long Ekle(NobetDonemi d)
    {
        using var c = Ac();
        // The insert and last_insert_rowid must run on the same connection, because that function
        // reports the last insert of its own connection; its value is returned as the new No. The
        // approval time is stored as ZamanBicimi text in the invariant culture, which drops
        // fractional seconds, and all rows are stored as one JSON string.
        return c.ExecuteScalar<long>(@"INSERT INTO NobetDonemleri (ProgramNo, Yil, Ay, OnayTarihi, Onaylayan, Memo, CizelgeJson)
VALUES (@ProgramNo, @Yil, @Ay, @OnayTarihi, @Onaylayan, @Memo, @CizelgeJson);
SELECT last_insert_rowid();",
            new { d.ProgramNo, d.Yil, d.Ay, OnayTarihi = d.OnayTarihi.ToString(ZamanBicimi,
                System.Globalization.CultureInfo.InvariantCulture), d.Onaylayan, d.Memo,
                CizelgeJson = JsonSerializer.Serialize(d.Satirlar) });
    }

    public IReadOnlyList<NobetDonemi> Listele(int programNo, int enFazla = 120)
    {
        using var c = Ac();
        // Results come newest year and month first, with ties broken by the highest No. At most
        // enFazla records are returned, 120 by default.
        return c.Query<Satir>(@"SELECT * FROM NobetDonemleri
WHERE ProgramNo = @programNo
ORDER BY Yil DESC, Ay DESC, No DESC
LIMIT @enFazla", new { programNo, enFazla }).Select(Cevir).ToList();
    }

    public NobetDonemi? Getir(long no)
    {
        using var c = Ac();
        var s = c.QueryFirstOrDefault<Satir>("SELECT * FROM NobetDonemleri WHERE No = @no", new { no });
        return s is null ? null : Cevir(s);
    }

    public bool VarMi(int programNo, int yil, int ay)
    {
        using var c = Ac();
        // Returns true when at least one record exists for that program, year and month. Ekle does
        // not call this itself.
        return c.ExecuteScalar<int>(@"SELECT COUNT(*) FROM NobetDonemleri
WHERE ProgramNo = @programNo AND Yil = @yil AND Ay = @ay", new { programNo, yil, ay }) > 0;
    }

    /// <summary>En son onaylanan ay.</summary>
    public NobetDonemi? SonDonem(int programNo)
    {
        using var c = Ac();
        // Uses the same ordering as Listele, so the single row returned is the latest approved
        // month.
        var s = c.QueryFirstOrDefault<Satir>(@"SELECT * FROM NobetDonemleri
WHERE ProgramNo = @programNo
ORDER BY Yil DESC, Ay DESC, No DESC
LIMIT 1", new { programNo });
        return s is null ? null : Cevir(s);
    }

    public void Sil(long no)
    {
        using var c = Ac();
        // Deleting a No that does not exist affects no rows and raises no error.
        c.Execute("DELETE FROM NobetDonemleri WHERE No = @no", new { no });
    }

    public int Sayi(int programNo)
    {
        using var c = Ac();
        return c.ExecuteScalar<int>("SELECT COUNT(*) FROM NobetDonemleri WHERE ProgramNo = @programNo", new { programNo });
    }

    private static NobetDonemi Cevir(Satir s) => new()
    {
        No = s.No,
        ProgramNo = s.ProgramNo,
        Yil = s.Yil,
        Ay = s.Ay,
        OnayTarihi = DateTime.TryParseExact(s.OnayTarihi, ZamanBicimi,
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var t) ? t : DateTime.MinValue,
        Onaylayan = s.Onaylayan,
        Memo = s.Memo,
        Satirlar = SatirlariOku(s.CizelgeJson),
    };

    private static List<NobetDonemSatiri> SatirlariOku(string json)
    {
        // Blank text, JSON that deserializes to null and malformed JSON all give an empty list, so
        // a record with a damaged schedule still loads, just with no rows.
        if (string.IsNullOrWhiteSpace(json)) return new List<NobetDonemSatiri>();
        try
        { return JsonSerializer.Deserialize<List<NobetDonemSatiri>>(json) ?? new List<NobetDonemSatiri>(); }
        catch (JsonException)
        { return new List<NobetDonemSatiri>(); }
    }

    /// <summary>
    /// Satir mirrors the table columns so Dapper can map SELECT * by name. OnayTarihi and
    /// CizelgeJson stay as raw text until Cevir converts them.
    /// </summary>
    private sealed class Satir
    {
        public long No { get; set; }
        public int ProgramNo { get; set; }
        public int Yil { get; set; }
        public int Ay { get; set; }
        public string OnayTarihi { get; set; } = "";
        public string Onaylayan { get; set; } = "";
        public string Memo { get; set; } = "";
        public string CizelgeJson { get; set; } = "";
    }
}
