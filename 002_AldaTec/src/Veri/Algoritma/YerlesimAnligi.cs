/*
 * Captures the weekly timetable into a serializable object, compares two captures, and writes one
 * back onto the live board. The capture holds the cells each joint lesson occupies, plus the
 * closed and locked (non-movable) hours of every teacher, class and room. Al reads everything from
 * VeriDeposu.Aktif. TemelAl keeps the result in the static field that Temel also serves, and
 * writes it as JSON beside the database file. Karsilastir turns the differences into Fark rows
 * sorted by class and then lesson. GeriYukle clears every placed lesson, re-places the stored
 * cells, resets the flag matrices, and then recomputes the placement counters.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AldaTec.Veri.Algoritma;

/// <summary>
/// Haftalık programın anlık görüntüsü: ortak derslerin yerleşik olduğu hücreler
/// ile öğretmen, sınıf ve dersliklerin kapalı ve kilitli saatleri. Temel anlık
/// diske yazılır (yerlesim-anlik.json); şimdiki programla karşılaştırılabilir
/// ve programa geri yüklenebilir.
/// </summary>
public sealed class YerlesimAnligi
{
    /// <summary>
    /// One row of the preview table. Onceki and Sonraki are ranges formatted by Bicimle, or "—"
    /// when that side has nothing. For closed/locked-hour rows, OrtakDersNo holds a synthetic
    /// negative number rather than a real lesson number.
    /// </summary>
    public sealed record Fark(
        int OrtakDersNo,
        string Sinif,
        string Ders,
        string Ogretmen,
        FarkTuru Tur,
        string Onceki,
        string Sonraki);

    /// <summary>
    /// Only cell counts separate Tasindi from SaatDegisti, so Tasindi also covers the case where
    /// just some of a lesson's cells moved.
    /// </summary>
    public enum FarkTuru
    {
        Tasindi,     // aynı ders, farklı konum
        Eklendi,     // anlıkta yok, şimdi yerleşik
        Kaldirildi,  // anlıkta yerleşikti, şimdi değil
        SaatDegisti, // yerleşik saat sayısı değişti
        Kapatildi,   // o saatler artık kapalı
        Acildi,      // o saatler artık kapalı değil
        Kilitlendi,  // o saatler artık kilitli
        KilitAcildi, // o saatler artık kilitli değil
    }

    /// <summary>
    /// The enum value feeds the synthetic row number: Ogretmen gives −1,000,000 − no, Sinif gives
    /// −2,000,000 − no, and Derslik gives −3,000,000 − no.
    /// </summary>
    private enum VarlikTuru
    {
        Ogretmen,
        Sinif,
        Derslik,
    }

    /// <summary>
    /// The JSON shape comes from HucreJsonCevirici. Record-struct value equality lets cells be used
    /// directly as HashSet members in AyarFarklari.
    /// </summary>
    [JsonConverter(typeof(HucreJsonCevirici))]
    public readonly record struct Hucre(int Gun, int Saat);

    /// <summary>
    /// Set to local time by Al. It plays no part in comparison or restore.
    /// </summary>
    public DateTime Zaman { get; set; }

    /// <summary>Anlığın adı/sebebi.</summary>
    public string Etiket { get; set; } = "";
    /// <summary>
    /// Keyed by joint-lesson number, and Al fills each list in day-then-hour order. A lesson with
    /// no placed cell has no key, so a missing key means "not placed".
    /// </summary>
    public Dictionary<int, List<Hucre>> Hucreler { get; set; } = new();
    /// <summary>
    /// Each Kapali map lists the cells where KapaliMatrisi is true. Each Sabit map lists the cells
    /// where HareketliMatrisi is false. Entities with no such cell are left out.
    /// </summary>
    public Dictionary<int, List<Hucre>> OgretmenKapali { get; set; } = new();
    public Dictionary<int, List<Hucre>> OgretmenSabit { get; set; } = new();
    public Dictionary<int, List<Hucre>> SinifKapali { get; set; } = new();
    public Dictionary<int, List<Hucre>> SinifSabit { get; set; } = new();
    public Dictionary<int, List<Hucre>> DerslikKapali { get; set; } = new();
    public Dictionary<int, List<Hucre>> DerslikSabit { get; set; } = new();

    /// <summary>
    /// Falls back to the application base directory when the database path yields no directory
    /// name.
    /// </summary>
    private static string DosyaYolu
        => Path.Combine(Path.GetDirectoryName(Uygulama.VeritabaniYolu) ?? AppContext.BaseDirectory, "yerlesim-anlik.json");

    public YerlesimAnligi()
    {
    }

    /// <summary>Temel anlık; ilk erişimde diskteki dosyadan okunur.</summary>
    public static YerlesimAnligi? Temel
    {
        get
        {
            // If the file is missing or unreadable, Oku returns null and _temel stays null, so
            // every later access tries the disk again.
            if (_temel == null)
                _temel = Oku();
            return _temel;
        }
    }
    private static YerlesimAnligi? _temel;

    /// <summary>Şimdiki programın anlığını alır, temel olarak saklar ve diske yazar.</summary>
    public static YerlesimAnligi TemelAl(string etiket)
    {
        // The field is assigned before writing, so the in-memory baseline updates even when Yaz
        // silently fails.
        _temel = Al(etiket);
        Yaz(_temel);
        return _temel;
    }

    /// <summary>Şimdiki programın anlığını alır.</summary>
    public static YerlesimAnligi Al(string etiket)
    {
        var anl = new YerlesimAnligi { Zaman = DateTime.Now, Etiket = etiket };
        foreach (var od in VeriDeposu.Aktif.TumOrtakDersler.Values)
        {
            List<Hucre>? h = null;
            // Days and hours are 1-based, running up to GunSayisi and SaatSayisi inclusive.
            for (var g = 1; g <= Sabitler.GunSayisi; g++)
                for (var s = 1; s <= Sabitler.SaatSayisi; s++)
                    if (HucreIslemleri.OrtakDersYerlesikMi(od, g, s))
                        (h ??= []).Add(new Hucre(g, s));
            // Only lessons with at least one placed cell get an entry.
            if (h != null) anl.Hucreler[od.No] = h;
        }
        foreach (var o in VeriDeposu.Aktif.TumOgretmenler.Values)
        {
            // Topla returns null when no cell matches, so entities with nothing closed or locked
            // are not stored.
            var kapali = Topla((g, s) => o.KapaliMatrisi[g, s]);
            var sabit = Topla((g, s) => !o.HareketliMatrisi[g, s]);
            if (kapali != null) anl.OgretmenKapali[o.No] = kapali;
            if (sabit != null) anl.OgretmenSabit[o.No] = sabit;
        }
        foreach (var s in VeriDeposu.Aktif.TumSiniflar.Values)
        {
            var kapali = Topla((g, sa) => s.KapaliMatrisi[g, sa]);
            var sabit = Topla((g, sa) => !s.HareketliMatrisi[g, sa]);
            if (kapali != null) anl.SinifKapali[s.No] = kapali;
            if (sabit != null) anl.SinifSabit[s.No] = sabit;
        }
        foreach (var d in VeriDeposu.Aktif.TumDerslikler.Values)
        {
            var kapali = Topla((g, s) => d.KapaliMatrisi[g, s]);
            var sabit = Topla((g, s) => !d.HareketliMatrisi[g, s]);
            if (kapali != null) anl.DerslikKapali[d.No] = kapali;
            if (sabit != null) anl.DerslikSabit[d.No] = sabit;
        }
        return anl;
    }

    /// <summary>
    /// Scans the grid day by day and hour by hour, allocating the list only on the first match. For
    /// example, a condition true only at (2,3) and (1,5) yields [(1,5),(2,3)]; a condition never
    /// true yields null.
    /// </summary>
    private static List<Hucre>? Topla(Func<int, int, bool> kosul)
    {
        List<Hucre>? list = null;
        for (var g = 1; g <= Sabitler.GunSayisi; g++)
            for (var s = 1; s <= Sabitler.SaatSayisi; s++)
                if (kosul(g, s))
                    (list ??= []).Add(new Hucre(g, s));
        return list;
    }

    /// <summary>Anlık ile şimdiki pano arasındaki farklar — önizleme tablosuna.</summary>
    public static List<Fark> Karsilastir(YerlesimAnligi temel)
        => Karsilastir(temel, Al("şimdi"));

    /// <summary>İki anlık arasındaki farklar. Sınıf, ders ve öğretmen adları
    /// güncel veriden alınır.</summary>
    public static List<Fark> Karsilastir(YerlesimAnligi temel, YerlesimAnligi simdi)
    {
        var farklar = new List<Fark>();
        // The union makes lessons that appear on only one side get compared too.
        var odNolari = new HashSet<int>(temel.Hucreler.Keys);
        odNolari.UnionWith(simdi.Hucreler.Keys);
        foreach (var no in odNolari)
        {
            temel.Hucreler.TryGetValue(no, out var a);
            simdi.Hucreler.TryGetValue(no, out var b);
            // A missing side becomes an empty list, which the count checks below turn into Eklendi
            // or Kaldirildi.
            a ??= []; b ??= [];
            // AyniMi compares position by position. Al produces day-then-hour order, but a
            // snapshot read from disk keeps its file order.
            if (AyniMi(a, b)) continue;
            var od = VeriDeposu.Aktif.OrtakDersIle(no);
            // Lessons that no longer exist in the current data produce no row.
            if (od == null) continue;
            // For example, 3 cells before and 3 different cells now gives Tasindi; 3 before and 2
            // now gives SaatDegisti; 0 before gives Eklendi.
            var tur = a.Count == 0 ? FarkTuru.Eklendi
                : b.Count == 0 ? FarkTuru.Kaldirildi
                : a.Count == b.Count ? FarkTuru.Tasindi
                : FarkTuru.SaatDegisti;
            farklar.Add(new Fark(
                no,
                Adlar(od.SinifNolari, od.SinifSayisi, n => VeriDeposu.Aktif.SinifIle(n)?.Adi),
                VeriDeposu.Aktif.DersIle(od.DersNo)?.Adi ?? "?",
                Adlar(od.OgretmenNolari, od.OgretmenSayisi, n => VeriDeposu.Aktif.OgretmenIle(n)?.AdiSoyadi),
                tur, Bicimle(a), Bicimle(b)));
        }

        // Aynı varlıkta aynı saatte kapatma farkı varsa kilit farkı ayrıca gösterilmez.
        var ogretmenKapali = new HashSet<(int No, int Gun, int Saat)>();
        // The closed-hour passes must run before the lock passes. They fill these sets through
        // topla, and the lock passes read them as haric.
        var sinifKapali = new HashSet<(int No, int Gun, int Saat)>();
        var derslikKapali = new HashSet<(int No, int Gun, int Saat)>();
        AyarFarklari(temel.OgretmenKapali, simdi.OgretmenKapali, no => VeriDeposu.Aktif.OgretmenIle(no)?.AdiSoyadi,
            VarlikTuru.Ogretmen, kapatmaMi: true, farklar, ogretmenKapali);
        AyarFarklari(temel.SinifKapali, simdi.SinifKapali, no => VeriDeposu.Aktif.SinifIle(no)?.Adi,
            VarlikTuru.Sinif, kapatmaMi: true, farklar, sinifKapali);
        AyarFarklari(temel.DerslikKapali, simdi.DerslikKapali, no => VeriDeposu.Aktif.DerslikIle(no)?.Adi,
            VarlikTuru.Derslik, kapatmaMi: true, farklar, derslikKapali);
        AyarFarklari(temel.OgretmenSabit, simdi.OgretmenSabit, no => VeriDeposu.Aktif.OgretmenIle(no)?.AdiSoyadi,
            VarlikTuru.Ogretmen, kapatmaMi: false, farklar, haric: ogretmenKapali);
        AyarFarklari(temel.SinifSabit, simdi.SinifSabit, no => VeriDeposu.Aktif.SinifIle(no)?.Adi,
            VarlikTuru.Sinif, kapatmaMi: false, farklar, haric: sinifKapali);
        AyarFarklari(temel.DerslikSabit, simdi.DerslikSabit, no => VeriDeposu.Aktif.DerslikIle(no)?.Adi,
            VarlikTuru.Derslik, kapatmaMi: false, farklar, haric: derslikKapali);

        // Teacher setting rows carry "—" as Sinif, so they sort together. OrderBy is stable, so
        // ties keep insertion order.
        return farklar.OrderBy(f => f.Sinif, StringComparer.CurrentCulture)
                      .ThenBy(f => f.Ders, StringComparer.CurrentCulture)
                      .ToList();
    }

    /// <summary>
    /// Kapalı ya da kilitli saat tablolarının farklarını satır olarak ekler.
    /// Bulunan farklı hücreler <paramref name="topla"/> kümesine eklenir;
    /// <paramref name="haric"/> kümesindeki hücreler atlanır.
    /// </summary>
    private static void AyarFarklari(
        Dictionary<int, List<Hucre>> temel, Dictionary<int, List<Hucre>> simdi,
        Func<int, string?> adBul, VarlikTuru tur, bool kapatmaMi, List<Fark> farklar,
        HashSet<(int No, int Gun, int Saat)>? topla = null,
        HashSet<(int No, int Gun, int Saat)>? haric = null)
    {
        var nolari = new HashSet<int>(temel.Keys);
        nolari.UnionWith(simdi.Keys);
        foreach (var no in nolari)
        {
            temel.TryGetValue(no, out var a);
            simdi.TryGetValue(no, out var b);
            // The label lands in the Ders column, for example "(derslik kapalı saat)" for a room
            // or "(kilitli saat)" for a teacher lock.
            var ad = (tur == VarlikTuru.Derslik ? "(derslik " : "(")
                + (kapatmaMi ? "kapalı saat)" : "kilitli saat)");
            var onceki = new HashSet<Hucre>(a ?? []);
            var hedef = new HashSet<Hucre>(b ?? []);
            // kapaniyor holds cells present now but not before (newly closed or locked). aciliyor
            // holds cells present before but not now.
            var kapaniyor = hedef.Except(onceki).OrderBy(h => h.Gun).ThenBy(h => h.Saat).ToList();
            var aciliyor = onceki.Except(hedef).OrderBy(h => h.Gun).ThenBy(h => h.Saat).ToList();
            // Cells are recorded before any haric filtering. The closed-hour passes pass no haric,
            // so every changed closed cell is recorded.
            if (topla != null)
            {
                foreach (var h in kapaniyor) topla.Add((no, h.Gun, h.Saat));
                foreach (var h in aciliyor) topla.Add((no, h.Gun, h.Saat));
            }
            if (haric != null)
            {
                kapaniyor.RemoveAll(h => haric.Contains((no, h.Gun, h.Saat)));
                aciliyor.RemoveAll(h => haric.Contains((no, h.Gun, h.Saat)));
            }
            // An entity whose only changes were all excluded produces no row.
            if (kapaniyor.Count == 0 && aciliyor.Count == 0) continue;
            var sahipAdi = adBul(no) ?? "?";
            // One entity can yield two rows: one for hours added and one for hours removed.
            if (kapaniyor.Count > 0)
                farklar.Add(YeniAyarFarki(no, sahipAdi, tur, ad,
                    kapatmaMi ? FarkTuru.Kapatildi : FarkTuru.Kilitlendi, "—", Bicimle(kapaniyor)));
            if (aciliyor.Count > 0)
                farklar.Add(YeniAyarFarki(no, sahipAdi, tur, ad,
                    kapatmaMi ? FarkTuru.Acildi : FarkTuru.KilitAcildi, Bicimle(aciliyor), "—"));
        }
    }

    /// <summary>Bir kapatma/kilit satırı. OrtakDersNo yerine ders numaralarıyla çakışmayan
    /// −(tür+1)×1.000.000−no değerini taşır. Öğretmen adı öğretmen sütununa, sınıf ve
    /// derslik adı sınıf sütununa yazılır.</summary>
    private static Fark YeniAyarFarki(int no, string ad, VarlikTuru tur, string kim, FarkTuru farkTuru, string onceki, string sonraki)
        => new(-((int)tur + 1) * 1_000_000 - no, tur == VarlikTuru.Ogretmen ? "—" : ad, kim, tur == VarlikTuru.Ogretmen ? ad : "—", farkTuru, onceki, sonraki);

    /// <summary>
    /// Returns true only when both lists have the same length and the same cells in the same order.
    /// </summary>
    private static bool AyniMi(List<Hucre> a, List<Hucre> b)
    {
        if (a.Count != b.Count) return false;
        for (var i = 0; i < a.Count; i++)
            if (a[i].Gun != b[i].Gun || a[i].Saat != b[i].Saat) return false;
        return true;
    }

    /// <summary>Anlığı pano üzerine yükler — yerleşik bütün dersler önce temizlenir, sonra
    /// anlıktaki dersler ile kapalı ve kilitli saatler uygulanır. Yerleştirilen hücre sayısını döner.</summary>
    public static int GeriYukle(YerlesimAnligi anlik)
    {
        // Removes every currently placed cell of every joint lesson before anything from the
        // snapshot is applied.
        foreach (var od in VeriDeposu.Aktif.TumOrtakDersler.Values.ToList())
            for (var g = 1; g <= Sabitler.GunSayisi; g++)
                for (var s = 18; s >= 1; s--)
                    if (HucreIslemleri.OrtakDersYerlesikMi(od, g, s))
                        HucreIslemleri.HucreyiTemizle(g, s, od.No);
        var sayac = 0;
        foreach (var (no, hucreler) in anlik.Hucreler)
        {
            // Stored lessons whose number no longer exists are skipped. sayac counts each cell
            // handed to HucreyiYerlestir, so two lessons with 3 and 2 cells return 5.
            if (VeriDeposu.Aktif.OrtakDersIle(no) == null) continue;
            foreach (var h in hucreler.OrderBy(x => x.Gun).ThenBy(x => x.Saat))
            {
                HucreIslemleri.HucreyiYerlestir(h.Gun, h.Saat, no);
                sayac++;
            }
        }
        // Every current teacher is reset, including those absent from the snapshot. Those end with
        // no closed hour and every hour movable.
        foreach (var o in VeriDeposu.Aktif.TumOgretmenler.Values)
        {
            anlik.OgretmenKapali.TryGetValue(o.No, out var ok);
            anlik.OgretmenSabit.TryGetValue(o.No, out var oo);
            AyarlariUygula(o.KapaliMatrisi, o.HareketliMatrisi, ok, oo);
        }
        foreach (var s in VeriDeposu.Aktif.TumSiniflar.Values)
        {
            anlik.SinifKapali.TryGetValue(s.No, out var sk);
            anlik.SinifSabit.TryGetValue(s.No, out var so);
            AyarlariUygula(s.KapaliMatrisi, s.HareketliMatrisi, sk, so);
        }
        foreach (var d in VeriDeposu.Aktif.TumDerslikler.Values)
        {
            anlik.DerslikKapali.TryGetValue(d.No, out var dk);
            anlik.DerslikSabit.TryGetValue(d.No, out var ds);
            AyarlariUygula(d.KapaliMatrisi, d.HareketliMatrisi, dk, ds);
        }
        // Runs once, after all placements and flag changes.
        HucreIslemleri.YerlesimSayaclariniYenidenHesapla();
        return sayac;
    }

    /// <summary>
    /// First resets the whole grid to open and movable, then marks the stored cells. A null list
    /// leaves that matrix in its reset state.
    /// </summary>
    private static void AyarlariUygula(
        bool[,] kapaliMatris, bool[,] hareketliMatris, List<Hucre>? kapali, List<Hucre>? sabit)
    {
        for (var g = 1; g <= Sabitler.GunSayisi; g++)
            for (var s = 1; s <= Sabitler.SaatSayisi; s++)
            { kapaliMatris[g, s] = false; hareketliMatris[g, s] = true; }
        if (kapali != null)
            foreach (var h in kapali) kapaliMatris[h.Gun, h.Saat] = true;
        if (sabit != null)
            foreach (var h in sabit) hareketliMatris[h.Gun, h.Saat] = false;
    }

    /// <summary>
    /// Serialization or write errors are swallowed, so callers cannot tell whether the file was
    /// written.
    /// </summary>
    private static void Yaz(YerlesimAnligi anlik)
    {
        try
        {
            var json = JsonSerializer.Serialize(anlik);
            File.WriteAllText(DosyaYolu, json);
        }
        catch { }
    }

    /// <summary>
    /// A missing file, a read error and invalid JSON all yield null.
    /// </summary>
    private static YerlesimAnligi? Oku()
    {
        try
        {
            if (!File.Exists(DosyaYolu)) return null;
            return JsonSerializer.Deserialize<YerlesimAnligi>(File.ReadAllText(DosyaYolu));
        }
        catch { return null; }
    }

    /// <summary>
    /// Groups cells by day and merges consecutive hours into ranges. With default day names,
    /// [(1,1),(1,2),(1,3),(1,5),(3,2)] becomes "Pzt 1-3,5 · Çar 2".
    /// </summary>
    private static string Bicimle(List<Hucre> hucreler)
    {
        if (hucreler.Count == 0) return "—";
        var parcalar = new List<string>();
        foreach (var grup in hucreler.GroupBy(h => h.Gun).OrderBy(g => g.Key))
        {
            var saatler = grup.Select(h => h.Saat).OrderBy(s => s).ToList();
            var aralik = new List<string>();
            var bas = saatler[0];
            var son = saatler[0];
            // Runs to i == Count so the last open range is flushed: 1,2,3,5 extends 1 to 3, emits
            // "1-3" at 5, then emits "5" on the extra pass.
            for (var i = 1; i <= saatler.Count; i++)
            {
                if (i < saatler.Count && saatler[i] == son + 1) { son = saatler[i]; continue; }
                aralik.Add(bas == son ? $"{bas}" : $"{bas}-{son}");
                if (i < saatler.Count) { bas = saatler[i]; son = saatler[i]; }
            }
            parcalar.Add($"{KisaGunAdi(grup.Key)} {string.Join(",", aralik)}");
        }
        return string.Join(" · ", parcalar);
    }

    // Gün adının kısaltması; ayarlarda ad yoksa varsayılan Türkçe gün adı kullanılır.
    private static string KisaGunAdi(int gun)
    {
        // GunAdlari is indexed by day number directly, so index 0 is not used for a day.
        var dizi = VeriDeposu.Aktif.Ayarlar.GunAdlari;
        var ad = gun < dizi.Length && !string.IsNullOrEmpty(dizi[gun])
            ? dizi[gun]
            : gun switch { 1 => "Pazartesi", 2 => "Salı", 3 => "Çarşamba", 4 => "Perşembe", 5 => "Cuma", 6 => "Cumartesi", 7 => "Pazar", _ => $"{gun}. gün" };
        // Both dotted and dotless uppercase spellings are matched. Any other name is cut to its
        // first three characters, so "Monday" becomes "Mon".
        return ad.Trim().ToUpperInvariant() switch
        {
            "PAZARTESİ" or "PAZARTESI" => "Pzt",
            "SALI" => "Sal",
            "ÇARŞAMBA" or "CARSAMBA" => "Çar",
            "PERŞEMBE" or "PERSEMBE" => "Per",
            "CUMA" => "Cum",
            "CUMARTESİ" or "CUMARTESI" => "Cmt",
            "PAZAR" => "Paz",
            _ => ad.Length <= 3 ? ad : ad[..3],
        };
    }

    /// <summary>1'den <paramref name="sayi"/>'ya kadarki numaraların boş olmayan adlarını virgülle birleştirir; hiç ad yoksa "—".</summary>
    private static string Adlar(int[] nolar, int sayi, Func<int, string?> ad)
    {
        // Reads nolar from index 1 through sayi and skips blank or null names. A negative sayi
        // leaves the loop empty and returns "—".
        var ozellikler = new List<string>(Math.Max(0, sayi));
        for (var i = 1; i <= sayi; i++)
        {
            var deger = ad(nolar[i]);
            if (!string.IsNullOrWhiteSpace(deger)) ozellikler.Add(deger!);
        }
        return ozellikler.Count > 0 ? string.Join(", ", ozellikler) : "—";
    }
}
