/*
 * Seats exam students in hall seats and reports rule breaches between neighbouring seats. Dagit
 * builds the seat graph with KoltukAgi.Kur, orders the students, fills seats in snake order,
 * lowers conflicts by swaps, then assigns booklet letters and collects breaches. Degerlendir
 * rebuilds the same state from saved placements and only recomputes breaches. The shared state is
 * koltuktaki, mapping each seat index to a position in the ordered list sira, or -1 for an empty
 * seat. The Random seeded from sinav.Tohum drives all shuffling, so the same seed and input give
 * the same layout.
 */
using AldaTec.Veri.OrtakSinav;
using static AldaTec.Veri.SinavDagitim.KoltukAgi;


namespace AldaTec.Veri.SinavDagitim; /// <summary>
/// Sınavlara katılan öğrencileri salonlara yerleştirir. Sınıf, düzey, ders,
/// kitapçık, yan yana ve üst üste yerleştirme kuralları birlikte değerlendirilir.
/// </summary>
public static class SinavDagitici
{  private const int AgirlikSinif = 1_000;
    /// <summary>
    /// A seat has at most eight neighbours, so level and subject costs together reach at most 8 ×
    /// 110 = 880, still below one same-class pair.
    /// </summary>
    private const int AgirlikDuzey = 100;
    private const int AgirlikDers = 10;

    // Her ihlalli koltuk için denenecek takas adayı sayısı ve en çok iyileştirme turu sınırlanır.
    private const int AdaySiniri = 400;
    private const int TurSiniri = 12;

    public static DagitimSonucu Dagit(Sinav sinav,  IReadOnlyList<Salon> salonlar,  IReadOnlyList<DagitimOgrencisi> ogrenciler)  {
        SinavKurallari  kurallar  = sinav.Kurallar;
        List<DagitimKoltugu>  koltuklar  = KoltukAgi.Kur(salonlar,  kurallar.KoridorKomsuSayilir);
        Random   rastgele  = new(sinav.Tohum);

        // Öğrenciler önce sıraya dizilir ve yılan koltuk sırasıyla yerleştirilir; koltuktan fazla öğrenci taşan
        // sayılır. Ardından takaslarla kural ihlalleri azaltılır.
        List<DagitimOgrencisi>  sira  = SirayaDiz(ogrenciler,  kurallar.SiniflariKaristir,  rastgele);
        // For example, 50 students and 45 seats seat the first 45 in sira and list the last 5 as
        // overflow.
        int   yerlasen  = Math.Min(sira.Count,  koltuklar.Count);
        int[]  koltuktaki  = new int[koltuklar.Count];
        Array.Fill(koltuktaki,  -1);

        int[]  dolmaSirasi  = YilanSirasi(koltuklar);
        // The i-th student in sira takes the i-th seat of the snake order, so students next to
        // each other in the ordering sit next to each other in a row.
        for (int i = 0; i < yerlasen; i++)  koltuktaki[dolmaSirasi[i]] = i;

        List<long>  tasanlar  = sira.Skip(yerlasen).Select(o => o.No).ToList();

        int   takasSayisi  = Iyilestir(koltuklar,  koltuktaki,  sira,  kurallar,  rastgele);
        // Booklets are assigned after the swaps because they depend on the final neighbours.
        int[]  kitapcik  = KitapcikBoya(koltuklar,  koltuktaki,  sinav.KitapcikSayisi,  kurallar);

        List<SinavYerlesim>  yerlesimler  = new(yerlasen);
        for (int i = 0; i < koltuklar.Count; i++)
        {  if (koltuktaki[i] < 0)  continue;
            DagitimKoltugu  koltuk  = koltuklar[i];
            // Placements come out in seat index order, with kitapcik read at the same seat index.
            yerlesimler.Add(new SinavYerlesim {SinavNo = sinav.No,  SalonNo = koltuk.SalonNo,  Satir = koltuk.Yer.Satir,  Sutun = koltuk.Yer.Sutun,  Koltuk = koltuk.Yer.Koltuk,  OgrenciNo = sira[koltuktaki[i]].No,  Kitapcik = kitapcik[i]});
        }

        return new DagitimSonucu {Yerlesimler = yerlesimler,  Ihlaller = IhlalleriTopla(koltuklar,  koltuktaki,  sira,  kitapcik,  kurallar),  TasanOgrenciler = tasanlar,  YerlesenSayisi = yerlasen,  ToplamKoltuk = koltuklar.Count,  TakasSayisi = takasSayisi};
    }

    /// <summary>
    /// Kayıtlı (elle değiştirilmiş olabilecek) bir yerleşimin kural ihlallerini kayıtlı
    /// kitapçıklarla birlikte yeniden hesaplar; yerleşim değiştirilmez.
    /// </summary>
    public static List<DagitimIhlali> Degerlendir(Sinav sinav,  IReadOnlyList<Salon> salonlar,  IReadOnlyList<SinavYerlesim> yerlesimler,  IReadOnlyDictionary<long,  DagitimOgrencisi>  ogrenciler)  {
        SinavKurallari   kurallar  = sinav.Kurallar;
        List<DagitimKoltugu>  koltuklar  = KoltukAgi.Kur(salonlar,  kurallar.KoridorKomsuSayilir);
        // The key pairs the hall number with the seat position, so a saved placement finds its
        // index in the rebuilt graph.
        Dictionary<(long SalonNo,  KoltukYeri Yer),  int>  endeksler = new(koltuklar.Count);
        for (int i = 0; i < koltuklar.Count; i++)  endeksler[(koltuklar[i].SalonNo,  koltuklar[i].Yer)] = i;

        int[] koltuktaki = new int[koltuklar.Count];
        Array.Fill(koltuktaki,  -1);
        List<DagitimOgrencisi> sira  = new(yerlesimler.Count);
        int[] kitapcik  = new int[koltuklar.Count];

        foreach (SinavYerlesim y in yerlesimler)
        {  if (y.OgrenciNo == 0 || !endeksler.TryGetValue((y.SalonNo,  y.Yer),  out int i))  continue;
            if (!ogrenciler.TryGetValue(y.OgrenciNo,  out DagitimOgrencisi ogrenci))  continue;

            // Students take positions in sira in saved-list order, giving the same seat-to-student
            // mapping that Dagit builds.
            koltuktaki[i] = sira.Count;
            sira.Add(ogrenci);
            kitapcik[i] = y.Kitapcik;
        }

        return IhlalleriTopla(koltuklar,  koltuktaki,  sira,  kitapcik,  kurallar);
    }

    private static List<DagitimOgrencisi> SirayaDiz(IReadOnlyList<DagitimOgrencisi> ogrenciler,  bool karistir,  Random rastgele)  {
        // Without mixing, same-class students fill consecutive snake seats, and only the swap
        // phase moves them apart.
        if (!karistir)  return ogrenciler.OrderBy(o => o.SinifNo).ThenBy(o => o.No).ToList();

        // Her sınıf, içi karıştırılmış bir kuyruk olur. Her turda boş olmayan kuyruklardan, kalan öğrencisi çok olandan
        // başlayarak birer öğrenci alınır; böylece sınıflar dönüşümlü sıralanır.
        List<Queue<DagitimOgrencisi>>  zincirler  = ogrenciler.GroupBy(o => o.SinifNo).OrderByDescending(g => g.Count()).ThenBy(g => g.Key).Select(g => new Queue<DagitimOgrencisi>(Karistir(g.OrderBy(o => o.No).ToList(),  rastgele))).ToList();
        List<DagitimOgrencisi>  sira  = new(ogrenciler.Count);

        while (zincirler.Any(k => k.Count > 0))
        {  foreach (Queue<DagitimOgrencisi> kuyruk in zincirler.Where(k => k.Count > 0).OrderByDescending(k => k.Count).ThenBy(k => k.Peek().SinifNo).ToList())  sira.Add(kuyruk.Dequeue());
        }

        return sira;
    }

    /// <summary>
    /// Koltukları salon salon, satır satır yılan düzeninde sıralar: çift satırlar artan x,
    /// tek satırlar azalan x sırasıyla dolar.
    /// </summary>
    private static int[] YilanSirasi(List<DagitimKoltugu> koltuklar)  {
        List<int> sira  = new(koltuklar.Count);
        foreach (IGrouping<long, DagitimKoltugu> salon in koltuklar.GroupBy(k => k.SalonNo))
        {  foreach (IGrouping<int, DagitimKoltugu> satir in salon.GroupBy(k => k.Y).OrderBy(g => g.Key))
            {  IEnumerable<int> endeksler = satir.OrderBy(k => k.X).Select(k => k.Indeks);
                // Rows are grouped by Y. Rows with even Y run left to right and rows with odd Y
                // right to left, e.g. X 0 1 2 then 2 1 0, so filling continues from the seat at
                // the row's end.
                sira.AddRange(satir.Key % 2 == 0 ? endeksler : endeksler.Reverse());
            }
        }

        return sira.ToArray();
    }

    private static List<T> Karistir<T>(List<T> liste,  Random rastgele)  {
        // In-place Fisher–Yates shuffle. The same list is returned so the call can be chained.
        for (int i = liste.Count - 1; i > 0; i--){ int j = rastgele.Next(i + 1); (liste[i],  liste[j]) = (liste[j],  liste[i]);}
        return liste;
    }

    /// <summary>
    /// Yakınlık kurallarına göre yerel en iyileme: her iterasyonda ihlal üreten bir
    /// öğrenci için daha düşük maliyetli takas aranır; iyileşme kalmayınca durulur.
    /// </summary>
    private static int Iyilestir(List<DagitimKoltugu> koltuklar,  int[] koltuktaki,  List<DagitimOgrencisi> sira,  SinavKurallari kurallar,  Random rastgele)  {
        int   takaslar  = 0;
        // indeksler is reshuffled for each conflicting seat, so the first AdaySiniri candidates
        // form a fresh random sample.
        List<int>  indeksler  = Enumerable.Range(0, koltuklar.Count).ToList();

        for (int tur = 0; tur < TurSiniri; tur++)
        {  bool   iyilesti  = false;

            for (int i = 0; i < koltuklar.Count; i++)
            {  if (YerelMaliyet(i, koltuklar,  koltuktaki,  sira,  kurallar) == 0)  continue;
                Karistir(indeksler, rastgele);

                int  aday   = 0,  enIyiAday = -1;
                int   enIyiKazanc  = 0;

                foreach (int j in indeksler)
                {  if (j == i) continue;

                    if (++aday > AdaySiniri)  break;
                    // Swapping two empty seats changes nothing, yet the pair has already counted
                    // toward AdaySiniri.
                    if (koltuktaki[i] < 0 && koltuktaki[j] < 0)  continue;

                    // The swap is tried, costed over both seats, then undone. When i and j are
                    // neighbours, their shared pair keeps the same cost, so the gain equals the
                    // drop in the layout's total pair cost.
                    int  onceki  = YerelMaliyet(i, koltuklar,  koltuktaki,  sira,  kurallar) + YerelMaliyet(j, koltuklar,  koltuktaki,  sira,  kurallar);
                    (koltuktaki[i],  koltuktaki[j]) = (koltuktaki[j],  koltuktaki[i]);
                    int   sonraki  = YerelMaliyet(i, koltuklar,  koltuktaki,  sira,  kurallar) + YerelMaliyet(j, koltuklar,  koltuktaki,  sira,  kurallar);
                    (koltuktaki[i],  koltuktaki[j]) = (koltuktaki[j],  koltuktaki[i]);

                    int  kazanc  = onceki - sonraki;
                    // Only strictly positive gains are kept, so each applied swap lowers the total
                    // cost and equal-cost swaps are never made.
                    if (kazanc > enIyiKazanc)  {enIyiKazanc = kazanc;  enIyiAday = j;}
                }

                if (enIyiAday < 0)  continue;
                (koltuktaki[i],  koltuktaki[enIyiAday]) = (koltuktaki[enIyiAday],  koltuktaki[i]);
                takaslar++;
                iyilesti = true;
            }

            // A full pass with no swap ends the search; otherwise at most TurSiniri passes run.
            if (!iyilesti)  break;
        }

        return takaslar;
    }

    /// <summary>Bir koltuğa oturan öğrencinin komşularıyla kurallara aykırı ikili bedeli.</summary>
    private static int YerelMaliyet(int indeks,  List<DagitimKoltugu> koltuklar,  int[] koltuktaki,  List<DagitimOgrencisi> sira,  SinavKurallari kurallar)  {
        // An empty seat costs nothing, so moving a conflicting student into an empty seat can
        // count as a gain.
        if (koltuktaki[indeks] < 0) return 0;

        DagitimOgrencisi  ogrenci  = sira[koltuktaki[indeks]];
        int  maliyet = 0;
        foreach (Komsu komsu in koltuklar[indeks].Komsular)
        {  if (koltuktaki[komsu.Indeks] < 0)  continue;
            DagitimOgrencisi komsuOgrenci  = sira[koltuktaki[komsu.Indeks]];
            maliyet = maliyet + CiftMaliyeti(ogrenci,  komsuOgrenci,  komsu.Yon,  kurallar);
        }

        return maliyet;
    }

    private static int CiftMaliyeti(in DagitimOgrencisi a,  in DagitimOgrencisi b,  KomsulukYonu yon,  SinavKurallari kurallar)  {
        int  maliyet = 0;
        // Costs add up: a pair sharing class, level and subject in a direction all three rules
        // cover costs 1110. A level of 0 never matches.
        if (a.SinifNo == b.SinifNo && YonAcik(kurallar.AyniSinif,  yon))  maliyet += AgirlikSinif;
        if (a.Duzey > 0 && a.Duzey == b.Duzey && YonAcik(kurallar.AyniDuzey,  yon))  maliyet += AgirlikDuzey;
        if (a.DersNo == b.DersNo && YonAcik(kurallar.AyniDers,  yon))  maliyet += AgirlikDers;
        return maliyet;
    }

    /// <summary>
    /// Her dolu koltuğa, kitapçık kuralının geçerli olduğu yönlerdeki komşularında bulunmayan ilk harf verilir;
    /// böyle bir harf yoksa komşularda en az kullanılan harf atanır. Boş koltuklar 0 kalır.
    /// </summary>
    private static int[] KitapcikBoya(List<DagitimKoltugu> koltuklar,  int[] koltuktaki,  int kitapcikSayisi,  SinavKurallari kurallar)  {
        // The count is clamped to 1..26, so zero or a negative value gives one booklet and more
        // than 26 gives 26.
        int  sayi  = Math.Clamp(kitapcikSayisi, 1, 26);
        int[]  kitapcik  = new int[koltuklar.Count];

        for (int i = 0; i < koltuklar.Count; i++)
        {  if (koltuktaki[i] < 0)  continue;
            if (sayi == 1)  {kitapcik[i] = 1; continue;}

            // kullanim is indexed by letter from 1 to sayi; slot 0 stays unused.
            int[]  kullanim  = new int[sayi + 1];
            HashSet<int>  yasak  = [];

            foreach (Komsu komsu in koltuklar[i].Komsular)
            {  if (kitapcik[komsu.Indeks] == 0)  continue;
                kullanim[kitapcik[komsu.Indeks]]++;
                if (YonAcik(kurallar.AyniKitapcik,  komsu.Yon))  yasak.Add(kitapcik[komsu.Indeks]);
            }

            int  secilen  = 0;
            for (int harf = 1; harf <= sayi; harf++)
            {  if (yasak.Contains(harf))  continue;
                secilen = harf;
                break;
            }

            // When every letter is banned, the letter least used among all coloured neighbours
            // wins, with ties going to the lowest. For example, with two letters and neighbour
            // counts A=2, B=1, B is chosen.
            if (secilen == 0)
            {  secilen = 1;
                for (int harf = 2; harf <= sayi; harf++)  if (kullanim[harf] < kullanim[secilen])  secilen = harf;
            }

            kitapcik[i] = secilen;
        }

        return kitapcik;
    }

    /// <summary>Oturmuş bir düzendeki kurala aykırı ikilileri ihlal listesine dönüştürür.</summary>
    private static List<DagitimIhlali> IhlalleriTopla(List<DagitimKoltugu> koltuklar,  int[] koltuktaki,  List<DagitimOgrencisi> sira,  int[] kitapcik,  SinavKurallari kurallar)  {
        List<DagitimIhlali>  ihlaller  = [];
        for (int i = 0; i < koltuklar.Count; i++)
        {  if (koltuktaki[i] < 0) continue;
            DagitimOgrencisi  ogrenci  = sira[koltuktaki[i]];
            DagitimKoltugu  koltuk = koltuklar[i];

            foreach (Komsu komsu in koltuk.Komsular)
            {  if (komsu.Indeks < i || koltuktaki[komsu.Indeks] < 0)  continue;

                DagitimOgrencisi  komsuOgrenci  = sira[koltuktaki[komsu.Indeks]];
                string   yon  = YonAdi(komsu.Yon);

                void  Ekle(string kriter)  => ihlaller.Add(new DagitimIhlali(koltuk.SalonNo,  koltuk.Yer,  ogrenci.No,  komsuOgrenci.No,  kriter,  yon));
                // Class and level are exclusive here: a same-class pair is reported only as class.
                // Subject and booklet are checked on their own, so one pair can produce up to
                // three entries.
                if (ogrenci.SinifNo == komsuOgrenci.SinifNo && YonAcik(kurallar.AyniSinif,  komsu.Yon))  Ekle("Aynı sınıf");
                else if (ogrenci.Duzey > 0 && ogrenci.Duzey == komsuOgrenci.Duzey && YonAcik(kurallar.AyniDuzey,  komsu.Yon))  Ekle("Aynı düzey");

                if (ogrenci.DersNo == komsuOgrenci.DersNo && YonAcik(kurallar.AyniDers,  komsu.Yon))  Ekle("Aynı ders");
                // A booklet value of 0 is never reported as a match.
                if (kitapcik[i] != 0 && kitapcik[i] == kitapcik[komsu.Indeks] && YonAcik(kurallar.AyniKitapcik,  komsu.Yon))  Ekle("Aynı kitapçık");
            }
        }

        return ihlaller;
    }
}
