/*
 * Builds a day-by-hour board for one teacher, class or room from a placement snapshot, and
 * compares two such boards. Oku fills a grid with the ids of the courses that involve the owner.
 * It then marks closed and fixed hours from the snapshot's per-owner dictionaries and measures
 * runs of consecutive hours with the same course. Karsilastir and DegisenSayisi turn two boards
 * into per-hour states and a count of changed hours. DegisenSahipler gathers candidate owners from
 * changed courses and changed settings, then keeps only those whose boards really differ.
 */
using AldaTec.Veri;
using AldaTec.Veri.Algoritma;

namespace AldaTec.Servisler;

/// <summary>Yerlesim anligindan bir sahibin gun/saat panosunu kurar ve iki anligi karsilastirir.</summary>
public static class AnlikPano
{
    /// <summary>
    /// Read on every access, so course lookups use whichever store is active at call time, not the
    /// snapshots.
    /// </summary>
    private static VeriDeposu D => VeriDeposu.Aktif;

    /// <summary>
    /// The result is 1-based in both dimensions; row 0 and column 0 stay unset, so callers index
    /// from 1 to gunSayisi and saatSayisi.
    /// </summary>
    public static PanoHucresi[,] Oku(YerlesimAnligi anlik, PanoSahibi sahip, int sahipNo, int gunSayisi, int saatSayisi)
    {
        // Holds one course id per hour, with 0 meaning an empty hour; if two of the owner's
        // courses claim the same hour, the one enumerated later overwrites it.
        var izgara = new int[gunSayisi + 1, saatSayisi + 1];
        foreach (var (denemeId, hucreler) in anlik.Hucreler)
        {
            // Courses missing from the active store, or not involving this owner, are skipped.
            if (D.OrtakDersIle(denemeId) is not OrtakDers c || !SahibinMi(c, sahip, sahipNo))
            {
                continue;
            }

            foreach (var h in hucreler)
            {
                // Cells outside the board's day and hour range are dropped instead of throwing.
                if (h.Gun >= 1 && h.Gun <= gunSayisi && h.Saat >= 1 && h.Saat <= saatSayisi)
                {
                    izgara[h.Gun, h.Saat] = denemeId;
                }
            }
        }

        var sabitler = HucreKumesi(anlik, sahip, sahipNo, sabit: true);
        var kapaliKumesi = HucreKumesi(anlik, sahip, sahipNo, sabit: false);

        var sonuc = new PanoHucresi[gunSayisi + 1, saatSayisi + 1];
        for (var g = 1; g <= gunSayisi; g++)
        {
            for (var s = 1; s <= saatSayisi; s++)
            {
                var id = izgara[g, s];
                // A run starts on the first hour of the day or where the id differs from the
                // previous hour.
                var baslar = id != 0 && (s == 1 || izgara[g, s - 1] != id);
                var blok = 1;
                // Only the starting cell gets the run length; the other cells of the run keep
                // BlokUzunlugu 1 and BlokBaslangici false.
                if (baslar)
                {
                    // For a day row [7,7,7,0,3], hour 1 gets length 3, hours 2 and 3 get 1, hour 4
                    // is empty and hour 5 gets length 1.
                    while (s + blok <= saatSayisi && izgara[g, s + blok] == id)
                    {
                        blok++;
                    }
                }

                // An hour counts as movable unless it is in the owner's fixed set, whether or not
                // a course sits there.
                sonuc[g, s] = new PanoHucresi(
                    Gun: g,
                    Saat: s,
                    OrtakDersNo: id,
                    Kapali: kapaliKumesi.Contains((g, s)),
                    Hareketli: !sabitler.Contains((g, s)),
                    BlokBaslangici: baslar,
                    BlokUzunlugu: baslar ? blok : 1);
            }
        }

        return sonuc;
    }

    /// <summary>
    /// Any value other than teacher or class is treated as a room.
    /// </summary>
    private static bool SahibinMi(OrtakDers c, PanoSahibi sahip, int sahipNo) => sahip switch
    {
        PanoSahibi.Ogretmen => Listede(c.OgretmenNolari, c.OgretmenSayisi, sahipNo),
        PanoSahibi.Sinif => Listede(c.SinifNolari, c.SinifSayisi, sahipNo),
        _ => Listede(c.DerslikNolari, c.DerslikSayisi, sahipNo),
    };

    /// <summary>
    /// Scans from index 1 to sayi, so index 0 is ignored and sayi must not exceed the array's last
    /// index.
    /// </summary>
    private static bool Listede(int[] dizi, int sayi, int no)
    {
        for (var i = 1; i <= sayi; i++)
        {
            if (dizi[i] == no)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Flattens the owner's closed or fixed entries into (day, hour) pairs; an owner with no entry
    /// yields an empty set.
    /// </summary>
    private static HashSet<(int Gun, int Saat)> HucreKumesi(YerlesimAnligi anlik, PanoSahibi sahip, int sahipNo, bool sabit)
    {
        var sozluk = sahip switch
        {
            PanoSahibi.Ogretmen => sabit ? anlik.OgretmenSabit : anlik.OgretmenKapali,
            PanoSahibi.Sinif => sabit ? anlik.SinifSabit : anlik.SinifKapali,
            _ => sabit ? anlik.DerslikSabit : anlik.DerslikKapali,
        };

        var kume = new HashSet<(int Gun, int Saat)>();
        if (sozluk.TryGetValue(sahipNo, out var hucreler))
        {
            foreach (var h in hucreler)
            {
                kume.Add((h.Gun, h.Saat));
            }
        }

        return kume;
    }

    /// <summary>Iki pano arasindaki fark: saat basina Ayni / Farkli / AyarDegisti.</summary>
    public static Durum[,] Karsilastir(PanoHucresi[,] eski, PanoHucresi[,] yeni, int gunSayisi, int saatSayisi)
    {
        var sonuc = new Durum[gunSayisi + 1, saatSayisi + 1];
        for (var g = 1; g <= gunSayisi; g++)
        {
            for (var s = 1; s <= saatSayisi; s++)
            {
                var e = eski[g, s];
                var y = yeni[g, s];
                // A change of course wins over a setting change, so an hour whose course and
                // closed flag both changed is Farkli.
                sonuc[g, s] = e.OrtakDersNo != y.OrtakDersNo
                    ? Durum.Farkli
                    : e.Kapali != y.Kapali || e.Hareketli != y.Hareketli
                        ? Durum.AyarDegisti
                        : Durum.Ayni;
            }
        }

        return sonuc;
    }

    /// <summary>
    /// Counts both Farkli and AyarDegisti hours.
    /// </summary>
    public static int DegisenSayisi(Durum[,] durumlar, int gunSayisi, int saatSayisi)
    {
        var sayi = 0;
        for (var g = 1; g <= gunSayisi; g++)
        {
            for (var s = 1; s <= saatSayisi; s++)
            {
                if (durumlar[g, s] != Durum.Ayni)
                {
                    sayi++;
                }
            }
        }

        return sayi;
    }

    /// <summary>
    /// Yeniden yerlestirmede degisen sahipleri cikarir: saatine ya da ayarina dokunulan
    /// her ortak dersin butun derslik, sinif ve ogretmeni "degisen" sayilir; ayni sekilde
    /// ayari degisen sahipler de listeye katilir. Panosunda degisen hucre kalmayanlar atilir.
    /// </summary>
    public static List<DegisenSahip> DegisenSahipler(YerlesimAnligi eski, YerlesimAnligi yeni, PanoSahibi sahip, int gunSayisi, int saatSayisi)
    {
        var degistiren = new HashSet<int>();
        // The union catches courses placed in only one snapshot; the missing side comes back null
        // and compares as an empty list.
        var denemeIdleri = new HashSet<int>(eski.Hucreler.Keys);
        denemeIdleri.UnionWith(yeni.Hucreler.Keys);
        foreach (var denemeId in denemeIdleri)
        {
            eski.Hucreler.TryGetValue(denemeId, out var eskiHucreler);
            yeni.Hucreler.TryGetValue(denemeId, out var yeniHucreler);
            if (!AyniHucreler(eskiHucreler, yeniHucreler))
            {
                degistiren.Add(denemeId);
            }
        }

        var sahipler = new HashSet<int>();
        foreach (var denemeId in degistiren)
        {
            // A changed course that is absent from the active store adds no owners.
            if (D.OrtakDersIle(denemeId) is not OrtakDers c)
            {
                continue;
            }

            foreach (var no in SahipNolari(c, sahip))
            {
                sahipler.Add(no);
            }
        }

        // The same owner can arrive here and from courses, or twice from AyarDegisenler; the set
        // removes duplicates.
        foreach (var no in AyarDegisenler(eski, yeni, sahip))
        {
            sahipler.Add(no);
        }

        var sonuc = new List<DegisenSahip>();
        foreach (var no in sahipler)
        {
            // Candidates are confirmed by comparing full boards, so an owner whose changed cells
            // all fall outside the day and hour range gets zero and is dropped.
            var durumlar = Karsilastir(
                Oku(eski, sahip, no, gunSayisi, saatSayisi),
                Oku(yeni, sahip, no, gunSayisi, saatSayisi),
                gunSayisi,
                saatSayisi);
            var sayi = DegisenSayisi(durumlar, gunSayisi, saatSayisi);
            if (sayi == 0)
            {
                continue;
            }

            sonuc.Add(new DegisenSahip(sahip, no, PanoIslemleri.SahipAdi(sahip, no), sayi));
        }

        // Owners with the most changed hours come first, and ties are ordered by name using the
        // current culture.
        return [.. sonuc.OrderByDescending(x => x.DegisenHucre).ThenBy(x => x.Ad, StringComparer.CurrentCulture)];
    }

    private static IEnumerable<int> SahipNolari(OrtakDers c, PanoSahibi sahip) => sahip switch
    {
        PanoSahibi.Ogretmen => Olustur(c.OgretmenNolari, c.OgretmenSayisi),
        PanoSahibi.Sinif => Olustur(c.SinifNolari, c.SinifSayisi),
        _ => Olustur(c.DerslikNolari, c.DerslikSayisi),
    };

    /// <summary>
    /// Lazily yields entries 1 through sayi, matching the 1-based lists that Listede reads.
    /// </summary>
    private static IEnumerable<int> Olustur(int[] dizi, int sayi)
    {
        for (var i = 1; i <= sayi; i++)
        {
            yield return dizi[i];
        }
    }

    private static IEnumerable<int> AyarDegisenler(YerlesimAnligi eski, YerlesimAnligi yeni, PanoSahibi sahip)
    {
        // Closed cells are checked first and fixed cells second, so one owner can be yielded
        // twice.
        foreach (var sabit in new[] { false, true })
        {
            var eskiSozluk = Sozluk(eski, sahip, sabit);
            var yeniSozluk = Sozluk(yeni, sahip, sabit);
            var noKumesi = new HashSet<int>(eskiSozluk.Keys);
            noKumesi.UnionWith(yeniSozluk.Keys);
            foreach (var no in noKumesi)
            {
                eskiSozluk.TryGetValue(no, out var eskiHucreler);
                yeniSozluk.TryGetValue(no, out var yeniHucreler);
                if (!AyniHucreler(eskiHucreler, yeniHucreler))
                {
                    yield return no;
                }
            }
        }
    }

    private static Dictionary<int, List<YerlesimAnligi.Hucre>> Sozluk(YerlesimAnligi anlik, PanoSahibi sahip, bool sabit) => sahip switch
    {
        PanoSahibi.Ogretmen => sabit ? anlik.OgretmenSabit : anlik.OgretmenKapali,
        PanoSahibi.Sinif => sabit ? anlik.SinifSabit : anlik.SinifKapali,
        _ => sabit ? anlik.DerslikSabit : anlik.DerslikKapali,
    };

    /// <summary>
    /// Treats null as empty, compares counts, then checks each cell of b against a set built from
    /// a, so order is ignored and cell equality is whatever Hucre defines.
    /// </summary>
    private static bool AyniHucreler(List<YerlesimAnligi.Hucre>? a, List<YerlesimAnligi.Hucre>? b)
    {
        var say = a?.Count ?? 0;
        if (say != (b?.Count ?? 0))
        {
            return false;
        }

        if (say == 0)
        {
            return true;
        }

        var kume = new HashSet<YerlesimAnligi.Hucre>(a!);
        foreach (var h in b!)
        {
            if (!kume.Contains(h))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>Bir hucrenin iki pano arasindaki karsilastirma sonucu.</summary>
    public enum Durum
    {
        Ayni,
        Farkli,
        /// <summary>
        /// The same course sits in the hour, but its closed or movable flag differs.
        /// </summary>
        AyarDegisti,
    }

    /// <summary>Panosu degisen bir sahip ve degisen hucre sayisi.</summary>
    public sealed record DegisenSahip(PanoSahibi Sahip, int SahipNo, string Ad, int DegisenHucre);
}
