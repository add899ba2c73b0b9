/*
 * Builds repair suggestions for a shared lesson that still has unplaced weekly hours. Each
 * candidate change (opening a closed teacher hour, opening a lesson's block, changing an automat
 * option or the consecutive-hour limit) is applied in place on the shared VeriDeposu.Aktif data.
 * YerlesimKurtarma.DenemeYerlestir then measures the gain, and the change is undone before the
 * next candidate. Coz runs the search phases in a fixed order, and its blokDenenen set is shared
 * between phases so no block is tried twice. KapatmaTeshisi and BlokTeshisi give text diagnoses
 * without trial placement, and Uygula makes a chosen suggestion permanent and places the lesson
 * with KaliciYerlestir.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace AldaTec.Veri.Algoritma;

/// <summary>
/// Yerleşemeyen bir dersin eksik saatleri için çözüm önerileri üretir.
/// <para>Her öneri tek bir değişikliği (öğretmenin kapalı saatini açmak, bir bloğu bölünebilir
/// yapmak, bir otomat ayarını değiştirmek) geçici olarak uygulayıp dersin kaç saat
/// yerleşeceğini deneyerek ölçer; değişiklik her denemeden sonra geri alınır.</para>
/// </summary>
public static class DersCozumleyici
{
    /// <summary>
    /// Sort key for suggestions: a lower value comes first in Coz's ordering, whatever the gain.
    /// </summary>
    public enum Oncelik
    {
        /// <summary>Aynı sınıfa giren öğretmenlerden gelen öneriler.</summary>
        SinifIliskili = 0,
        /// <summary>Öğretmenin kapalı saati.</summary>
        OgretmenSaati = 1,
        /// <summary>Dersin veya çevresindeki derslerin bloğu.</summary>
        DersBloku = 2,
        /// <summary>Otomat ayarı.</summary>
        Ayar = 3,
    }

    /// <summary>
    /// Tells Uygula which change to make; the meaning of HedefNo, Saatler, Madde and YeniDeger in
    /// Cozum depends on it.
    /// </summary>
    public enum Eylem
    {
        /// <summary>
        /// Opens the closed hours in Saatler (or Saat if Saatler is empty) on day Gun for teacher
        /// HedefNo.
        /// </summary>
        OgretmenSaatiAc,
        /// <summary>
        /// Sets DevamliMi on the lesson HedefNo, which the suggestion texts describe as making its
        /// block splittable.
        /// </summary>
        BlokAc,
        /// <summary>
        /// Writes YeniDeger into automat option Madde and clears that option's teacher overrides.
        /// </summary>
        AyarDegistir,
        /// <summary>
        /// Sets MaksimumDersDevamliligi to YeniDeger.
        /// </summary>
        DevamlilikArtir
    }

    /// <param name="KazanilanSaat">Bunu uygulayınca dersin yerleşecek saati.</param>
    public sealed record Cozum(
        Oncelik Sira,
        Eylem Cins,
        string Baslik,
        string Aciklama,
        int KazanilanSaat,
        int Puan,
        int OrtakDersNo,
        int HedefNo = 0,
        int Gun = 0,
        int Saat = 0,
        int Madde = 0,
        int YeniDeger = 0,
        IReadOnlyList<int> Saatler = null);

    /// <summary>
    /// A window to open for one teacher on one day; Saatler lists only the closed hours inside the
    /// window, not the whole window.
    /// </summary>
    private readonly record struct AcilacakPencere(int Gun, IReadOnlyList<int> Saatler);

    /// <summary>Sınıf komşusu öğretmenlerin kapalı saatleri için toplam deneme sayısı.</summary>
    private const int SinifButcesi = 200;
    /// <summary>Uzak komşu öğretmenlerin kapalı saatleri için toplam deneme sayısı.</summary>
    private const int UzakButce = 80;
    /// <summary>Öğretmen-saati pencere denemesi sayısı.</summary>
    private const int OgretmenDenemeButcesi = 240;

    /// <summary>
    /// Dersin eksik saatleri için çözüm önerilerini getirir.
    /// <para>Deneme sırası: önce sınıf komşuları, sonra dersin öğretmenlerinin saat pencereleri,
    /// sonra bloklar, sonra ayarlar. Sonuç önceliğe, kazanılan saate ve puana göre sıralanır.</para>
    /// </summary>
    public static List<Cozum> Coz(int ortakDersNo, System.Threading.CancellationToken iptal = default)
    {
        // A missing lesson, or one whose placed hours already reach its weekly hours, gets an
        // empty list.
        var c = VeriDeposu.Aktif.OrtakDersIle(ortakDersNo);
        if (c == null || c.YerlesmisSaat >= c.HaftalikDersSaati)
            return new List<Cozum>();

        var liste = new List<Cozum>();
        // Seeded with the lesson's own number so the neighbour block phases skip it; BloklariDene
        // tries its own block separately.
        HashSet<int> blokDenenen = [c.No];

        SinifKomsulariniDene(c, liste, blokDenenen, iptal);
        OgretmenSaatleriniDene(c, liste, iptal);
        BloklariDene(c, liste, blokDenenen, iptal);
        AyarlariDene(c, liste, iptal);
        // Sira ascending puts class-related suggestions first; within a tier the larger gain comes
        // first, then the lower Puan, so Puan works as a cost.
        return liste
            .OrderBy(x => x.Sira)
            .ThenByDescending(x => x.KazanilanSaat)
            .ThenBy(x => x.Puan)
            .ToList();
    }

    /// <summary>
    /// Works in three passes over the class's free hours: closed hours of teachers who teach the
    /// same class, neighbour blocks that could be split into a free hour, then closed hours of
    /// teachers reached through the lesson's own teachers' other classes.
    /// </summary>
    private static void SinifKomsulariniDene(OrtakDers c, List<Cozum> liste, HashSet<int> blokDenenen, CancellationToken iptal)
    {
        var bosluklar = SinifBosluklari(c);
        if (bosluklar.Count == 0)
            return;

        var kendi = new HashSet<int>();
        // OgretmenNolari is read from index 1 up to OgretmenSayisi; the lesson's own teachers are
        // excluded from all neighbour lists.
        for (int i = 1; i <= c.OgretmenSayisi; i++)
            kendi.Add(c.OgretmenNolari[i]);

        var komsular = SinifKomsulari(c, kendi);
        // Teachers already counted as class neighbours are kept out of the far-neighbour pass so
        // none is tried twice.
        var siniftakiler = komsular.Select(k => k.Ogretmen.No).ToHashSet();
        int aktifSaat = YerlesimKurtarma.AktifSaat();
        int deneme = 0;

        // SinifKomsulari can return one teacher once per lesson, so teachers are deduplicated
        // here; each closed hour is tried once per teacher.
        foreach (var t in komsular.Select(k => k.Ogretmen).DistinctBy(t => t.No))
        {
            foreach (var (gun, saat) in bosluklar)
            {
                if (iptal.IsCancellationRequested)
                    return;
                // Leaves only the inner loop; later teachers still enter it but stop at once, so
                // no trial runs after SinifButcesi is reached.
                if (deneme >= SinifButcesi)
                    break;
                // Only a closed hour with no lesson of the teacher in it is worth opening; a busy
                // hour would not free anything.
                if (!t.KapaliMatrisi[gun, saat] || t.OrtakDersNoMatrisi[gun, saat] != 0)
                    continue;

                deneme++;
                int kazanc = SaatiAcipDene(c, t, gun, saat);
                if (kazanc <= 0)
                    continue;

                var (puan, not) = SaatUygunlugu(t, gun, saat, aktifSaat);
                liste.Add(new Cozum(Oncelik.SinifIliskili, Eylem.OgretmenSaatiAc,
                    $"{t.AdiSoyadi} — {YerlesimKurtarma.GunAdi(gun)} {saat}. saat",
                    $"Bu öğretmen aynı sınıfa giriyor ve sınıfın boş olduğu bu saatte kapalı. " +
                    $"Kapatma kaldırılırsa dersi boşluğa kayabiliyor ve {YerlesimKurtarma.Ad(c)} {kazanc} saat yerleşiyor. {not}",
                    kazanc, puan, c.No, t.No, gun, saat, 0, 0, [saat]));
            }
        }

        // Here each (teacher, lesson) pair counts, because the block belongs to the lesson, not to
        // the teacher.
        foreach (var (t, ders) in komsular)
        {
            if (iptal.IsCancellationRequested)
                return;
            if (ders.DevamliMi || !BlokVarMi(ders))
                continue;

            // A default tuple has Gun 0, meaning the teacher is free in none of the class's gaps;
            // the Gun check runs first, so such a lesson is not marked as tried and BloklariDene
            // may still try it.
            var bosluk = bosluklar.FirstOrDefault(b => OgretmenBostaMi(t, b.Gun, b.Saat));
            if (bosluk.Gun == 0 || !blokDenenen.Add(ders.No))
                continue;

            // The flag is reset right after the trial so the data is left as it was; the flag
            // value set here is the one Uygula sets for BlokAc.
            ders.DevamliMi = true;
            int kazanc = YerlesimKurtarma.DenemeYerlestir(c);
            ders.DevamliMi = false;
            if (kazanc <= 0)
                continue;

            int parca = EnBuyukParca(ders);
            liste.Add(new Cozum(Oncelik.SinifIliskili, Eylem.BlokAc,
                $"{YerlesimKurtarma.Ad(ders)} — {parca} saatlik blok ({t.AdiSoyadi})",
                $"{t.AdiSoyadi} sınıfın boş olduğu {YerlesimKurtarma.GunAdi(bosluk.Gun)} {bosluk.Saat}. saatte boşta, ama dersi {parca} saatlik blok olduğu için o tek " +
                $"boşluğa sığmıyor. Blok bölünebilir yapılırsa parçalardan biri boşluğa kayar ve {YerlesimKurtarma.Ad(c)} {kazanc} saat yerleşir.",
                kazanc, 100 - parca, c.No, ders.No, bosluk.Gun, bosluk.Saat, 0, 0, null));
        }

        // The far-neighbour pass has its own budget, UzakButce; unlike the first pass, reaching it
        // ends the whole method.
        deneme = 0;
        foreach (var t in UzakKomsular(c, kendi, siniftakiler))
        {
            foreach (var (gun, saat) in bosluklar)
            {
                if (iptal.IsCancellationRequested)
                    return;
                if (deneme >= UzakButce)
                    return;
                if (!t.KapaliMatrisi[gun, saat] || t.OrtakDersNoMatrisi[gun, saat] != 0)
                    continue;

                deneme++;
                int kazanc = SaatiAcipDene(c, t, gun, saat);
                if (kazanc <= 0)
                    continue;

                var (puan, not) = SaatUygunlugu(t, gun, saat, aktifSaat);
                liste.Add(new Cozum(Oncelik.OgretmenSaati, Eylem.OgretmenSaatiAc,
                    $"{t.AdiSoyadi} — {YerlesimKurtarma.GunAdi(gun)} {saat}. saat",
                    $"Bu öğretmen dersin öğretmeniyle sınıf paylaşıyor. Sınıfın boş olduğu bu " +
                    $"saatteki kapatma kaldırılırsa zincirleme yer açılıyor ve {kazanc} saat " +
                    $"yerleşiyor. {not}",
                    kazanc, 200 + puan, c.No, t.No, gun, saat, 0, 0, [saat]));
            }
        }
    }

    /// <summary>
    /// Lists in day-major order every (day, hour) within the active week where
    /// YerlesimKurtarma.SiniflarBosMu reports the lesson's classes free. The order decides which
    /// gap is tried first and which FirstOrDefault returns.
    /// </summary>
    private static List<(int Gun, int Saat)> SinifBosluklari(OrtakDers c)
    {
        var liste = new List<(int Gun, int Saat)>();
        int aktifGun = YerlesimKurtarma.AktifGun();
        int aktifSaat = YerlesimKurtarma.AktifSaat();
        for (int gun = 1; gun <= aktifGun; gun++)
            for (int saat = 1; saat <= aktifSaat; saat++)
                if (YerlesimKurtarma.SiniflarBosMu(c, gun, saat))
                    liste.Add((gun, saat));
        return liste;
    }

    /// <summary>
    /// A teacher counts as free only if the hour has none of their lessons, is not closed, and has
    /// the HareketliMatrisi flag set.
    /// </summary>
    private static bool OgretmenBostaMi(Ogretmen t, int gun, int saat) =>
        t.OrtakDersNoMatrisi[gun, saat] == 0 && !t.KapaliMatrisi[gun, saat] && t.HareketliMatrisi[gun, saat];

    /// <summary>
    /// Opens one hour, measures the gain and restores the hour. The closed flag is restored as true
    /// because callers only pass hours that were closed. The HareketliMatrisi flag is saved and
    /// written back as it was.
    /// </summary>
    private static int SaatiAcipDene(OrtakDers c, Ogretmen t, int gun, int saat)
    {
        bool hareketli = t.HareketliMatrisi[gun, saat];
        t.KapaliMatrisi[gun, saat] = false;
        t.HareketliMatrisi[gun, saat] = true;
        int kazanc = YerlesimKurtarma.DenemeYerlestir(c);
        t.KapaliMatrisi[gun, saat] = true;
        t.HareketliMatrisi[gun, saat] = hareketli;
        return kazanc;
    }

    /// <summary>
    /// Pairs each outside teacher with each lesson they teach in any of this lesson's classes. The
    /// seen set is keyed by (teacher, lesson), so one teacher can appear several times. Classes or
    /// teachers the store cannot resolve are skipped.
    /// </summary>
    private static List<(Ogretmen Ogretmen, OrtakDers Ders)> SinifKomsulari(OrtakDers c, HashSet<int> kendi)
    {
        var liste = new List<(Ogretmen Ogretmen, OrtakDers Ders)>();
        var gorulen = new HashSet<(int, int)>();
        for (int i = 1; i <= c.SinifSayisi; i++)
        {
            var sinif = VeriDeposu.Aktif.SinifIle(c.SinifNolari[i]);
            if (sinif == null)
                continue;
            foreach (var ders in OrtakDersIslemleri.SinifinDersleri(sinif.No))
            {
                if (ders.No == c.No)
                    continue;
                for (int k = 1; k <= ders.OgretmenSayisi; k++)
                {
                    int ogretmenNo = ders.OgretmenNolari[k];
                    if (kendi.Contains(ogretmenNo) || !gorulen.Add((ogretmenNo, ders.No)))
                        continue;
                    var t = VeriDeposu.Aktif.OgretmenIle(ogretmenNo);
                    if (t != null)
                        liste.Add((t, ders));
                }
            }
        }
        return liste;
    }

    /// <summary>
    /// Collects, once each, teachers of lessons held in the classes of any lesson taught by this
    /// lesson's teachers. Own teachers and the class neighbours found by SinifKomsulari are
    /// excluded.
    /// </summary>
    private static List<Ogretmen> UzakKomsular(OrtakDers c, HashSet<int> kendi, HashSet<int> siniftakiler)
    {
        var liste = new List<Ogretmen>();
        var gorulen = new HashSet<int>();
        for (int i = 1; i <= c.OgretmenSayisi; i++)
        {
            var ogretmen = VeriDeposu.Aktif.OgretmenIle(c.OgretmenNolari[i]);
            if (ogretmen == null)
                continue;
            foreach (var ders in OrtakDersIslemleri.OgretmeninDersleri(ogretmen.No))
            {
                for (int s = 1; s <= ders.SinifSayisi; s++)
                {
                    foreach (var komsuDers in OrtakDersIslemleri.SinifinDersleri(ders.SinifNolari[s]))
                    {
                        for (int k = 1; k <= komsuDers.OgretmenSayisi; k++)
                        {
                            int no = komsuDers.OgretmenNolari[k];
                            if (kendi.Contains(no) || siniftakiler.Contains(no) || !gorulen.Add(no))
                                continue;
                            var t = VeriDeposu.Aktif.OgretmenIle(no);
                            if (t != null)
                                liste.Add(t);
                        }
                    }
                }
            }
        }
        return liste;
    }

    /// <summary>
    /// Tries windows of closed hours for the lesson's own teachers. Window lengths follow the
    /// lesson's piece sizes, so a block can fit into the opened hours. OgretmenDenemeButcesi is
    /// shared across all teachers, not counted per teacher.
    /// </summary>
    private static void OgretmenSaatleriniDene(OrtakDers c, List<Cozum> liste, CancellationToken iptal)
    {
        int aktifGun = YerlesimKurtarma.AktifGun();
        int aktifSaat = YerlesimKurtarma.AktifSaat();
        var boyutlar = ParcaBoyutlari(c);
        int deneme = 0;

        for (int i = 1; i <= c.OgretmenSayisi; i++)
        {
            var t = VeriDeposu.Aktif.OgretmenIle(c.OgretmenNolari[i]);
            if (t == null)
                continue;

            // Windows of different lengths can cover the same set of closed hours; the "day:hours"
            // key keeps each set to one trial per teacher.
            var denenen = new HashSet<string>();
            foreach (var p in Pencereler(c, t, boyutlar, aktifGun, aktifSaat))
            {
                if (iptal.IsCancellationRequested)
                    return;
                if (deneme >= OgretmenDenemeButcesi)
                    return;
                if (!denenen.Add($"{p.Gun}:{string.Join(",", p.Saatler)}"))
                    continue;

                deneme++;
                // Every hour in p.Saatler was closed, so restoring the closed flag to true is
                // exact; only HareketliMatrisi values need saving.
                var hareketli = new bool[p.Saatler.Count];
                for (int k = 0; k < p.Saatler.Count; k++)
                {
                    int saat = p.Saatler[k];
                    hareketli[k] = t.HareketliMatrisi[p.Gun, saat];
                    t.KapaliMatrisi[p.Gun, saat] = false;
                    t.HareketliMatrisi[p.Gun, saat] = true;
                }
                int kazanc = YerlesimKurtarma.DenemeYerlestir(c);
                for (int k = 0; k < p.Saatler.Count; k++)
                {
                    int saat = p.Saatler[k];
                    t.KapaliMatrisi[p.Gun, saat] = true;
                    t.HareketliMatrisi[p.Gun, saat] = hareketli[k];
                }

                if (kazanc > 0)
                    liste.Add(PencereCozumu(c, t, p, kazanc, aktifSaat));
            }
        }
    }

    /// <summary>
    /// Yields windows lazily, per piece size ascending, then per day and start hour. A window must
    /// fit within the active hours and every class's day range. It is rejected if the teacher
    /// teaches in any hour of it and yielded only if it holds at least one closed hour. Example:
    /// size 3 at hours 2–4 with 2 and 4 closed and 3 free yields (day, [2, 4]).
    /// </summary>
    private static IEnumerable<AcilacakPencere> Pencereler(OrtakDers c, Ogretmen t, IReadOnlyList<int> boyutlar, int aktifGun, int aktifSaat)
    {
        foreach (int uzunluk in boyutlar)
        {
            for (int gun = 1; gun <= aktifGun; gun++)
            {
                for (int saat = 1; saat + uzunluk - 1 <= aktifSaat; saat++)
                {
                    if (!SinifAraliktaMi(c, gun, saat, uzunluk))
                        continue;

                    var kapali = new List<int>(uzunluk);
                    bool uygun = true;
                    for (int i = 0; i < uzunluk; i++)
                    {
                        int s = saat + i;
                        if (t.OrtakDersNoMatrisi[gun, s] != 0)
                        {
                            uygun = false;
                            break;
                        }
                        if (t.KapaliMatrisi[gun, s])
                            kapali.Add(s);
                    }
                    if (uygun && kapali.Count > 0)
                        yield return new AcilacakPencere(gun, kapali);
                }
            }
        }
    }

    /// <summary>
    /// Requires the window to lie inside each class's first-to-last hour for that day. A
    /// non-positive bound means the class has no hours that day, and the window is rejected.
    /// Unresolvable classes are skipped, so a lesson with none passes.
    /// </summary>
    private static bool SinifAraliktaMi(OrtakDers c, int gun, int saat, int uzunluk)
    {
        for (int i = 1; i <= c.SinifSayisi; i++)
        {
            var sinif = VeriDeposu.Aktif.SinifIle(c.SinifNolari[i]);
            if (sinif == null)
                continue;
            int ilk = sinif.GunlukIlkSaat[gun];
            int son = sinif.GunlukSonSaat[gun];
            if (ilk <= 0 || son <= 0)
                return false;
            if (saat < ilk || saat + uzunluk - 1 > son)
                return false;
        }
        return true;
    }

    private static Cozum PencereCozumu(OrtakDers c, Ogretmen t, AcilacakPencere p, int kazanc, int aktifSaat)
    {
        var saatler = p.Saatler;
        // The score is taken for the first opened hour only. Each extra opened hour adds 5, so
        // opening 3 hours adds 10.
        var (puan, not) = SaatUygunlugu(t, p.Gun, saatler[0], aktifSaat);
        puan += (saatler.Count - 1) * 5;
        string saatMetni = saatler.Count == 1
            ? $"{saatler[0]}. saat"
            : $"{string.Join(", ", saatler)}. saatler ({saatler.Count} saat açılır)";
        return new Cozum(Oncelik.OgretmenSaati, Eylem.OgretmenSaatiAc,
            $"{t.AdiSoyadi} — {YerlesimKurtarma.GunAdi(p.Gun)} {saatMetni}",
            $"Bu saatteki kapatma kaldırılırsa {kazanc} saat yerleşir. {not}",
            kazanc, puan, c.No, t.No, p.Gun, saatler[0], 0, 0, [.. saatler]);
    }

    /// <summary>
    /// Returns the distinct positive piece sizes of the effective placement form in ascending
    /// order, reading from index 1. Example: a form with pieces 2, 2, 1 gives [1, 2]. An empty
    /// result falls back to [1], so Pencereler always has a length to try.
    /// </summary>
    private static IReadOnlyList<int> ParcaBoyutlari(OrtakDers c)
    {
        int[] bicim = YerlesmeBicimiYardimcisi.EtkinBicim(c);
        var boyutlar = new SortedSet<int>();
        for (int i = 1; i < bicim.Length; i++)
            if (bicim[i] > 0)
                boyutlar.Add(bicim[i]);
        if (boyutlar.Count == 0)
            boyutlar.Add(1);
        return [.. boyutlar];
    }

    /// <summary>
    /// Scores the cost of opening one hour, lower being better. The hour's neighbours are checked
    /// first, so a day with lessons scores 0 if the hour touches one of them. Without lessons that
    /// day the score is 100, since the teacher would have to come in.
    /// </summary>
    private static (int Puan, string Not) SaatUygunlugu(Ogretmen t, int gun, int saat, int aktifSaat)
    {
        int ilk = 0;
        int son = 0;
        for (int s = 1; s <= aktifSaat; s++)
        {
            if (t.OrtakDersNoMatrisi[gun, s] != 0)
            {
                if (ilk == 0)
                    ilk = s;
                son = s;
            }
        }

        if (ilk == 0)
            return (100, "Öğretmenin o gün hiç dersi yok — okula gelmesi gerekir.");

        if ((saat > 1 && t.OrtakDersNoMatrisi[gun, saat - 1] != 0) ||
            (saat < aktifSaat && t.OrtakDersNoMatrisi[gun, saat + 1] != 0))
            return (0, "Öğretmen o gün zaten okulda ve saat dersine bitişik — boşluk açılmaz.");

        // Counts the hours between the opened hour and the nearest lesson when it lies outside the
        // lesson span; inside the span it counts 1. Example: lessons at 3–5 with hour 8 gives
        // 8-5-1 = 2 and score 12; hour 1 gives 3-1-1 = 1 and score 11.
        int bosluk = saat < ilk ? ilk - saat - 1 : saat > son ? saat - son - 1 : 1;
        return (10 + bosluk, $"Öğretmen o gün okulda ({YerlesimKurtarma.GunAdi(gun)} {ilk}–{son}. saat) " +
            $"ama bu saat dersine bitişik değil; {bosluk} saat boşluk açılır.");
    }

    /// <summary>
    /// Reports, for the first of the lesson's teachers whose open hours do not exceed their weekly
    /// lesson hours, whether closures leave too few hours or none to spare. Returns null if no
    /// teacher is short. Example: 5 days × 8 hours = 40, 22 closed, 18 open for 20 lesson hours
    /// gives 2 hours too many closed.
    /// </summary>
    public static string KapatmaTeshisi(int ortakDersNo)
    {
        var c = VeriDeposu.Aktif.OrtakDersIle(ortakDersNo);
        if (c == null)
            return null;

        int aktifGun = YerlesimKurtarma.AktifGun();
        int aktifSaat = YerlesimKurtarma.AktifSaat();
        int haftalik = aktifGun * aktifSaat;
        for (int i = 1; i <= c.OgretmenSayisi; i++)
        {
            var t = VeriDeposu.Aktif.OgretmenIle(c.OgretmenNolari[i]);
            // Teachers with no lesson hours are skipped; they cannot be short of room.
            if (t == null || t.AlinanDersSaati == 0)
                continue;

            int kapali = 0;
            for (int gun = 1; gun <= aktifGun; gun++)
                for (int saat = 1; saat <= aktifSaat; saat++)
                    if (t.KapaliMatrisi[gun, saat])
                        kapali++;

            int acik = haftalik - kapali;
            int gereken = t.AlinanDersSaati;
            if (acik < gereken)
                return $"{t.AdiSoyadi}: haftada {gereken} saat derse giriyor. Haftanın {haftalik} " +
                    $"saatinin {kapali} tanesi kapatılmış, geriye {acik} saat kalıyor — {gereken - acik} saat fazla kapatma var. Bu öğretmenin dersleri, en az {gereken - acik} saatlik kapatma kaldırılmadan tam yerleşemez.";
            if (acik == gereken)
                return $"{t.AdiSoyadi}: haftada {gereken} saat derse giriyor ve kapatmalardan sonra " +
                    $"tam {acik} saat açık yeri kalmış — hiç pay yok. Her saatin tam yerine " +
                    $"oturması gerekiyor; bir kapatma daha açılırsa motorun eli rahatlar.";
        }
        return null;
    }

    /// <summary>
    /// First tries the lesson's own block if it has one and DevamliMi is not set yet. It then tries
    /// the blocks of every lesson sharing a class or teacher with it, each restored right after its
    /// trial.
    /// </summary>
    private static void BloklariDene(OrtakDers c, List<Cozum> liste, HashSet<int> denenen, CancellationToken iptal)
    {
        if (!c.DevamliMi && BlokVarMi(c))
        {
            c.DevamliMi = true;
            int kazanc = YerlesimKurtarma.DenemeYerlestir(c);
            c.DevamliMi = false;
            if (kazanc > 0)
                liste.Add(new Cozum(Oncelik.DersBloku, Eylem.BlokAc,
                    YerlesimKurtarma.Ad(c) + " (bu dersin kendi bloğu)",
                    $"Bu dersin bloğu bölünebilir yapılırsa {kazanc} saat yerleşir. " +
                    $"Yerleşme biçimi \"{YerlesmeBicimiYardimcisi.EtkinBicimMetni(c)}\" bozulabilir.",
                    kazanc, 0, c.No, c.No, 0, 0, 0, 0, null));
        }

        foreach (var ders in Cevredekiler(c))
        {
            if (iptal.IsCancellationRequested)
                return;
            // Cevredekiler can yield the same lesson more than once and also the lesson itself;
            // the shared set filters both, along with lessons already tried in
            // SinifKomsulariniDene.
            if (!denenen.Add(ders.No) || ders.DevamliMi || !BlokVarMi(ders))
                continue;

            ders.DevamliMi = true;
            int kazanc = YerlesimKurtarma.DenemeYerlestir(c);
            ders.DevamliMi = false;
            if (kazanc <= 0)
                continue;

            int parca = EnBuyukParca(ders);
            liste.Add(new Cozum(Oncelik.DersBloku, Eylem.BlokAc,
                $"{YerlesimKurtarma.Ad(ders)} — {parca} saatlik blok",
                $"Bu dersin bloğu bölünebilir yapılırsa yer açılır ve {YerlesimKurtarma.Ad(c)} {kazanc} saat yerleşir.",
                kazanc, 100 - parca, c.No, ders.No, 0, 0, 0, 0, null));
        }
    }

    /// <summary>
    /// Yields the lessons of each of this lesson's classes, then the lessons of each of its
    /// teachers, with no deduplication.
    /// </summary>
    private static IEnumerable<OrtakDers> Cevredekiler(OrtakDers c)
    {
        for (int i = 1; i <= c.SinifSayisi; i++)
        {
            var sinif = VeriDeposu.Aktif.SinifIle(c.SinifNolari[i]);
            if (sinif == null)
                continue;
            foreach (var ders in OrtakDersIslemleri.SinifinDersleri(sinif.No))
                yield return ders;
        }
        for (int i = 1; i <= c.OgretmenSayisi; i++)
        {
            var t = VeriDeposu.Aktif.OgretmenIle(c.OgretmenNolari[i]);
            if (t == null)
                continue;
            foreach (var ders in OrtakDersIslemleri.OgretmeninDersleri(t.No))
                yield return ders;
        }
    }

    /// <summary>
    /// Finds the first of the lesson's teachers whose closures leave enough hours by count, yet not
    /// enough once every lesson comes in fixed block sizes. Returns null when every teacher fits.
    /// </summary>
    public static string BlokTeshisi(int ortakDersNo)
    {
        var c = VeriDeposu.Aktif.OrtakDersIle(ortakDersNo);
        if (c == null)
            return null;

        int aktifGun = YerlesimKurtarma.AktifGun();
        int aktifSaat = YerlesimKurtarma.AktifSaat();
        for (int i = 1; i <= c.OgretmenSayisi; i++)
        {
            var t = VeriDeposu.Aktif.OgretmenIle(c.OgretmenNolari[i]);
            if (t == null || t.AlinanDersSaati == 0)
                continue;

            var boyutlar = new SortedSet<int>();
            foreach (var ders in OrtakDersIslemleri.OgretmeninDersleri(t.No))
                foreach (int boyut in ParcaBoyutlari(ders))
                    boyutlar.Add(boyut);

            // If any of the teacher's lessons has 1-hour pieces, any count of open hours can be
            // filled, so the block check cannot fail.
            if (boyutlar.Count == 0 || boyutlar.Min == 1)
                continue;

            int acik = 0;
            int dolabilen = 0;
            int acikGun = 0;
            for (int gun = 1; gun <= aktifGun; gun++)
            {
                int gunluk = 0;
                for (int saat = 1; saat <= aktifSaat; saat++)
                    if (!t.KapaliMatrisi[gun, saat])
                        gunluk++;
                if (gunluk == 0)
                    continue;
                acikGun++;
                acik += gunluk;
                // Open hours are counted per day whether they are next to each other or not, and
                // each day is filled separately. Example: 4 open days of 3 hours with blocks of 2
                // fill 2 each, 8 of 12; with 10 lesson hours the message reports 4 hours lost.
                dolabilen += EnBuyukDoluluk(gunluk, boyutlar);
            }

            if (dolabilen < t.AlinanDersSaati)
            {
                int artik = acik - dolabilen;
                return $"{t.AdiSoyadi}: haftada {t.AlinanDersSaati} saat ders veriyor, " +
                    $"açık {acikGun} gününde toplam {acik} saat yeri var — sayı olarak yetiyor. " +
                    $"Ama bütün parçaları {string.Join("+", boyutlar)} saatlik blok olduğu için " +
                    $"bloklarla ancak {dolabilen} saat doldurulabiliyor; {artik} saat blok " +
                    $"artığı olarak boşa gidiyor. En az bir bloğun bölünmesi gerekiyor.";
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the largest sum not above the given hours that the sizes can make, each size usable
    /// any number of times. Example: 5 hours with sizes {2} reaches 0, 2 and 4 and returns 4; with
    /// {2, 3} it reaches 5 as 2+3.
    /// </summary>
    private static int EnBuyukDoluluk(int saat, IEnumerable<int> boyutlar)
    {
        var ulasilir = new bool[saat + 1];
        ulasilir[0] = true;
        foreach (int boyut in boyutlar)
            for (int s = boyut; s <= saat; s++)
                if (ulasilir[s - boyut])
                    ulasilir[s] = true;
        for (int s = saat; s >= 0; s--)
            if (ulasilir[s])
                return s;
        return 0;
    }

    private static bool BlokVarMi(OrtakDers c) => EnBuyukParca(c) > 1;

    /// <summary>
    /// Returns the largest piece of the effective form, reading from index 1, or 0 if no piece is
    /// positive.
    /// </summary>
    private static int EnBuyukParca(OrtakDers c)
    {
        int[] bicim = YerlesmeBicimiYardimcisi.EtkinBicim(c);
        int enBuyuk = 0;
        for (int i = 1; i < bicim.Length; i++)
            if (bicim[i] > enBuyuk)
                enBuyuk = bicim[i];
        return enBuyuk;
    }

    /// <summary>
    /// Each candidate is (option item, value to try, score, text). The values for items 3 and 2 are
    /// read from the current general settings whenever this is enumerated. The score only ranks
    /// suggestions inside the Ayar tier.
    /// </summary>
    private static IEnumerable<(int Madde, int Deger, int Puan, string Aciklama)> AyarAdaylari()
    {
        yield return (9, 1, 10, "Gün kalmazsa aynı güne ikinci ders (1 saat) konabilsin");
        yield return (5, 1, 20, "Yer bulunamazsa blok otomatik parçalanabilsin");
        yield return (12, 1, 25, "Yer bulunamazsa dersin blokları birleştirilebilsin");
        yield return (3, GenelAyar(3) + 1, 30, $"İki ders arasındaki boşluk sınırı {GenelAyar(3)} → {GenelAyar(3) + 1}");
        yield return (2, GenelAyar(2) + 2, 40, $"Haftalık boşluk sınırı {GenelAyar(2)} → {GenelAyar(2) + 2}");
        yield return (8, 0, 50, "Aynı dersin blokları arasında gün arası şartı kalksın");
        yield return (7, 0, 60, "Aynı alandaki derslerin farklı güne dağıtılma şartı kalksın");
        yield return (6, 0, 70, "Öğretmenin günlük ders saati sınırı kalksın");
        yield return (1, 1, 80, "Öğretmenin programında boşluğa izin verilsin");
        yield return (4, 0, 90, "Aynı sınıfın farklı dersleri aynı güne gelebilsin");
    }

    private static void AyarlariDene(OrtakDers c, List<Cozum> liste, CancellationToken iptal)
    {
        int[] opsiyonlar = VeriDeposu.Aktif.Ayarlar.OtomatOpsiyonlari;
        foreach (var (madde, deger, puan, aciklama) in AyarAdaylari())
        {
            if (iptal.IsCancellationRequested)
                return;
            // An option item beyond the options array is skipped, and so is one already holding
            // the candidate value.
            if (madde >= opsiyonlar.Length)
                continue;

            int eski = opsiyonlar[madde];
            if (eski == deger)
                continue;

            // Teacher-specific overrides for the item are removed during the trial so the general
            // value takes effect. They are restored after the general value, which leaves the data
            // as before.
            var kaydedilen = OzelAyariKaldir(c, madde);
            opsiyonlar[madde] = deger;
            int kazanc = YerlesimKurtarma.DenemeYerlestir(c);
            opsiyonlar[madde] = eski;
            OzelAyariGeriYukle(kaydedilen);

            if (kazanc > 0)
            {
                // The note tells the user that applying this also clears the teacher override, as
                // Uygula does.
                string ozelNot = kaydedilen.Count > 0 ? " Bu maddede öğretmene özel ayar var; o da kaldırılacak." : "";
                liste.Add(new Cozum(Oncelik.Ayar, Eylem.AyarDegistir,
                    $"{madde}. madde — {OtomatAyarlari.Baslik(madde)}",
                    $"{aciklama}. Böylece {kazanc} saat yerleşir.{ozelNot}",
                    kazanc, puan, c.No, 0, 0, 0, madde, deger, null));
            }
        }
        // Runs last and without a cancellation check.
        DevamliligiDene(c, liste);
    }

    /// <summary>
    /// Tries raising the limit by one; at 18 or more nothing is tried. The value is restored before
    /// the result is checked.
    /// </summary>
    private static void DevamliligiDene(OrtakDers c, List<Cozum> liste)
    {
        var ayarlar = VeriDeposu.Aktif.Ayarlar;
        int eski = ayarlar.MaksimumDersDevamliligi;
        if (eski >= 18)
            return;

        ayarlar.MaksimumDersDevamliligi = eski + 1;
        int kazanc = YerlesimKurtarma.DenemeYerlestir(c);
        ayarlar.MaksimumDersDevamliligi = eski;
        if (kazanc <= 0)
            return;

        liste.Add(new Cozum(Oncelik.Ayar, Eylem.DevamlilikArtir,
            "Aynı dersin üst üste en fazla saati",
            $"Sınır {eski} → {eski + 1} yapılırsa {kazanc} saat yerleşir.",
            kazanc, 25, c.No, 0, 0, 0, 0, eski + 1, null));
    }

    /// <summary>
    /// Saves each affected teacher's whole override mask before clearing the item's bit, so
    /// OzelAyariGeriYukle restores the mask exactly.
    /// </summary>
    private static List<(Ogretmen Ogretmen, int Maske)> OzelAyariKaldir(OrtakDers c, int madde)
    {
        var kaydedilen = new List<(Ogretmen Ogretmen, int Maske)>();
        for (int i = 1; i <= c.OgretmenSayisi; i++)
        {
            var t = VeriDeposu.Aktif.OgretmenIle(c.OgretmenNolari[i]);
            if (t == null || !t.OzelOpsiyonVarMi(madde))
                continue;
            kaydedilen.Add((t, t.OzelOpsiyonMaskesi));
            t.OzelOpsiyonAyarla(madde, false);
        }
        return kaydedilen;
    }

    private static void OzelAyariGeriYukle(List<(Ogretmen Ogretmen, int Maske)> kaydedilen)
    {
        foreach (var (t, maske) in kaydedilen)
            t.OzelOpsiyonMaskesi = maske;
    }

    /// <summary>
    /// Unlike the trials, the change made here is not undone. The return value is what
    /// KaliciYerlestir reports, or 0 if the lesson, teacher or target lesson is missing or the
    /// option item is out of range.
    /// </summary>
    public static int Uygula(Cozum cozum)
    {
        var c = VeriDeposu.Aktif.OrtakDersIle(cozum.OrtakDersNo);
        if (c == null)
            return 0;

        switch (cozum.Cins)
        {
            case Eylem.OgretmenSaatiAc:
            {
                var t = VeriDeposu.Aktif.OgretmenIle(cozum.HedefNo);
                if (t == null)
                    return 0;
                // Suggestions built without Saatler fall back to the single hour in Saat.
                IReadOnlyList<int> saatler = cozum.Saatler is { Count: > 0 } ? cozum.Saatler : [cozum.Saat];
                foreach (int saat in saatler)
                {
                    t.KapaliMatrisi[cozum.Gun, saat] = false;
                    t.HareketliMatrisi[cozum.Gun, saat] = true;
                }
                break;
            }
            case Eylem.BlokAc:
            {
                var ders = VeriDeposu.Aktif.OrtakDersIle(cozum.HedefNo);
                if (ders == null)
                    return 0;
                ders.DevamliMi = true;
                break;
            }
            case Eylem.AyarDegistir:
            {
                int[] opsiyonlar = VeriDeposu.Aktif.Ayarlar.OtomatOpsiyonlari;
                if (cozum.Madde <= 0 || cozum.Madde >= opsiyonlar.Length)
                    return 0;
                opsiyonlar[cozum.Madde] = cozum.YeniDeger;
                // Clears that option's override for the lesson's teachers without saving it, so
                // the new general value applies to them.
                for (int i = 1; i <= c.OgretmenSayisi; i++)
                    VeriDeposu.Aktif.OgretmenIle(c.OgretmenNolari[i])?.OzelOpsiyonAyarla(cozum.Madde, false);
                break;
            }
            case Eylem.DevamlilikArtir:
                VeriDeposu.Aktif.Ayarlar.MaksimumDersDevamliligi = cozum.YeniDeger;
                break;
        }
        return YerlesimKurtarma.KaliciYerlestir(c);
    }

    /// <summary>
    /// Used by AyarAdaylari to build candidate values and texts from the current general settings.
    /// </summary>
    internal static int GenelAyar(int madde) => OtomatAyarlari.Genel(madde);
}
