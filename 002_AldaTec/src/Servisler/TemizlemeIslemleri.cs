/*
 * Clears chosen kinds of scheduling data from the active store and returns how many items each
 * operation touched. Teachers, classes and classrooms each carry day-by-hour matrices indexed from
 * 1. Most methods walk every cell and look up the shared lesson number so that elective lessons
 * (nonzero SecmeliGrupId) are left alone, except in SecmelileriTemizle. Removing placements or
 * assignments ends with orphan-cell cleanup and a recount of placement counters. Uygula runs the
 * selected operations and collects their counts in an Ozet.
 */
using AldaTec.Veri;
using AldaTec.Veri.Algoritma;

namespace AldaTec.Servisler;

/// <summary>
/// Yerleşmiş verinin toplu ve seçmeli olarak silinmesi.
/// </summary>
public static class TemizlemeIslemleri
{
    /// <summary>
    /// Read again on every use, so each operation works on whichever store is active when it runs.
    /// </summary>
    private static VeriDeposu D => VeriDeposu.Aktif;

    /// <summary>Öğretmen, sınıf ve derslik kilitlerini açar; seçmeli hücreler korunur.</summary>
    public static int KilitleriTemizle()
    {
        int silinen = 0;

        // The lambdas capture the loop entity, so the shared helper can call the lock routine and
        // read the movable flag of the right teacher, class or classroom.
        foreach (var o in D.TumOgretmenler.Values)
            silinen += EntityKilidiTemizle(o.OrtakDersNoMatrisi, o.KapaliMatrisi,
                (g, s) => HucreIslemleri.OgretmenKilidi(g, s, o.No, true), (g, s) => o.HareketliMatrisi[g, s]);

        foreach (var s in D.TumSiniflar.Values)
            silinen += EntityKilidiTemizle(s.OrtakDersNoMatrisi, s.KapaliMatrisi,
                (g, si) => HucreIslemleri.SinifKilidi(g, si, s.No, true), (g, si) => s.HareketliMatrisi[g, si]);

        foreach (var d in D.TumDerslikler.Values)
            silinen += EntityKilidiTemizle(d.OrtakDersNoMatrisi, d.KapaliMatrisi,
                (g, s) => HucreIslemleri.DerslikKilidi(g, s, d.No, true), (g, s) => d.HareketliMatrisi[g, s]);

        return silinen;
    }

    /// <summary>
    /// Cells holding a missing or elective shared lesson are skipped entirely. On every other cell,
    /// an empty closed cell is reopened and counted, the cell is counted again if its movable flag
    /// is false, and the callback runs.
    /// </summary>
    private static int EntityKilidiTemizle(int[,] ortakDersNo, bool[,] kapali,
        Action<int, int> kilidiAc, Func<int, int, bool> hareketliMi)
    {
        int silinen = 0;
        for (int g = 1; g <= Sabitler.GunSayisi; g++)
            for (int s = 1; s <= Sabitler.SaatSayisi; s++)
            {
                int no = ortakDersNo[g, s];
                if (no > 0)
                {
                    var ortak = D.OrtakDersIle(no);
                    // Seçmeli hücrenin kilidi korunur.
                    if (ortak == null || ortak.SecmeliGrupId != 0) continue;
                }
                else if (kapali[g, s]) { kapali[g, s] = false; silinen++; }
                if (!hareketliMi(g, s)) silinen++; // dolu kilit: sayılır
                kilidiAc(g, s);
            }

        return silinen;
    }

    /// <summary>Hareketli (taşınabilir) ortak derslerin yerleşimini temizler.</summary>
    /// <remarks>
    /// Seçmeli dersler (<see cref="OrtakDers.SecmeliGrupId"/> != 0) korunur.
    /// </remarks>
    public static int YerlesimleriTemizle()
    {
        int silinen = 0;

        foreach (var o in D.TumOgretmenler.Values)
            silinen += MatristekiYerlesimleriTemizle(o.OrtakDersNoMatrisi, o.HareketliMatrisi);
        foreach (var s in D.TumSiniflar.Values)
            silinen += MatristekiYerlesimleriTemizle(s.OrtakDersNoMatrisi, s.HareketliMatrisi);
        foreach (var d in D.TumDerslikler.Values)
            silinen += MatristekiYerlesimleriTemizle(d.OrtakDersNoMatrisi, d.HareketliMatrisi);

        // Runs only after all three passes, so orphan cleanup and the counter recount see the
        // final matrices.
        HucreIslemleri.SahipsizHucreleriTemizle();
        HucreIslemleri.YerlesimSayaclariniYenidenHesapla();
        return silinen;
    }

    /// <summary>
    /// Clears a cell only when it holds a shared lesson, is marked movable, and that lesson exists
    /// and is not elective. Fixed cells and electives remain, and the count is one per matching
    /// cell visited.
    /// </summary>
    private static int MatristekiYerlesimleriTemizle(int[,] ortakDersNo, bool[,] hareketli)
    {
        int silinen = 0;
        for (int g = 1; g <= Sabitler.GunSayisi; g++)
            for (int s = 1; s <= Sabitler.SaatSayisi; s++)
            {
                int no = ortakDersNo[g, s];
                if (no == 0 || !hareketli[g, s]) continue;
                var ortak = D.OrtakDersIle(no);
                if (ortak == null || ortak.SecmeliGrupId != 0) continue; // seçmeliye dokunma
                HucreIslemleri.HucreyiTemizle(g, s, no);
                silinen++;
            }
        return silinen;
    }

    /// <summary>
    /// Ders dışı görevleri ve öğretmenlerdeki ek görev planlarını siler.
    /// </summary>
    public static int DersDisiGorevleriTemizle()
    {
        int silinen = 0;

        // Extra duty plan entries are reset only in cells that had an out-of-class duty; plan
        // entries elsewhere are kept. Classes have no plan matrix, so their pass clears only the
        // duty cell.
        foreach (var o in D.TumOgretmenler.Values)
            for (int g = 1; g <= Sabitler.GunSayisi; g++)
                for (int s = 1; s <= Sabitler.SaatSayisi; s++)
                    if (o.DersDisiMatrisi[g, s] > 0)
                    {
                        o.DersDisiMatrisi[g, s] = 0;
                        o.EkGorevPlanMatrisi[g, s] = 0;
                        silinen++;
                    }

        foreach (var s in D.TumSiniflar.Values)
            for (int g = 1; g <= Sabitler.GunSayisi; g++)
                for (int ss = 1; ss <= Sabitler.SaatSayisi; ss++)
                    if (s.DersDisiMatrisi[g, ss] > 0)
                    {
                        s.DersDisiMatrisi[g, ss] = 0;
                        silinen++;
                    }

        return silinen;
    }

    /// <summary>
    /// Seçmeli dersleri (ortak dersler üzerindeki yerleşimi) siler.
    /// </summary>
    public static int SecmelileriTemizle()
    {
        int silinen = 0;
        // Only teacher matrices are scanned. The teacher lock routine is called before the cell is
        // cleared, and each matched teacher cell adds one to the count.
        foreach (var o in D.TumOgretmenler.Values)
            for (int g = 1; g <= Sabitler.GunSayisi; g++)
                for (int s = 1; s <= Sabitler.SaatSayisi; s++)
                {
                    var ortakNo = o.OrtakDersNoMatrisi[g, s];
                    if (ortakNo == 0) continue;
                    var ortak = D.OrtakDersIle(ortakNo);
                    if (ortak == null || ortak.SecmeliGrupId == 0) continue;
                    HucreIslemleri.OgretmenKilidi(g, s, o.No, true);
                    HucreIslemleri.HucreyiTemizle(g, s, ortakNo);
                    silinen++;
                }
        return silinen;
    }

    public static int NobetleriTemizle()
    {
        // The result is the number of duty records plus one per teacher and one per duty location,
        // whether or not their arrays held data. For example, 10 duties, 40 teachers and 3
        // locations give 53.
        int silinen = D.TumNobetler.Count;
        D.TumNobetler.Clear();

        foreach (var o in D.TumOgretmenler.Values)
        {
            Array.Clear(o.NobetGunleri1);
            Array.Clear(o.NobetGunleri2);
            Array.Clear(o.NobetDersListesi);
            Array.Clear(o.NobetTarihleri);
            Array.Clear(o.NobetTarihKilitleri);
            silinen++;
        }
        foreach (var no in D.TumNobetYerleri.Values)
        {
            Array.Clear(no.GorevSayilari);
            Array.Clear(no.AtananDersSayilari);
            Array.Clear(no.DersDagilimi);
            silinen++;
        }

        return silinen;
    }

    /// <summary>
    /// Tüm ortak derslerden öğretmen atamalarını siler.
    /// </summary>
    public static int OgretmenAtamalariniTemizle()
    {
        int silinen = 0;
        // Iterates a copy, so the loop does not enumerate the live list while teachers are being
        // removed.
        foreach (var od in D.OrtakDersListesi.ToList())
        {
            // Caps removals at 51 per lesson. Each pass removes the teacher at index 1, so the
            // loop stops when OgretmenSayisi reaches 0 or the cap runs out.
            int sayac = 51;
            while (od.OgretmenSayisi > 0 && sayac-- > 0)
            {
                OrtakDersIslemleri.OgretmeniCikar(od.No, od.OgretmenNolari[1]);
                silinen++;
            }
        }
        HucreIslemleri.SahipsizHucreleriTemizle();
        HucreIslemleri.YerlesimSayaclariniYenidenHesapla();
        return silinen;
    }

    /// <summary>Seçenekler doğrultusunda ilgili alanları temizler; her alan için etkilenen sayıları döner.</summary>
    /// <remarks>
    /// <paramref name="atamalar"/> ve <paramref name="izinGunleri"/> varsayılan
    /// olarak false; yalnız açıkça istendiğinde uygulanır.
    /// </remarks>
    public static Ozet Uygula(bool kilitler, bool yerlesimler, bool dersDisi, bool secmeliler, bool nobetler,
        bool atamalar = false, bool izinGunleri = false)
    {
        // Operations run in this fixed order; an operation whose flag is false contributes 0.
        int kilit = kilitler ? KilitleriTemizle() : 0;
        int hucre = yerlesimler ? YerlesimleriTemizle() : 0;
        int dd = dersDisi ? DersDisiGorevleriTemizle() : 0;
        int seç = secmeliler ? SecmelileriTemizle() : 0;
        int nobet = nobetler ? NobetleriTemizle() : 0;
        int atama = atamalar ? OgretmenAtamalariniTemizle() : 0;
        int izin = izinGunleri ? AldaTec.Veri.Algoritma.IzinGunu.OtomatikleriKaldir() : 0;
        return new Ozet(hucre, kilit, dd, seç, nobet, atama, izin);
    }

    /// <summary>
    /// Toplam adds all seven counts; Atama and Izin are optional and default to 0.
    /// </summary>
    public readonly record struct Ozet(int Hucre, int Kilit, int DersDisi, int Secmeli, int Nobet,
        int Atama = 0, int Izin = 0)
    {
        public int Toplam => Hucre + Kilit + DersDisi + Secmeli + Nobet + Atama + Izin;
    }

    /// <summary>Otomatik izin saatlerinin (OtomatikIzinSaatleri bit'leri) toplam öğretmen-saati sayısı.</summary>
    public static int OtomatikIzinSaatiSayisi()
    {
        int toplam = 0;
        foreach (var o in D.TumOgretmenler.Values)
        {
            // Teachers with OtomatikIzinGunu below 1 contribute nothing. For the rest, each set
            // bit among the lowest SaatSayisi bits counts one hour, so mask 0b1011 with 8 hours
            // gives 3.
            if (o.OtomatikIzinGunu < 1) continue;
            for (int bit = 0; bit < Sabitler.SaatSayisi; bit++)
                if ((o.OtomatikIzinSaatleri & (1 << bit)) != 0)
                    toplam++;
        }
        return toplam;
    }
}
