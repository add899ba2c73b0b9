/*
 * Keeps the shared timetable grids in VeriDeposu.Aktif consistent while joint lessons are placed,
 * removed and locked. Each placed hour writes the lesson number into the OrtakDersNoMatrisi of
 * every class, teacher and room of the lesson, raises the lesson's and the entities' counters, and
 * merges block start and length with the neighbouring hours of the first class. HucreyiYerlestir
 * writes without checking anything, so occupancy, locks and the teacher's daily maximum must be
 * tested with HucreUygunMu first, and HucreyiTemizle reverses one hour. DagitimOncesiHesapla
 * prepares locks and daily ranges, removes orphaned cells, then rebuilds every counter from the
 * grids.
 */
namespace AldaTec.Veri.Algoritma;

//============================================================
//  Hücre Yerleştirme/Temizleme + Yerleşim Sonrası Temizlik
//============================================================

public static class HucreIslemleri
{
    private const bool DerslikKuraliUygulansinMi = true;

    //============================================================
    //  OGRETMEN GUNLUK YERLESIM LIMITI
    //============================================================
    public static int OgretmenGunlukMaks(Ogretmen t) => OtomatAyarlari.Etkin(OtomatAyarlari.GunlukMaksSaat, t);

    //============================================================
    //  Hareketli — ortak derse dahil varlıklarda bu saat kapalı,
    //  kilitli ya da ders dışı ise yerleşme yasak.
    //============================================================
    public static bool Hareketli(int gun, int saat, int ardisikSaat, OrtakDers c)
    {
        // Entity lists are 1-based, so index a runs from 1 to the count. For every teacher, each
        // of the ardisikSaat consecutive hours starting at saat must lie inside the day, be open
        // (not in KapaliMatrisi), be movable and carry no non-lesson entry; any single failure
        // rejects the whole run. Entities that can't be found are skipped rather than rejected.
        // Example: saat 7, ardisikSaat 3 and SaatSayisi 8 reach hour 9, so the result is false.
        for (var a = 1; a <= c.OgretmenSayisi; a++)
        {
            var t = VeriDeposu.Aktif.OgretmenIle(c.OgretmenNolari[a]);
            if (t is null) continue;
            for (var b = 0; b < ardisikSaat; b++)
            {
                var saatNo = saat + b;
                // The day-end test comes before the matrix reads, so an hour past the last one is
                // never used as an index.
                if (saatNo > Sabitler.SaatSayisi) return false;
                if (t.KapaliMatrisi[gun, saatNo]) return false;
                if (!t.HareketliMatrisi[gun, saatNo]) return false;
                if (t.DersDisiMatrisi[gun, saatNo] > 0) return false;
            }
        }
        // Classes and rooms are only tested for the movable flag; closed hours and non-lesson
        // entries are checked for teachers alone.
        for (var a = 1; a <= c.SinifSayisi; a++)
        {
            var s = VeriDeposu.Aktif.SinifIle(c.SinifNolari[a]);
            if (s is null) continue;
            for (var b = 0; b < ardisikSaat; b++)
            {
                var saatNo = saat + b;
                if (saatNo > Sabitler.SaatSayisi) return false;
                if (!s.HareketliMatrisi[gun, saatNo]) return false;
            }
        }
        for (var a = 1; a <= c.DerslikSayisi; a++)
        {
            var l = VeriDeposu.Aktif.DerslikIle(c.DerslikNolari[a]);
            if (l is null) continue;
            for (var b = 0; b < ardisikSaat; b++)
            {
                var saatNo = saat + b;
                if (saatNo > Sabitler.SaatSayisi) return false;
                if (!l.HareketliMatrisi[gun, saatNo]) return false;
            }
        }

        return true;
    }

    //============================================================
    //  Bos — bu ortak dersin tüm varlıkları bu saatlerde boş mu
    //============================================================
    public static bool Bos(int gun, int saat, int ardisikSaat, OrtakDers c)
    {
        // Any non-zero lesson number in a cell means that hour is taken, even if it is this same
        // lesson. Unlike Hareketli there is no day-end test here, so saat + ardisikSaat - 1 must
        // already fit inside the matrix.
        for (var a = 1; a <= c.OgretmenSayisi; a++)
        {
            var t = VeriDeposu.Aktif.OgretmenIle(c.OgretmenNolari[a]);
            if (t is null) continue;
            for (var b = 0; b < ardisikSaat; b++)
                if (t.OrtakDersNoMatrisi[gun, saat + b] > 0) return false;
        }
        for (var a = 1; a <= c.SinifSayisi; a++)
        {
            var s = VeriDeposu.Aktif.SinifIle(c.SinifNolari[a]);
            if (s is null) continue;
            for (var b = 0; b < ardisikSaat; b++)
                if (s.OrtakDersNoMatrisi[gun, saat + b] > 0) return false;
        }
        for (var a = 1; a <= c.DerslikSayisi; a++)
        {
            var l = VeriDeposu.Aktif.DerslikIle(c.DerslikNolari[a]);
            if (l is null) continue;
            for (var b = 0; b < ardisikSaat; b++)
                if (l.OrtakDersNoMatrisi[gun, saat + b] > 0) return false;
        }

        return true;
    }

    //============================================================
    //  HucreUygunMu — bir ortak dersin bir saate konabilirlik kontrolü
    //  (günlük sınırlar, kilit/doluluk ve öğretmenin günlük limiti)
    //============================================================
    public static bool HucreUygunMu(int gun, int saat, OrtakDers c)
    {
        // Checks run from cheapest to costliest: weekly quota already met, hour outside the
        // lesson's daily range, locked hour, occupied hour, then teacher limits. A day whose range
        // was set to 0..0 by OrtakDersSaatAraligiYayilimi rejects every hour, because saat is at
        // least 1 and so greater than 0.
        if (c.YerlesmisSaat >= c.HaftalikDersSaati) return false;
        if (saat < c.GunlukIlkSaat[gun] || saat > c.GunlukSonSaat[gun]) return false;
        if (!Hareketli(gun, saat, 1, c)) return false;
        if (!Bos(gun, saat, 1, c)) return false;

        // Öğretmenin o gün için verdiği ders sayısı limiti
        for (var a = 1; a <= c.OgretmenSayisi; a++)
        {
            var t = VeriDeposu.Aktif.OgretmenIle(c.OgretmenNolari[a]);
            if (t is null) continue;
            // A maximum of zero or less means no daily limit. Example: maks 6 with 6 hours already
            // placed that day rejects the cell; with 5 it passes.
            var maks = OgretmenGunlukMaks(t);
            if (maks > 0 && t.GunlukYerlesen[gun] >= maks) return false;
        }

        return true;
    }

    //============================================================
    //  HucreyiYerlestir — bu saatin öğretmen/sınıf/derslik kayıtlarına
    //  ortak ders no'su işlenir, sayaçlar artırılır, blok bilgisi
    //  (art arda aynı sınıfta olanlar) güncellenir.
    //============================================================
    public static void HucreyiYerlestir(int gun, int saat, int ortakDersNo)
    {
        // An unknown lesson number throws here, whereas HucreyiTemizle silently returns for the
        // same case.
        var c = VeriDeposu.Aktif.OrtakDersIle(ortakDersNo) ?? throw new InvalidOperationException($"OrtakDers bulunamadı (No={ortakDersNo}).");
        // The lesson's own counters rise once per hour, however many classes, teachers or rooms it
        // has.
        c.YerlesmisSaat++;
        c.GunlukYerlesen[gun]++;
        for (var a = 1; a <= c.SinifSayisi; a++)
        {
            var s = VeriDeposu.Aktif.SinifIle(c.SinifNolari[a]);
            if (s is null) continue;
            s.OrtakDersNoMatrisi[gun, saat] = ortakDersNo;
            s.YerlesmisHucreSayisi++;
        }
        for (var a = 1; a <= c.OgretmenSayisi; a++)
        {
            var t = VeriDeposu.Aktif.OgretmenIle(c.OgretmenNolari[a]);
            if (t is null) continue;
            t.OrtakDersNoMatrisi[gun, saat] = ortakDersNo;
            t.GunlukYerlesen[gun] = (byte)(t.GunlukYerlesen[gun] + 1);
            t.YerlesmisHucreSayisi = (byte)(t.YerlesmisHucreSayisi + 1);
        }
        for (var a = 1; a <= c.DerslikSayisi; a++)
        {
            var l = VeriDeposu.Aktif.DerslikIle(c.DerslikNolari[a]);
            if (l is null) continue;
            l.OrtakDersNoMatrisi[gun, saat] = ortakDersNo;
            l.YerlesmisHucreSayisi++;
        }

        // Block merging runs last because it compares the first class's cell, which must already
        // hold the new number, with the hours before and after.
        BlokBilgisiYaz(gun, saat, c);
    }

    //============================================================
    //  HucreyiTemizle — yerleştirilmiş hücreyi geri alır.
    //============================================================
    public static void HucreyiTemizle(int gun, int saat, int ortakDersNo)
    {
        // Each entity's cell is set to 0 below without checking what it held, so the lesson passed
        // in must be the one occupying this cell.
        var c = VeriDeposu.Aktif.OrtakDersIle(ortakDersNo);
        if (c is null) return;

        // Blok bilgisini, bu hücre silinmeden ÖNCE geri al (önceki/sonraki
        // saatlerin blok bilgisi bu hücreye bakarak hesaplanıyor).
        BlokBilgisiniGeriAl(gun, saat, c);

        // The cell's own block fields are zeroed only after the neighbouring blocks have been
        // split around it.
        c.BlokGunMatrisi[gun, saat] = 0;
        c.BlokBaslangicSaatMatrisi[gun, saat] = 0;
        c.BlokUzunlukMatrisi[gun, saat] = 0;

        // Counters are floored at zero so that clearing a cell already removed from the counts
        // cannot make them negative; teacher counters use an explicit greater-than-zero check
        // instead.
        c.YerlesmisSaat = Math.Max(0, c.YerlesmisSaat - 1);
        c.GunlukYerlesen[gun] = Math.Max(0, c.GunlukYerlesen[gun] - 1);

        for (var a = 1; a <= c.SinifSayisi; a++)
        {
            var s = VeriDeposu.Aktif.SinifIle(c.SinifNolari[a]);
            if (s is null) continue;
            s.OrtakDersNoMatrisi[gun, saat] = 0;
            s.YerlesmisHucreSayisi = Math.Max(0, s.YerlesmisHucreSayisi - 1);
        }
        for (var a = 1; a <= c.OgretmenSayisi; a++)
        {
            var t = VeriDeposu.Aktif.OgretmenIle(c.OgretmenNolari[a]);
            if (t is null) continue;
            t.OrtakDersNoMatrisi[gun, saat] = 0;
            if (t.GunlukYerlesen[gun] > 0) t.GunlukYerlesen[gun]--;
            if (t.YerlesmisHucreSayisi > 0) t.YerlesmisHucreSayisi--;
        }
        for (var a = 1; a <= c.DerslikSayisi; a++)
        {
            var l = VeriDeposu.Aktif.DerslikIle(c.DerslikNolari[a]);
            if (l is null) continue;
            l.OrtakDersNoMatrisi[gun, saat] = 0;
            l.YerlesmisHucreSayisi = Math.Max(0, l.YerlesmisHucreSayisi - 1);
        }
    }

    /// <summary>
    /// Artık var olmayan ya da bu varlığı içermeyen bir ortak derse işaret eden
    /// hücreleri temizler; temizlenen hücre sayısını döner.
    /// </summary>
    public static int SahipsizHucreleriTemizle()
    {
        // Scans every day and hour of every teacher, class and room. A cell is cleared when its
        // number names no existing lesson or a lesson that does not list this entity. Example: a
        // teacher with No 4 holding 12, while lesson 12 lists teachers 7 and 9, gets that cell
        // zeroed and the count rises by one. Counters and block data are left untouched, which is
        // why DagitimOncesiHesapla rebuilds counters right after.
        var temizlenen = 0;

        // Öğretmen matrisleri için
        foreach (var t in VeriDeposu.Aktif.TumOgretmenler.Values)
        {
            for (var g = 1; g <= Sabitler.GunSayisi; g++)
            {
                for (var s = 1; s <= Sabitler.SaatSayisi; s++)
                {
                    var no = t.OrtakDersNoMatrisi[g, s];
                    if (no == 0) continue;
                    var c = VeriDeposu.Aktif.OrtakDersIle(no);
                    if (c is null || !BagliMi(c.OgretmenNolari, c.OgretmenSayisi, t.No))
                    {
                        t.OrtakDersNoMatrisi[g, s] = 0;
                        temizlenen++;
                    }
                }
            }
        }

        // Sınıf matrisleri için
        foreach (var k in VeriDeposu.Aktif.TumSiniflar.Values)
        {
            for (var g = 1; g <= Sabitler.GunSayisi; g++)
            {
                for (var s = 1; s <= Sabitler.SaatSayisi; s++)
                {
                    var no = k.OrtakDersNoMatrisi[g, s];
                    if (no == 0) continue;
                    var c = VeriDeposu.Aktif.OrtakDersIle(no);
                    if (c is null || !BagliMi(c.SinifNolari, c.SinifSayisi, k.No))
                    {
                        k.OrtakDersNoMatrisi[g, s] = 0;
                        temizlenen++;
                    }
                }
            }
        }

        // Derslik matrisleri için
        foreach (var l in VeriDeposu.Aktif.TumDerslikler.Values)
        {
            for (var g = 1; g <= Sabitler.GunSayisi; g++)
            {
                for (var s = 1; s <= Sabitler.SaatSayisi; s++)
                {
                    var no = l.OrtakDersNoMatrisi[g, s];
                    if (no == 0) continue;
                    var c = VeriDeposu.Aktif.OrtakDersIle(no);
                    if (c is null || !BagliMi(c.DerslikNolari, c.DerslikSayisi, l.No))
                    {
                        l.OrtakDersNoMatrisi[g, s] = 0;
                        temizlenen++;
                    }
                }
            }
        }

        return temizlenen;
    }

    /// <summary>
    /// Searches positions 1..sayi, stopping early at the array's end. Example: sayi 5 with an array
    /// of length 3 checks only positions 1 and 2.
    /// </summary>
    private static bool BagliMi(int[] nolar, int sayi, int aranan)
    {
        for (var i = 1; i <= sayi && i < nolar.Length; i++)
            if (nolar[i] == aranan) return true;
        return false;
    }

    //============================================================
    //  YerlesimSayaclariniYenidenHesapla — tüm yerleşim sayaçlarını
    //  sıfırlayıp hücre matrislerinden yeniden hesaplar.
    //============================================================
    public static void YerlesimSayaclariniYenidenHesapla()
    {
        // All counters are zeroed first because the passes below only ever increment.
        foreach (var c in VeriDeposu.Aktif.TumOrtakDersler.Values) { c.YerlesmisSaat = 0; Array.Clear(c.GunlukYerlesen); }
        foreach (var t in VeriDeposu.Aktif.TumOgretmenler.Values) { t.YerlesmisHucreSayisi = 0; Array.Clear(t.GunlukYerlesen); }
        foreach (var s in VeriDeposu.Aktif.TumSiniflar.Values) { s.YerlesmisHucreSayisi = 0; Array.Clear(s.GunlukYerlesen); }
        foreach (var l in VeriDeposu.Aktif.TumDerslikler.Values) { l.YerlesmisHucreSayisi = 0; Array.Clear(l.GunlukYerlesen); }

        for (var gun = 1; gun <= Sabitler.GunSayisi; gun++)
        {
            for (var saat = 1; saat <= Sabitler.SaatSayisi; saat++)
            {
                // Teacher totals, teacher daily counts and room daily counts stop at 255; class
                // counts and the room total have no cap.
                foreach (var t in VeriDeposu.Aktif.TumOgretmenler.Values)
                    if (t.OrtakDersNoMatrisi[gun, saat] != 0)
                    {
                        if (t.YerlesmisHucreSayisi < 255) t.YerlesmisHucreSayisi++;
                        if (t.GunlukYerlesen[gun] < 255) t.GunlukYerlesen[gun]++;
                    }
                foreach (var c in VeriDeposu.Aktif.TumSiniflar.Values)
                    if (c.OrtakDersNoMatrisi[gun, saat] != 0) { c.YerlesmisHucreSayisi++; c.GunlukYerlesen[gun]++; }
                foreach (var l in VeriDeposu.Aktif.TumDerslikler.Values)
                    if (l.OrtakDersNoMatrisi[gun, saat] != 0) { l.YerlesmisHucreSayisi++; if (l.GunlukYerlesen[gun] < 255) l.GunlukYerlesen[gun]++; }
            }
        }

        // An hour counts for a lesson once if any of its classes or teachers holds the lesson's
        // number, so a lesson taught to two classes in the same hour still adds 1. Rooms are not
        // consulted.
        foreach (var c in VeriDeposu.Aktif.TumOrtakDersler.Values)
        {
            // Hangi hücreler bu ortak derse ait sayılıyor ("no" ile eşleşiyor mu)
            for (var g = 1; g <= Sabitler.GunSayisi; g++)
            {
                for (var s = 1; s <= Sabitler.SaatSayisi; s++)
                    if (OrtakDersYerlesikMi(c, g, s))
                    {
                        c.YerlesmisSaat++;
                        c.GunlukYerlesen[g]++;
                    }
            }
        }
    }

    /// <summary>
    /// Bu ortak dersin no'su o hücrede sınıflarından ya da öğretmenlerinden birinde kayıtlı mı.
    /// </summary>
    public static bool OrtakDersYerlesikMi(OrtakDers c, int gun, int saat)
    {
        // Classes are searched before teachers and the first match returns true; a lesson with no
        // classes and no teachers is never counted as placed.
        for (var a = 1; a <= c.SinifSayisi; a++)
        {
            var s = VeriDeposu.Aktif.SinifIle(c.SinifNolari[a]);
            if (s is not null && s.OrtakDersNoMatrisi[gun, saat] == c.No) return true;
        }
        for (var a = 1; a <= c.OgretmenSayisi; a++)
        {
            var t = VeriDeposu.Aktif.OgretmenIle(c.OgretmenNolari[a]);
            if (t is not null && t.OrtakDersNoMatrisi[gun, saat] == c.No) return true;
        }
        return false;
    }

    //============================================================
    //  HucreyiYerlestir/HucreyiTemizle için blok güncelleme
    //  (ilk sınıfın önceki/sonraki saatine bakılır).
    //============================================================
    private static void BlokBilgisiYaz(int gun, int saat, OrtakDers c)
    {
        // The hour starts as a one-hour block and is then merged with the neighbour before and
        // after when the first class holds the same number there. Example: hours 2-3 form a block
        // (start 2, length 2); placing hour 4 gives start 2, length 3 over hours 2..4; if hour 5
        // is a one-hour block of the same lesson, the second merge adds 1 + 3 = 4 and writes start
        // 2 over hours 2..5.
        c.BlokGunMatrisi[gun, saat] = gun;
        c.BlokBaslangicSaatMatrisi[gun, saat] = saat;
        c.BlokUzunlukMatrisi[gun, saat] = 1;

        // Without a class, or when the first class can't be found, the hour stays a one-hour
        // block.
        if (c.SinifSayisi == 0) return;
        var s = VeriDeposu.Aktif.SinifIle(c.SinifNolari[1]);
        if (s is null) return;

        if (saat > 1 && s.OrtakDersNoMatrisi[gun, saat] == s.OrtakDersNoMatrisi[gun, saat - 1])
        {
            var uzunluk = c.BlokUzunlukMatrisi[gun, saat - 1] + 1;
            var baslangic = c.BlokBaslangicSaatMatrisi[gun, saat - 1];
            for (var b = baslangic; b < baslangic + uzunluk; b++)
            {
                c.BlokUzunlukMatrisi[gun, b] = uzunluk;
                c.BlokBaslangicSaatMatrisi[gun, b] = baslangic;
                c.BlokGunMatrisi[gun, b] = gun;
            }
        }
        if (saat < Sabitler.SaatSayisi && s.OrtakDersNoMatrisi[gun, saat] == s.OrtakDersNoMatrisi[gun, saat + 1])
        {
            // This reads the length just updated by the backward merge, so both merges combine
            // into one block.
            var uzunluk = c.BlokUzunlukMatrisi[gun, saat + 1] + c.BlokUzunlukMatrisi[gun, saat];
            var baslangic = c.BlokBaslangicSaatMatrisi[gun, saat];
            for (var b = baslangic; b < baslangic + uzunluk; b++)
            {
                c.BlokUzunlukMatrisi[gun, b] = uzunluk;
                c.BlokBaslangicSaatMatrisi[gun, b] = baslangic;
                c.BlokGunMatrisi[gun, b] = gun;
            }
        }
    }

    /// <summary>
    /// Splits the block around the removed hour and must run while the class cell still holds the
    /// lesson number, since the equality tests depend on it. The left part keeps its start with
    /// length saat - start; the right part starts at saat + 1 with the old length minus the hours
    /// up to and including saat. Example: block start 2, length 5 (hours 2-6), removing hour 4
    /// leaves hours 2-3 with length 2 and hours 5-6 with length 5 - 3 = 2.
    /// </summary>
    private static void BlokBilgisiniGeriAl(int gun, int saat, OrtakDers c)
    {
        if (c.SinifSayisi == 0) return;
        var s = VeriDeposu.Aktif.SinifIle(c.SinifNolari[1]);
        if (s is null) return;

        if (saat > 1 && s.OrtakDersNoMatrisi[gun, saat] == s.OrtakDersNoMatrisi[gun, saat - 1])
        {
            var uzunluk = saat - c.BlokBaslangicSaatMatrisi[gun, saat - 1];
            var baslangic = c.BlokBaslangicSaatMatrisi[gun, saat - 1];
            for (var b = baslangic; b < baslangic + uzunluk; b++)
            {
                c.BlokUzunlukMatrisi[gun, b] = uzunluk;
                c.BlokBaslangicSaatMatrisi[gun, b] = baslangic;
                c.BlokGunMatrisi[gun, b] = gun;
            }
        }
        if (saat < Sabitler.SaatSayisi && s.OrtakDersNoMatrisi[gun, saat] == s.OrtakDersNoMatrisi[gun, saat + 1])
        {
            // Hour saat + 1 still holds the old block values here, because the left-side rewrite
            // above stops at saat - 1.
            var uzunluk = c.BlokUzunlukMatrisi[gun, saat + 1] - (saat - c.BlokBaslangicSaatMatrisi[gun, saat + 1] + 1);
            var baslangic = saat + 1;
            for (var b = baslangic; b < baslangic + uzunluk; b++)
            {
                c.BlokUzunlukMatrisi[gun, b] = uzunluk;
                c.BlokBaslangicSaatMatrisi[gun, b] = baslangic;
                c.BlokGunMatrisi[gun, b] = gun;
            }
        }
    }

    //============================================================
    //  "*Kilidi" — saat kilitleme. Hücre boşsa yalnızca o varlığın
    //  saati, doluysa hücredeki ortak dersin tüm bloğu kilitlenir.
    //============================================================
    public static void OgretmenKilidi(int gun, int saat, int ogretmenNo, bool hareketli)
    {
        // hareketli false locks and true unlocks. An empty cell changes only this teacher's hour;
        // an occupied one is handed to OrtakDersKilidi so every entity of the lesson changes
        // together.
        var t = VeriDeposu.Aktif.OgretmenIle(ogretmenNo);
        if (t is null) return;
        var ortakDersNo = t.OrtakDersNoMatrisi[gun, saat];
        if (ortakDersNo == 0) { t.HareketliMatrisi[gun, saat] = hareketli; return; }
        OrtakDersKilidi(gun, saat, ortakDersNo, hareketli);
    }

    public static void SinifKilidi(int gun, int saat, int sinifNo, bool hareketli)
    {
        // Same rule as the teacher version, applied to a class.
        var s = VeriDeposu.Aktif.SinifIle(sinifNo);
        if (s is null) return;
        var ortakDersNo = s.OrtakDersNoMatrisi[gun, saat];
        if (ortakDersNo == 0) { s.HareketliMatrisi[gun, saat] = hareketli; return; }
        OrtakDersKilidi(gun, saat, ortakDersNo, hareketli);
    }

    public static void DerslikKilidi(int gun, int saat, int derslikNo, bool hareketli)
    {
        // Same rule as the teacher version, applied to a room.
        var l = VeriDeposu.Aktif.DerslikIle(derslikNo);
        if (l is null) return;
        var ortakDersNo = l.OrtakDersNoMatrisi[gun, saat];
        if (ortakDersNo == 0) { l.HareketliMatrisi[gun, saat] = hareketli; return; }
        OrtakDersKilidi(gun, saat, ortakDersNo, hareketli);
    }

    public static void OrtakDersKilidi(int gun, int saat, int ortakDersNo, bool hareketli)
    {
        // The flag is written for every hour of the block containing the given cell, across all
        // classes, teachers and rooms of the lesson. Example: hour 4 in a block with start 3 and
        // length 2 changes hours 3 and 4.
        var c = VeriDeposu.Aktif.OrtakDersIle(ortakDersNo);
        if (c is null) return;

        // Kilidin başlangıcı ve kapsadığı saat sayısı (blok bilgisi).
        var baslangic = c.BlokBaslangicSaatMatrisi[gun, saat];
        var uzunluk = c.BlokUzunlukMatrisi[gun, saat];
        // A cell with no block information is treated as a one-hour block at the given hour.
        if (uzunluk == 0) (baslangic, uzunluk) = (saat, 1);

        for (var i = 0; i < uzunluk; i++)
        {
            var s = baslangic + i;
            for (var a = 1; a <= c.SinifSayisi; a++)
            {
                var sinif = VeriDeposu.Aktif.SinifIle(c.SinifNolari[a]);
                if (sinif is not null) sinif.HareketliMatrisi[gun, s] = hareketli;
            }
            for (var a = 1; a <= c.OgretmenSayisi; a++)
            {
                var t = VeriDeposu.Aktif.OgretmenIle(c.OgretmenNolari[a]);
                if (t is not null) t.HareketliMatrisi[gun, s] = hareketli;
            }
            for (var a = 1; a <= c.DerslikSayisi; a++)
            {
                var l = VeriDeposu.Aktif.DerslikIle(c.DerslikNolari[a]);
                if (l is not null) l.HareketliMatrisi[gun, s] = hareketli;
            }
        }
    }

    /// <summary>
    /// Dağıtım öncesi hazırlık: ders saati toplamlarını, kilit matrislerini, sınıf ve
    /// ortak ders günlük saat sınırlarını hazırlar; ardından sahipsiz hücreleri temizleyip
    /// sayaçları yeniden hesaplar.
    /// </summary>
    public static void DagitimOncesiHesapla()
    {
        // The version migration runs before anything reads the settings. Active days and hours are
        // capped at the matrix sizes in Sabitler, and a non-positive setting falls back to 5 days
        // or 8 hours; a day count of 0 becomes 5.
        OtomatAyarlari.SurumGecisiUygula();
        var aktifGun = Math.Min(VeriDeposu.Aktif.Ayarlar.GunSayisi, Sabitler.GunSayisi);
        var aktifSaat = Math.Min(VeriDeposu.Aktif.Ayarlar.SaatSayisi, Sabitler.SaatSayisi);
        if (aktifGun <= 0) aktifGun = 5;
        if (aktifSaat <= 0) aktifSaat = 8;

        foreach (var t in VeriDeposu.Aktif.TumOgretmenler.Values)
        {
            var derslik = 0;
            // A teacher's weekly total is capped at 255 before storing, while the class total
            // below is stored without a cap.
            foreach (var c in OrtakDersIslemleri.OgretmeninDersleri(t.No)) derslik += c.HaftalikDersSaati;
            t.AlinanDersSaati = (byte)Math.Min(derslik, 255);

            // Kapalı saatler kilitli sayılır.
            EntityYardimcisi.HareketliMatrisiniDefansifDuzelt(t.HareketliMatrisi);
            // Only the active days and hours are forced to locked; hours beyond them keep their
            // previous flag.
            for (var gun = 1; gun <= aktifGun; gun++)
            {
                for (var saat = 1; saat <= aktifSaat; saat++)
                {
                    if (t.KapaliMatrisi[gun, saat]) t.HareketliMatrisi[gun, saat] = false;
                }
            }
        }
        foreach (var s in VeriDeposu.Aktif.TumSiniflar.Values)
        {
            var derslik = 0;
            foreach (var c in OrtakDersIslemleri.SinifinDersleri(s.No)) derslik += c.HaftalikDersSaati;
            s.AlinanDersSaati = derslik;

            EntityYardimcisi.HareketliMatrisiniDefansifDuzelt(s.HareketliMatrisi);
            // Class ranges get their defaults here, before any lesson range is derived, because
            // OrtakDersSaatAraligiYayilimi reads them.
            SinifSaatAraligiBaslangicYap(s, aktifGun, aktifSaat);
        }
        foreach (var l in VeriDeposu.Aktif.TumDerslikler.Values)
            EntityYardimcisi.HareketliMatrisiniDefansifDuzelt(l.HareketliMatrisi);

        foreach (var c in VeriDeposu.Aktif.TumOrtakDersler.Values) OrtakDersSaatAraligiYayilimi(c, aktifGun, aktifSaat);

        // Orphan cleanup must precede the counter rebuild so that removed cells are not counted.
        SahipsizHucreleriTemizle();
        YerlesimSayaclariniYenidenHesapla();
    }

    /// <summary>
    /// Sınıfın hiçbir aktif gününde ilk/son saat tanımlı değilse tüm aktif günleri
    /// 1..aktifSaat yapar.
    /// </summary>
    private static void SinifSaatAraligiBaslangicYap(Sinif s, int aktifGun, int aktifSaat)
    {
        // A single non-zero start or end on any active day keeps the class as it is. Example: a
        // class with only one day set to 3..6 keeps every other day at 0..0, which closes those
        // days for its lessons.
        var zaten = false;
        for (var g = 1; g <= aktifGun; g++)
        {
            if (s.GunlukIlkSaat[g] != 0 || s.GunlukSonSaat[g] != 0) { zaten = true; break; }
        }
        if (zaten) return;
        for (var g = 1; g <= aktifGun; g++)
        {
            s.GunlukIlkSaat[g] = 1;
            s.GunlukSonSaat[g] = (byte)aktifSaat;
        }
    }

    /// <summary>
    /// Ortak dersin her gün için ilk/son saatini, sınıflarının aralıklarının kesişimi
    /// olarak hesaplar. Sınıfı yoksa tüm gün; bir sınıfın aralığı tanımsızsa ya da kesişim
    /// boşsa 0.
    /// </summary>
    private static void OrtakDersSaatAraligiYayilimi(OrtakDers c, int aktifGun, int aktifSaat)
    {
        // The range is the intersection over classes: the start is the latest class start and the
        // end the earliest class end, beginning from 0 and aktifSaat + 1. Example: classes with
        // 1..6 and 2..8 give 2..6; classes with 1..3 and 5..8 give start 5 above end 3, so the day
        // becomes 0..0. If every class is missing the start stays 0 and the day is also closed.
        for (var gun = 1; gun <= aktifGun; gun++)
        {
            var ilkSaat = 0;
            var sonSaat = aktifSaat + 1;
            var saatAraligiYok = false;

            if (c.SinifSayisi == 0)
            {
                c.GunlukIlkSaat[gun] = 1;
                c.GunlukSonSaat[gun] = (byte)aktifSaat;
                continue;
            }

            for (var a = 1; a <= c.SinifSayisi; a++)
            {
                var s = VeriDeposu.Aktif.SinifIle(c.SinifNolari[a]);
                if (s is null) continue;
                var sinifIlk = s.GunlukIlkSaat[gun];
                var sinifSon = s.GunlukSonSaat[gun];
                // One class without a range on this day closes the day for the whole lesson.
                if (sinifIlk == 0 || sinifSon == 0) { saatAraligiYok = true; break; }
                if (sinifIlk > ilkSaat) ilkSaat = sinifIlk;
                if (sinifSon < sonSaat) sonSaat = sinifSon;
            }

            if (saatAraligiYok || ilkSaat == 0 || ilkSaat > sonSaat)
            {
                c.GunlukIlkSaat[gun] = 0;
                c.GunlukSonSaat[gun] = 0;
                continue;
            }

            c.GunlukIlkSaat[gun] = ilkSaat;
            c.GunlukSonSaat[gun] = sonSaat;
        }
    }
}
