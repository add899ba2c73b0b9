/*
 * Tests for shared exam seating. Kur builds one exam with two classes, one hall and a linked
 * lesson, then the tests run the distribution with Dagit, inspect rule breaches with Degerlendir,
 * swap seats with Takas and reset with Temizle. Other tests cover keeping an exclusion across a
 * participant refresh, finding exams that overlap in time, and reading students from a
 * spreadsheet. The spreadsheet test builds its .xlsx in memory with Xlsx, so it needs no file or
 * database.
 */
using System.IO.Compression;
using System.Text;
using AldaTec.Servisler;
using AldaTec.Veri;
using AldaTec.Veri.OrtakSinav;

namespace AldaTec.Tests;

[Collection(nameof(OkulDosyasi))]
public sealed class SinavTestleri
{
    /// <summary>Two classes of six students each sit one exam in a hall of 4 rows x 3 double desks.</summary>
    private static (Sinav Sinav, Salon Salon) Kur(SinavKurallari? kurallar = null, int satirSayisi = 4)
    {
        var a = KayitIslemleri.SinifEkle("9-A");
        var b = KayitIslemleri.SinifEkle("9-B");
        var ders = KayitIslemleri.DersEkle("Matematik", "MAT", 4, "2+2");
        // Students 1–6 go to class a and 7–12 to class b, each with their number as school number.
        SinavIslemleri.OgrencileriEkle(Enumerable.Range(1, 12).Select(i => new Ogrenci
        {
            SinifNo = i <= 6 ? a.No : b.No, OkulNo = i.ToString(), Adi = $"Öğrenci{i}", Soyadi = "Test",
        }));
        // Without rules given, a default SinavKurallari is used.
        var sinav = new Sinav { Adi = "Ortak Matematik", Tarih = new DateOnly(2026, 12, 14), Saat = new TimeOnly(9, 0), Kurallar = kurallar ?? new() };
        sinav.No = SinavIslemleri.SinavEkle(sinav);
        // SiraTipi 2 with 3 columns gives two seats per desk, so the default 4 rows hold 24 seats
        // for the 12 students.
        var salon = new Salon { Adi = "Salon 1", SatirSayisi = satirSayisi, SutunSayisi = 3, SiraTipi = 2 };
        salon.No = SinavIslemleri.SalonEkle(salon);
        SinavIslemleri.SinifDersleriYaz(sinav.No, [new() { SinavNo = sinav.No, SinifNo = a.No, DersNo = ders.No }, new() { SinavNo = sinav.No, SinifNo = b.No, DersNo = ders.No }]);
        SinavIslemleri.SinavSalonlariYaz(sinav.No, [new() { SinavNo = sinav.No, SalonNo = salon.No, SiraNo = 1 }]);
        // After this refresh the exam has the 12 participants that the later tests count.
        SinavIslemleri.KatilimcilariTazele(sinav.No);
        return (sinav, salon);
    }

    [Fact]
    public void Dagit_HerKatilimciyiKuralaUygunOturtur_SinaviDagitildiYapar()
    {
        using var dosya = new OkulDosyasi();
        var (sinav, _) = Kur();

        // A clean result, all 12 students seated once each, no breaches, the Dagitildi state and a
        // nonzero seed are all checked against the stored exam.
        var sonuc = SinavDagitimIslemleri.Dagit(sinav);

        Assert.True(sonuc.Temiz);
        var yerlesimler = SinavIslemleri.Yerlesimler(sinav.No);
        Assert.Equal(12, yerlesimler.Select(y => y.OgrenciNo).Distinct().Count());
        Assert.Empty(SinavDagitimIslemleri.Degerlendir(sinav));
        Assert.Equal(SinavDurumu.Dagitildi, SinavIslemleri.SinavGetir(sinav.No)!.Durum);
        Assert.NotEqual(0, SinavIslemleri.SinavGetir(sinav.No)!.Tohum);
    }

    [Fact]
    public void Takas_VeDegerlendir_IhlaliBulur_Temizle_TaslagaDondurur()
    {
        using var dosya = new OkulDosyasi();
        var (sinav, salon) = Kur(new SinavKurallari { AyniKitapcik = new() });
        SinavDagitimIslemleri.Dagit(sinav);
        var yerlesimler = SinavIslemleri.Yerlesimler(sinav.No);
        var sinifi = SinavIslemleri.Ogrenciler().ToDictionary(o => o.No, o => o.SinifNo);
        // Bring a classmate onto the right seat of an occupied desk.
        var sol = yerlesimler.First(y => y.Koltuk == 1);
        var sag = new KoltukYeri(sol.Satir, sol.Sutun, 2);
        var ayniSiniftan = yerlesimler.First(y => y.OgrenciNo != sol.OgrenciNo && sinifi[y.OgrenciNo] == sinifi[sol.OgrenciNo]);
        Assert.True(SinavDagitimIslemleri.Takas(sinav, salon.No, sag, salon.No, ayniSiniftan.Yer));

        // The pair is compared after sorting because either student may be reported as the
        // neighbour.
        Assert.Contains(SinavDagitimIslemleri.Degerlendir(sinav), i => i.Kriter == "Aynı sınıf" && i.Yon == "yan yana"
            && new[] { i.OgrenciNo, i.KomsuOgrenciNo }.Order().SequenceEqual(new[] { sol.OgrenciNo, ayniSiniftan.OgrenciNo }.Order()));
        // Swapping a seat with itself is refused.
        Assert.False(SinavDagitimIslemleri.Takas(sinav, salon.No, sol.Yer, salon.No, sol.Yer));

        // Clearing removes every placement and returns the exam to draft.
        SinavDagitimIslemleri.Temizle(sinav);
        Assert.Empty(SinavIslemleri.Yerlesimler(sinav.No));
        Assert.Equal(SinavDurumu.Taslak, SinavIslemleri.SinavGetir(sinav.No)!.Durum);
    }

    [Fact]
    public void AyniDuzeyKurali_AyniDuzeydekiSiniflarYanYanaOturunca_Bildirilir()
    {
        using var dosya = new OkulDosyasi();
        // Two rows give 2 × 3 double desks = 12 seats for 12 students, so every desk is full and
        // side-by-side neighbours cannot be avoided.
        var (sinav, _) = Kur(new SinavKurallari { AyniDuzey = new() { Sol = true, Sag = true } }, satirSayisi: 2);

        SinavDagitimIslemleri.Dagit(sinav);

        Assert.Contains(SinavDagitimIslemleri.Degerlendir(sinav), i => i.Kriter == "Aynı düzey" && i.Yon == "yan yana");
    }

    [Fact]
    public void KatilimcilariTazele_HaricTutulaniKorur_CakisanSinavlariBulur()
    {
        using var dosya = new OkulDosyasi();
        var (sinav, _) = Kur();
        var katilimcilar = SinavIslemleri.Katilimcilar(sinav.No).ToList();
        Assert.Equal(12, katilimcilar.Count);
        // The first participant is marked excluded and written back before the refresh.
        katilimcilar[0].HaricMi = true;
        SinavIslemleri.KatilimcilariYaz(sinav.No, katilimcilar);

        var tazelenen = SinavIslemleri.KatilimcilariTazele(sinav.No);

        // The refresh keeps that one exclusion, so 12 − 1 = 11 students remain to be seated.
        Assert.Single(tazelenen, k => k.HaricMi);
        Assert.Equal(11, SinavDagitimIslemleri.DagitimOgrencileri(sinav.No).Count);
        var ust = new Sinav { Adi = "Fizik", Tarih = sinav.Tarih, Saat = new TimeOnly(9, 30) };
        var sonra = new Sinav { Adi = "Kimya", Tarih = sinav.Tarih, Saat = new TimeOnly(9, 40) };
        ust.No = SinavIslemleri.SinavEkle(ust);
        SinavIslemleri.SinavEkle(sonra);
        // The exam at 9:00 overlaps the one at 9:30 but not the one at 9:40 on the same date.
        Assert.Equal(["Fizik"], SinavIslemleri.CakisanSinavlar(sinav).Select(s => s.Adi));
    }

    [Fact]
    public void ExcelOkuyucu_XlsxSayfasiniSatirlaraCozer()
    {
        // A header row, an empty row and two data rows: the empty row is dropped, leaving 3 rows
        // with the first data row at index 1.
        var satirlar = ExcelOkuyucu.Oku(Xlsx(["Okul No", "Adı Soyadı", ""], ["", "", ""], ["12", "Ayşe Yılmaz", ""], ["7", "Can Demir", ""]));

        Assert.Equal(3, satirlar.Count);
        Assert.Equal(["12", "Ayşe Yılmaz"], satirlar[1].Take(2));
        // Bytes that are not a zip archive give an empty result rather than an exception.
        Assert.Empty(ExcelOkuyucu.Oku(Encoding.UTF8.GetBytes("xlsx değil")));
    }

    /// <summary>A minimal .xlsx (Office Open XML) with one sheet of inline strings.</summary>
    private static byte[] Xlsx(params string[][] satirlar)
    {
        // Rows are numbered from 1 and columns lettered from 'A', so the helper covers up to 26
        // columns; empty texts get no cell element at all.
        var sayfa = new StringBuilder("<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>");
        for (var r = 0; r < satirlar.Length; r++)
        {
            sayfa.Append($"<row r=\"{r + 1}\">");
            for (var c = 0; c < satirlar[r].Length; c++)
                if (satirlar[r][c].Length > 0)
                    sayfa.Append($"<c r=\"{(char)('A' + c)}{r + 1}\" t=\"inlineStr\"><is><t>{satirlar[r][c]}</t></is></c>");
            sayfa.Append("</row>");
        }
        sayfa.Append("</sheetData></worksheet>");
        // The package holds the content types, a root relationship to the workbook, a workbook
        // naming one sheet, and its relationship to sheet1.
        var parcalar = new Dictionary<string, string>
        {
            ["[Content_Types].xml"] = "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>",
            ["_rels/.rels"] = "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>",
            ["xl/workbook.xml"] = "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets><sheet name=\"Öğrenciler\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>",
            ["xl/_rels/workbook.xml.rels"] = "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>",
            ["xl/worksheets/sheet1.xml"] = sayfa.ToString(),
        };
        using var akis = new MemoryStream();
        // leaveOpen keeps the memory stream usable after the archive is disposed, which writes the
        // zip's closing directory; ToArray must therefore come after this block.
        // UTF8Encoding(false) writes no byte-order mark.
        using (var zip = new ZipArchive(akis, ZipArchiveMode.Create, leaveOpen: true))
            foreach (var (ad, icerik) in parcalar)
                using (var yazici = new StreamWriter(zip.CreateEntry(ad).Open(), new UTF8Encoding(false)))
                    yazici.Write(icerik);
        return akis.ToArray();
    }
}
