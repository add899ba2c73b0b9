/*
 * Fills empty duty cells in the active data store with teachers, then reshapes the result. Dagit
 * cleans up first and counts the duties that remain into per-teacher profiles. It then lists every
 * missing slot and fills the most constrained slots first, trying relaxation levels 0 to 4 until
 * some teacher fits. Dengele moves unlocked duties toward teachers with fewer duties, and
 * KaliteyiIyilestir swaps or rotates teachers to lower the summed relaxation level. All of these
 * read and write VeriDeposu.Aktif.TumNobetler directly, so the Profil counters and day sets must
 * be kept in step with it after every change.
 */
using AldaTec.Servisler;

namespace AldaTec.Veri.Algoritma;

/// <summary>
/// Boş nöbet hücrelerini öğretmenlere dağıtır. Uygun aday bulunamazsa
/// yumuşak kurallar seviye seviye gevşetilir.
/// </summary>
public static class NobetDagitimi
{
    // 0 = tam ayar; değerler büyüdükçe yumuşak kurallardan bırakılır.
    private const int SonGevsetmeSeviyesi = 4;  // son seviyede haftalık sınır da bırakılır

    /// <summary>Atanmamış boş hücreleri doldurur. Dolu ve kilitli hücreler olduğu gibi kalır.</summary>
    /// <param name="gecmis">Önceki haftaların nöbet yerleri; null → geçmiş yok.</param>
    public static Sonuc Dagit(bool kilitliKoru = true, NobetGecmisi? gecmis = null)
    {
        VeriDeposu depo = VeriDeposu.Aktif;
        // Keeps the working day count between 1 and Sabitler.GunSayisi, so the day loops and the
        // per-day arrays never see zero days or a day past the configured maximum.
        int aktifGun = Math.Clamp(depo.Ayarlar.GunSayisi, 1, Sabitler.GunSayisi);
        NobetAyarlari ayar = depo.Ayarlar.Nobet;

        // Tutarsız satırları temizle.
        NobetIslemleri.TutarsizlariTemizle();

        NobetIslemleri.Temizle(kilitliKoru);
        // Profiles are built after the cleanup calls, so lesson loads and history are ready before
        // duties are counted; a null history is treated as an empty one.
        var profiller = ProfilleriCikar(aktifGun, gecmis ?? NobetGecmisi.Bos);
        // mevcut (korunan) nöbetleri profillere say
        int korunan = 0;
        // Every cell still holding a teacher after cleanup counts as kept, and is added to that
        // teacher's counter and day set so the greedy pass sees the true load.
        foreach (Nobet n in depo.TumNobetler.Where(x => x.OgretmenNo > 0))
        {
            korunan++;
            if (profiller.TryGetValue(n.OgretmenNo, out Profil? kp))
            { kp.Nobet += 1; kp.NobetGunleri.Add(n.Gun); }
        }
        // Slots with the fewest level-0 candidates come first, so scarce teachers go where they
        // are irreplaceable; ties fall to day, then to the place's KayitNo, with a place that
        // cannot be found sorted last.
        var bosluklar = GorevleriCikar(aktifGun)
            .OrderBy(g => AdaySayisi(g, profiller, ayar))   // en kısıtlı önce
            .ThenBy(g => g.Gun)
            .ThenBy(g => depo.NobetYeriIle(g.YerNo)?.KayitNo ?? int.MaxValue)
            .ToList();

        int atanan = 0, gevsetilen = 0;
        var kalan = new List<BosGorev>();
        foreach (BosGorev bos in bosluklar)
        {
            Profil? aday = null;
            int seviye;
            // Stops at the first level that yields anyone, so a relaxed rule is used only when
            // every stricter level produced no candidate.
            for (seviye = 0; seviye <= SonGevsetmeSeviyesi; seviye++)
            {
                aday = EnUygunu(bos, profiller, ayar, seviye);
                if (aday is not null) break;
            }
            if (aday is null)
            {
                kalan.Add(bos);     // uygun kimse yoksa boş kalır
                continue;
            }
            // The profile counters are updated right after each assignment, so later slots in this
            // loop see the new load and the daily-single-duty rule.
            NobetIslemleri.Ata(bos.Gun, bos.YerNo, aday.Ogretmen.No);
            aday.Nobet += 1;
            aday.NobetGunleri.Add(bos.Gun);
            atanan++;
            if (seviye > 0) gevsetilen++;
        }

        // Balancing runs before quality improvement: Dengele changes per-teacher counts, while
        // swaps and rotations keep them fixed.
        Dengele(profiller, ayar);             // nöbet sayılarını dengeler
        KaliteyiIyilestir(profiller, ayar);   // hedefli takas/rotasyon
        // Son durumda yalnızca gevşetilerek uygun olan görevler raporlanır.
        gevsetilen = GevsetilmisGorevSayisi(profiller, ayar);
        // Atanan counts only the greedy assignments; later moves reassign cells without changing
        // how many are filled.
        return new Sonuc(atanan, korunan, gevsetilen, kalan);
    }

    /// <summary>Mevcut nöbetlerden yalnızca gevşetilmiş bir seviyede uygun olanların sayısı.
    /// 0 → tüm kurallara uygun dağılım.</summary>
    private static int GevsetilmisGorevSayisi(
        Dictionary<int, Profil> profiller, NobetAyarlari ayar)
    {
        VeriDeposu depo = VeriDeposu.Aktif;
        int g = 0;
        // Re-derives each assigned cell's lowest level with the holder ignored as a conflict;
        // cells fitting at no level (-1), with a missing place, or with an unprofiled teacher are
        // not counted.
        foreach (Nobet n in depo.TumNobetler.Where(x => x.OgretmenNo > 0))
        {
            NobetYeri? yer = depo.NobetYeriIle(n.NobetYeriNo);
            if (yer is null || !profiller.TryGetValue(n.OgretmenNo, out Profil? p)) continue;
            if (EnDusukSeviye(p, new BosGorev(n.Gun, n.NobetYeriNo), yer, ayar, n.OgretmenNo) > 0)
                g++;
        }
        return g;
    }


    /// <summary>
    /// Takas ve üçlü rotasyonla gevşetilmiş nöbetleri iyileştirmeye çalışır;
    /// toplam deneme sayısı bir bütçeyle sınırlıdır.
    /// </summary>
    private static void KaliteyiIyilestir(Dictionary<int, Profil> profiller, NobetAyarlari ayar)
    {
        // toplam deneme tavanı
        int butce = 50000;
        // The budget is shared across all rounds through ref. Each round rebuilds the unlocked
        // list and tries a single improving swap first, falling back to a rotation only when no
        // swap helps.
        for (int tur = 0; tur < 100; tur++)
        {
            List<Nobet> uygun = VeriDeposu.Aktif.TumNobetler
                .Where(x => x.OgretmenNo > 0 && !x.Kilitli).ToList();
            if (!TakasDene(uygun, profiller, ayar) && !RotasyonDene(uygun, profiller, ayar, ref butce))
                return;
        }
    }

    /// <summary>İki nöbetin öğretmenlerini takas eder; seviye toplamı düşerse kabul eder, yoksa geri alır.</summary>
    private static bool TakasDene(List<Nobet> liste, Dictionary<int, Profil> profiller, NobetAyarlari ayar)
    {
        foreach (Nobet a in liste)
        {
            // Cells already at level 0 cannot improve; cells at -1 are skipped as well.
            int sevAlmas = Seviye(a, profiller, ayar);
            if (sevAlmas <= 0) continue;            // zaten temiz
            foreach (Nobet b in liste)
            {
                if (ReferenceEquals(a, b) || a.OgretmenNo == b.OgretmenNo) continue;
                int sevVerir = Seviye(b, profiller, ayar);
                int onceki = sevAlmas + sevVerir;
                (a.OgretmenNo, b.OgretmenNo) = (b.OgretmenNo, a.OgretmenNo);
                GunleriYenile(profiller);
                if (KabulEdilirMi(onceki, ayar, profiller, a, b)) return true;
                // geri al — iyileşmedi
                (a.OgretmenNo, b.OgretmenNo) = (b.OgretmenNo, a.OgretmenNo);
                GunleriYenile(profiller);
            }
        }
        return false;
    }

    /// <summary>Üç nöbet arasında öğretmenleri iki yönde döndürmeyi dener; bütçe bitince durur.</summary>
    private static bool RotasyonDene(List<Nobet> liste, Dictionary<int, Profil> profiller,
                                     NobetAyarlari ayar, ref int butce)
    {
        foreach (Nobet a in liste)
        {
            if (butce <= 0) return false;            // toplam deneme tavanı
            int sevA = Seviye(a, profiller, ayar);
            if (sevA <= 0) continue;
            foreach (Nobet b in liste)
            {
                if (ReferenceEquals(a, b) || b.OgretmenNo == a.OgretmenNo) continue;
                int sevB = Seviye(b, profiller, ayar);
                foreach (Nobet c in liste)
                {
                    if (ReferenceEquals(c, a) || ReferenceEquals(c, b)) continue;
                    if (c.OgretmenNo == a.OgretmenNo || c.OgretmenNo == b.OgretmenNo) continue;
                    // The budget is charged once per (a, b, c) triple before both directions are
                    // tried, so one charge covers two trials.
                    if (--butce <= 0) return false;
                    int onceki = sevA + sevB + Seviye(c, profiller, ayar);

                    void DenemeUygula(int oa, int ob, int oc)
                    {
                        a.OgretmenNo = oa; b.OgretmenNo = ob; c.OgretmenNo = oc;
                    }

                    // The original owners are captured first so both directions start from the
                    // same state. Forward: a takes b's teacher, b takes c's, and c takes a's.
                    int ilkA = a.OgretmenNo, ilkB = b.OgretmenNo, ilkC = c.OgretmenNo;
                    foreach (bool ileri in new[] { true, false })
                    {
                        if (ileri) DenemeUygula(ilkB, ilkC, ilkA);   // ileri döngü
                        else DenemeUygula(ilkC, ilkA, ilkB);         // ters döngü
                        GunleriYenile(profiller);
                        if (KabulEdilirMi(onceki, ayar, profiller, a, b, c)) return true;

                        DenemeUygula(ilkA, ilkB, ilkC);              // geri al
                        GunleriYenile(profiller);
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// A trial is accepted only if every touched cell still fits at some level and the summed level
    /// strictly drops. For example, levels 2+0 becoming 0+1 passes (1 &lt; 2), while 1+1 does not.
    /// </summary>
    private static bool KabulEdilirMi(int oncekiToplam, NobetAyarlari ayar,
                                      Dictionary<int, Profil> profiller, params Nobet[] nobetler)
    {
        int toplam = 0;
        foreach (Nobet n in nobetler)
        {
            int s = Seviye(n, profiller, ayar);
            if (s < 0) return false;              // hiçbir seviyede uygun değil — red
            toplam += s;
        }
        if (toplam >= oncekiToplam) return false;
        // Uygun ignores duplicate and same-day conflicts for a teacher already in the cell, so
        // each new owner's whole schedule is checked here.
        return nobetler.All(n => CizelgeGecerliMi(n.OgretmenNo, ayar));
    }

    private static int Seviye(Nobet n, Dictionary<int, Profil> profiller, NobetAyarlari ayar)
    {
        NobetYeri? yer = VeriDeposu.Aktif.NobetYeriIle(n.NobetYeriNo);
        // Returns -1 when the place or the teacher's profile is missing, which KabulEdilirMi
        // treats as a rejection.
        if (yer is null || !profiller.TryGetValue(n.OgretmenNo, out Profil? p)) return -1;
        return EnDusukSeviye(p, new BosGorev(n.Gun, n.NobetYeriNo), yer, ayar, n.OgretmenNo);
    }

    /// <summary>Bir öğretmenin çizelgesi sert kurallara uyuyor mu:
    /// aynı gün aynı yerde iki nöbet olmasın; GunlukTekNobet açıksa aynı günde iki nöbet de olmasın.</summary>
    private static bool CizelgeGecerliMi(int ogretmenNo, NobetAyarlari ayar)
    {
        // Scans the whole store, so it also sees duties outside the trial list, including locked
        // ones.
        List<Nobet> benim = VeriDeposu.Aktif.TumNobetler.Where(n => n.OgretmenNo == ogretmenNo).ToList();
        if (ayar.GunlukTekNobet &&
            benim.GroupBy(n => n.Gun).Any(gr => gr.Count() > 1)) return false;
        return !benim.GroupBy(n => (n.Gun, n.NobetYeriNo)).Any(gr => gr.Count() > 1);
    }

    /// <summary>
    /// Rebuilds every profile's day set from scratch, which is simpler than patching sets after a
    /// swap where one teacher may hold other duties on the same day.
    /// </summary>
    private static void GunleriYenile(Dictionary<int, Profil> profiller)
    {
        foreach (Profil p in profiller.Values) p.NobetGunleri.Clear();
        foreach (Nobet n in VeriDeposu.Aktif.TumNobetler.Where(x => x.OgretmenNo > 0))
            if (profiller.TryGetValue(n.OgretmenNo, out Profil? p)) p.NobetGunleri.Add(n.Gun);
    }
    /// <summary>
    /// Kilitsiz nöbetleri, fazla nöbeti olandan en az iki eksiği olan ve en az onun
    /// kadar uygun seviyedeki öğretmene aktarır; değişiklik kalmayana dek sürer.
    /// </summary>
    private static void Dengele(Dictionary<int, Profil> profiller, NobetAyarlari ayar)
    {
        VeriDeposu depo = VeriDeposu.Aktif;
        // Each round works on a snapshot list, because cells are reassigned while iterating; up to
        // 500 rounds run until a round makes no move.
        for (int tur = 0; tur < 500; tur++)
        {
            bool degisti = false;
            foreach (Nobet? n in depo.TumNobetler.Where(x => x.OgretmenNo > 0 && !x.Kilitli).ToList())
            {
                if (!profiller.TryGetValue(n.OgretmenNo, out Profil? veren)) continue;
                var yer = depo.NobetYeriIle(n.NobetYeriNo);
                if (yer is null) continue;
                var gorev = new BosGorev(n.Gun, n.NobetYeriNo);
                int verenSeviye = EnDusukSeviye(veren, gorev, yer, ayar, n.OgretmenNo);
                if (verenSeviye < 0) continue;

                // The receiver must hold at least two fewer duties. With 5 versus 3, the move
                // leaves 4 and 4; with 5 versus 4 it would only reverse the gap, so it is refused.
                // The receiver must also fit at a level no worse than the giver's.
                var alan = profiller.Values
                    .Where(p => p.Ogretmen.No != veren.Ogretmen.No)
                    .Where(p => p.Nobet + 1 < veren.Nobet)
                    // alan, verenin seviyesinden daha kötü bir seviyede olmamalı
                    .Where(p => EnDusukSeviye(p, gorev, yer, ayar) is { } s && s >= 0 && s <= verenSeviye)
                    .OrderBy(p => p.Nobet)
                    .ThenBy(p => GunPuani(p, n.Gun, ayar.GunTercihi))
                    .ThenBy(p => p.Ogretmen.KayitNo)
                    .FirstOrDefault();
                if (alan is null) continue;

                n.OgretmenNo = alan.Ogretmen.No;
                veren.Nobet -= 1;
                // The cell already carries the new owner here, so this checks only the giver's
                // other duties before removing the day from the giver's set.
                if (!depo.TumNobetler.Any(x => x.Gun == n.Gun && x.OgretmenNo == veren.Ogretmen.No))
                    veren.NobetGunleri.Remove(n.Gun);
                alan.Nobet += 1;
                alan.NobetGunleri.Add(n.Gun);
                degisti = true;
            }
            if (!degisti) return;   // stabil
        }
    }

    /// <summary>
    /// Returns the first level from 0 to 4 at which the teacher fits, or -1 if none does. Passing
    /// the cell's current holder makes that holder's own assignment count neither as a duplicate
    /// nor as an extra duty.
    /// </summary>
    private static int EnDusukSeviye(Profil p, BosGorev gorev, NobetYeri yer, NobetAyarlari ayar,
                                     int yoksayilanOgretmenNo = 0)
    {
        bool hucredekiKendisi = p.Ogretmen.No == yoksayilanOgretmenNo;
        for (int seviye = 0; seviye <= SonGevsetmeSeviyesi; seviye++)
            if (Uygun(p, gorev, yer, ayar, seviye, hucredekiKendisi)) return seviye;
        return -1;
    }

    private static Profil? EnUygunu(BosGorev gorev, Dictionary<int, Profil> profiller,
                                    NobetAyarlari ayar, int seviye)
    {
        NobetYeri? yer = VeriDeposu.Aktif.NobetYeriIle(gorev.YerNo);
        if (yer is null) return null;
        // Ordered by fewest duties, then building match, then day preference, then whether the
        // teacher is already on duty that day (relevant when the daily-single rule is off), then
        // KayitNo for a stable result.
        return profiller.Values
            .Where(p => Uygun(p, gorev, yer, ayar, seviye))
            .OrderBy(p => p.Nobet)                              // denge önceliği
            .ThenBy(p => BinaUyumu(p, gorev.Gun, yer) ? 0 : 1)
            .ThenBy(p => GunPuani(p, gorev.Gun, ayar.GunTercihi))
            .ThenBy(p => p.NobetGunleri.Contains(gorev.Gun) ? 1 : 0)
            .ThenBy(p => p.Ogretmen.KayitNo)
            .FirstOrDefault();
    }

    /// <summary>Görev için en sıkı seviyede (0) uygun aday sayısı.</summary>
    private static int AdaySayisi(BosGorev gorev, Dictionary<int, Profil> profiller, NobetAyarlari ayar)
    {
        NobetYeri? yer = VeriDeposu.Aktif.NobetYeriIle(gorev.YerNo);
        // A missing place yields zero candidates, so such slots sort first; EnUygunu later returns
        // null for them and they stay empty.
        if (yer is null) return 0;
        return profiller.Values.Count(p => Uygun(p, gorev, yer, ayar, 0));
    }

    /// <summary>
    /// hucredekiKendisi=true: öğretmen bu hücrede zaten atanmış; kendi ataması
    /// çakışma ya da fazladan nöbet sayılmaz.
    /// </summary>
    private static bool Uygun(Profil p, BosGorev gorev, NobetYeri yer, NobetAyarlari ayar, int seviye,
                              bool hucredekiKendisi = false)
    {
        Ogretmen ogretmen = p.Ogretmen;
        // The exemption, closed-day, closed-place and same-cell checks apply at every level and
        // are never relaxed.
        if (ogretmen.NobetMuaf) return false;
        if (!ogretmen.NobetGunuAcikMi(gorev.Gun)) return false;         // nöbet günü kapalı
        if (!ogretmen.NobetYeriAcikMi(yer.No)) return false;            // nöbet yeri kapalı
        if (!hucredekiKendisi && VeriDeposu.Aktif.TumNobetler.Any(n =>
            n.Gun == gorev.Gun && n.NobetYeriNo == yer.No && n.OgretmenNo == ogretmen.No))
            return false;                                               // aynı yere iki kez

        // kendi hücresini saymadan haftalık sınır kontrolü
        int digerNobetSayisi = hucredekiKendisi ? p.Nobet - 1 : p.Nobet;
        // The own cell is subtracted before the weekly limit is compared. With HaftalikMaks 3 and
        // Nobet 3, the current holder counts 2 and passes, while an outsider with 3 fails below
        // level 4.
        if (seviye < 4 && ayar.HaftalikMaks > 0 && digerNobetSayisi >= ayar.HaftalikMaks)
            return false;                                 // haftalık sınır
        if (seviye < 3 && ayar.GecmisiGozet && p.GecmisYerler.Contains(yer.No)) return false;   // önceki haftalarda tutulan yer
        if (seviye < 2 && ayar.SadeceDersGunu && p.GunlukDers[gorev.Gun] == 0) return false;
        if (seviye < 1 && ayar.AyniBinaTercihi && !BinaUyumu(p, gorev.Gun, yer)) return false;
        // The daily-single-duty rule is hard and does not relax with the level; for the current
        // holder it is left to CizelgeGecerliMi.
        if (!hucredekiKendisi && ayar.GunlukTekNobet && p.NobetGunleri.Contains(gorev.Gun)) return false;
        return true;
    }

    private static bool BinaUyumu(Profil p, int gun, NobetYeri yer)
    {
        // A place without a building, or a store with no buildings, passes every teacher.
        if (yer.BinaNo == 0 || VeriDeposu.Aktif.BinaSayisi == 0) return true; // bina girilmemiş → tarafsız
        HashSet<int> gunlukBinalar = p.GunlukBinalar[gun];
        // A teacher with no building-bound lessons that day fits any building.
        return gunlukBinalar.Count == 0 || gunlukBinalar.Contains(yer.BinaNo);
    }

    /// <summary>Küçük = daha çok tercih; gün tercihi yoksa etkisiz.</summary>
    private static int GunPuani(Profil p, int gun, NobetGunTercihi tercih)
    {
        if (tercih == NobetGunTercihi.Farketmez) return 0;     // tercih yok → nötr
        int sira = p.GunYukSirasi[gun];
        if (sira < 0) return int.MaxValue;                   // o gün dersi hiç yok
        // Ranks run from 0 for the lightest lesson day. EnAzDersGunu favours low ranks; the other
        // preference negates them so heavy days sort first; days without lessons always sort last.
        return tercih == NobetGunTercihi.EnAzDersGunu ? sira : -sira;
    }

    private static List<BosGorev> GorevleriCikar(int aktifGun)
    {
        VeriDeposu depo = VeriDeposu.Aktif;
        var liste = new List<BosGorev>();
        foreach (NobetYeri yer in depo.NobetYeriListesi)     // nöbet yeri sırasıyla
        {
            for (int gun = 1; gun <= aktifGun; gun++)
            {
                // A negative need counts as zero. One slot is added per missing teacher, so need 3
                // with 1 filled gives 2 slots, and an overfilled cell gives none.
                int ihtiyac = Math.Max(0, yer.GunlukIhtiyac[gun]);
                int dolu = depo.TumNobetler.Count(n => n.Gun == gun && n.NobetYeriNo == yer.No && n.OgretmenNo > 0);
                for (int eksik = dolu; eksik < ihtiyac; eksik++)
                    liste.Add(new BosGorev(gun, yer.No));
            }
        }
        return liste;
    }

    private static Dictionary<int, Profil> ProfilleriCikar(int aktifGun, NobetGecmisi gecmis)
    {
        VeriDeposu depo = VeriDeposu.Aktif;
        // The hour count is clamped like the day count so the lesson-matrix loop stays within the
        // configured range.
        int toplamSaat = Math.Clamp(depo.Ayarlar.SaatSayisi, 1, Sabitler.SaatSayisi);
        var sonuc = new Dictionary<int, Profil>();
        foreach (Ogretmen ogretmen in depo.OgretmenListesi)
        {
            // Per-day arrays are indexed directly by day number starting at 1.
            var gunlukDers = new int[8];
            var gunlukBinalar = new HashSet<int>[8];
            for (int g = 0; g <= Sabitler.GunSayisi; g++) gunlukBinalar[g] = new HashSet<int>();

            for (int gun = 1; gun <= aktifGun; gun++)
                for (int saat = 1; saat <= toplamSaat; saat++)
                {
                    int dersNo = ogretmen.OrtakDersNoMatrisi[gun, saat];
                    if (dersNo == 0) continue;
                    gunlukDers[gun]++;
                    var ders = depo.OrtakDersIle(dersNo);
                    if (ders is not null)
                    {
                        int bina = BinaKurali.DersinBinasi(ders);
                        // Only lessons with a positive building number record a building; the
                        // others still count toward the day's lesson total.
                        if (bina > 0) gunlukBinalar[gun].Add(bina);
                    }
                }

            sonuc[ogretmen.No] = new Profil
            {
                Ogretmen = ogretmen,
                GunlukDers = gunlukDers,
                GunlukBinalar = gunlukBinalar,
                GunYukSirasi = YukSirasiCikar(gunlukDers, aktifGun),
                GecmisYerler = gecmis.Yerleri(ogretmen.No),
            };
        }
        return sonuc;
    }

    private static int[] YukSirasiCikar(int[] gunlukDers, int aktifGun)
    {
        var sira = new int[8];
        Array.Fill(sira, -1);
        int n = 0;
        // Days with lessons are ranked by count, ties by day number. Loads of 2, 5, 3 on days 1 to
        // 3 give ranks 0, 2, 1; lesson-free days keep -1.
        foreach (int gun in Enumerable.Range(1, aktifGun).Where(g => gunlukDers[g] > 0)
                                      .OrderBy(g => gunlukDers[g]).ThenBy(g => g)) // eşitlik → haftalık sıra
            sira[gun] = n++;
        return sira;
    }

    /// <summary>
    /// Tanı: mevcut nöbetlerde kurala aykırı olanlar (muaf birine, kapalı güne/yere verilmiş).
    /// Algoritma bunları KURMAZ; eskiden verilmiş nöbetler için rapor gerekir.
    /// </summary>
    public static IEnumerable<Ihlal> Denetle()
    {
        VeriDeposu depo = VeriDeposu.Aktif;
        // Evaluated lazily, so the store is read when the caller enumerates. Cells whose teacher
        // cannot be found are skipped, and each cell reports only its first matching reason.
        foreach (Nobet n in depo.TumNobetler.Where(x => x.OgretmenNo > 0))
        {
            Ogretmen? o = depo.OgretmenIle(n.OgretmenNo);
            if (o is null) continue;
            if (o.NobetMuaf) yield return new Ihlal(n.Gun, n.NobetYeriNo, n.OgretmenNo, "nöbetten muaf");
            else if (!o.NobetGunuAcikMi(n.Gun)) yield return new Ihlal(n.Gun, n.NobetYeriNo, n.OgretmenNo, "bu güne nöbet verilmiyor");
            else if (!o.NobetYeriAcikMi(n.NobetYeriNo)) yield return new Ihlal(n.Gun, n.NobetYeriNo, n.OgretmenNo, "bu yere nöbet verilmiyor");
        }
    }

    /// <summary>Bir boş hücre.</summary>
    public readonly record struct BosGorev(int Gun, int YerNo);

    /// <summary>Dağıtım özeti.</summary>
    public sealed record Sonuc(int Atanan, int Korunan, int Gevsetilen,
                               IReadOnlyList<BosGorev> BosKalanlar)
    {
        /// <summary>
        /// Counts kept duties plus those filled by the greedy pass.
        /// </summary>
        public int Toplam => Atanan + Korunan;
        public bool TamamMi => BosKalanlar.Count == 0;
    }

    /// <summary>Denetim satırı.</summary>
    public readonly record struct Ihlal(int Gun, int YerNo, int OgretmenNo, string Sebep);

    /// <summary>
    /// Per-teacher working state for one run. Nobet and NobetGunleri are mutable and must mirror
    /// the store's assignments; the other members are fixed when the profile is built.
    /// </summary>
    private sealed class Profil
    {
        public required Ogretmen Ogretmen { get; init; }
        public required int[] GunlukDers { get; init; }
        public required HashSet<int>[] GunlukBinalar { get; init; }
        public required int[] GunYukSirasi { get; init; }
        public required IReadOnlyCollection<int> GecmisYerler { get; init; }
        public int Nobet { get; set; }
        public HashSet<int> NobetGunleri { get; } = new();
        public int HaftalikDers => GunlukDers.Sum();
    }
}
