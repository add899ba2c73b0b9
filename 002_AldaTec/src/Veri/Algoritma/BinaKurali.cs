/*
 * Applies a building rule to joint courses: a course has one building only when all of its classes
 * that have a building agree on it, and a teacher's timetable cell maps to the building of the
 * course placed there. GunBinayaUyuyorMu and GecisBosluguVarMi use these mappings to test a
 * candidate day or slot. KuralDisiGecisler lazily lists already placed back-to-back hours that
 * fall in different buildings. Building 0 means none and never counts as a conflict.
 */
#nullable disable
namespace AldaTec.Veri.Algoritma;

public static class BinaKurali
{
    /// <summary>Bina tanımlıysa ve otomat ayarındaki bina kuralı açıksa etkindir.</summary>
    public static bool Etkin => VeriDeposu.Aktif.BinaSayisi > 0 && OtomatAyarlari.Genel(11) == 1;

    /// <summary>Dersin binası — her şubesi aynı binadaysa bina, değilse 0.</summary>
    public static int DersinBinasi(OrtakDers c)
    {
        // Classes are read from index 1 to SinifSayisi, and missing classes or those with BinaNo 0
        // are skipped. So buildings 2, 0, 2 give 2, buildings 2, 3 give 0, and a course with no
        // known building also gives 0.
        var bina = 0;
        for (var k = 1; k <= c.SinifSayisi; k++)
        {
            var s = VeriDeposu.Aktif.SinifIle(c.SinifNolari[k]);
            if (s == null || s.BinaNo == 0) continue;
            if (bina == 0) bina = s.BinaNo;
            else if (bina != s.BinaNo) return 0;
        }
        return bina;
    }

    public static bool TercihGerekliMi(OrtakDers c) => Etkin && DersinBinasi(c) != 0;

    /// <summary>Öğretmenlerin o gün başka binada dersi varsa ortak ders o güne inmesin.</summary>
    public static bool GunBinayaUyuyorMu(OrtakDers c, int gun, int aktifSaat)
    {
        // This does not check Etkin. Only a course with a single building is restricted, and the
        // day is rejected if any hour on it holds another course of one of its teachers in a
        // different building.
        var bina = DersinBinasi(c);
        if (bina == 0) return true;
        for (var t = 1; t <= c.OgretmenSayisi; t++)
        {
            var ogr = VeriDeposu.Aktif.OgretmenIle(c.OgretmenNolari[t]);
            if (ogr == null) continue;
            for (var s = 1; s <= aktifSaat; s++)
            {
                var h = HucredekiBina(ogr, gun, s, c.No);
                if (h != 0 && h != bina) return false;
            }
        }
        return true;
    }

    /// <summary>Konan ders, öğretmenin başka binadaki bir dersine bitişik değilse true.</summary>
    public static bool GecisBosluguVarMi(OrtakDers c, int uzunluk, int gun, int saat, int aktifSaat)
    {
        if (!Etkin) return true;
        var bina = DersinBinasi(c);
        if (bina == 0) return true;
        for (var k = 1; k <= c.OgretmenSayisi; k++)
        {
            var t = VeriDeposu.Aktif.OgretmenIle(c.OgretmenNolari[k]);
            if (t == null) continue;
            // Only the hours just outside the block are checked: with saat 3 and uzunluk 2 these
            // are hours 2 and 5.
            if (BitisikBinaCakisiyorMu(t, gun, saat - 1, bina, c.No, aktifSaat)) return false;
            if (BitisikBinaCakisiyorMu(t, gun, saat + uzunluk, bina, c.No, aktifSaat)) return false;
        }
        return true;
    }

    private static bool BitisikBinaCakisiyorMu(Ogretmen t, int gun, int saat, int bina, int haricOrtakDersNo, int aktifSaat)
    {
        if (saat < 1 || saat > aktifSaat) return false;
        var h = HucredekiBina(t, gun, saat, haricOrtakDersNo);
        return h != 0 && h != bina;
    }

    private static int HucredekiBina(Ogretmen t, int gun, int saat, int haricOrtakDersNo)
    {
        var o = t.OrtakDersNoMatrisi[gun, saat];
        // An empty cell, or the course being tested, counts as no building.
        if (o == 0 || o == haricOrtakDersNo) return 0;
        var d = VeriDeposu.Aktif.OrtakDersIle(o);
        return d == null ? 0 : DersinBinasi(d);
    }

    /// <summary>Kural dışı geçişler; (Ogretmen, Gun, Saat).</summary>
    public static IEnumerable<(Ogretmen Ogretmen, int Gun, int Saat)> KuralDisiGecisler()
    {
        if (!Etkin) yield break;
        // Days and hours are capped by both the settings and the Sabitler limits.
        var aktifGun = Math.Min(VeriDeposu.Aktif.Ayarlar.GunSayisi, Sabitler.GunSayisi);
        var aktifSaat = Math.Min(VeriDeposu.Aktif.Ayarlar.SaatSayisi, Sabitler.SaatSayisi);
        foreach (var t in VeriDeposu.Aktif.OgretmenListesi)
            for (var g = 1; g <= aktifGun; g++)
                for (var s = 1; s < aktifSaat; s++)
                {
                    // s stops one short of aktifSaat so that s + 1 stays in range, and each
                    // yielded hour is the first of the pair.
                    var a = HucredekiBina(t, g, s, 0);
                    var b = HucredekiBina(t, g, s + 1, 0);
                    if (a != 0 && b != 0 && a != b) yield return (t, g, s);
                }
    }
}
