using AldaTec.Veri.OrtakSinav;


namespace AldaTec.Veri.SinavDagitim; /// <summary>
/// Dağıtım için salonlardan üretilen koltuk ve komşuluk ağacı.
/// </summary>
public static class KoltukAgi
{  public static List<DagitimKoltugu> Kur(IReadOnlyList<Salon> salonlar,  bool koridorKomsuSayilir)  {
        // Seats from every hall share one flat list, so a seat's Indeks equals its position in
        // this list and neighbour links are stored by that global index.
        List<DagitimKoltugu>  koltuklar = [ ];

        foreach (Salon salon in salonlar)
        {  int salonBaslangic = koltuklar.Count;
            foreach (KoltukYeri yer in salon.KullanilabilirKoltuklar())  koltuklar.Add(new DagitimKoltugu {Indeks = koltuklar.Count, SalonNo = salon.No, Yer = yer, X = FizikselX(yer, salon.KoltukSayisi), Y = yer.Satir - 1});
        // The range end is read after the hall's seats are added, so the range covers exactly this
        // hall.
        BaglariKur(koltuklar,  salonBaslangic,  koltuklar.Count,  salon,  koridorKomsuSayilir);
        }

        return koltuklar;
    }

    /// <summary>
    /// Koltuğun sıra içindeki fiziksel yatay konumu: sütun başına koltuk sayısı kadar
    /// yer ayrılır, koltuk sütun içindeki sırasına göre eklenir.
    /// </summary>
    private static int FizikselX(KoltukYeri yer,  int koltukSayisi)  => (yer.Sutun - 1) * koltukSayisi + (yer.Koltuk - 1);

    /// <summary>
    /// Aynı salondaki koltuklar arasında yatay, dikey ve çapraz komşulukları kurar.
    /// Koridor komşu sayılmıyorsa yatay komşuluk koridorun öteki yanına taşmaz.
    /// </summary>
    private static void BaglariKur(List<DagitimKoltugu> agac,  int bas,  int son,  Salon salon,  bool koridorKomsuSayilir)  {
        for (int a = bas; a < son; a++)
        {  for (int b = a + 1; b < son; b++)
            {  DagitimKoltugu  bir = agac[a];
                DagitimKoltugu  iki = agac[b];
                int   dx = iki.X - bir.X;
                int   dy = iki.Y - bir.Y;

                // Only seats at most one step apart on both axes count; the same position is
                // skipped.
                if (Math.Abs(dx) > 1 || Math.Abs(dy) > 1 || (dx == 0 && dy == 0))  continue;
                // Only a horizontal or diagonal step can cross a column gap, so vertical pairs
                // skip the aisle check.
                if (dx != 0 && !koridorKomsuSayilir && KoridorAyiriyor(bir.X,  iki.X,  salon))  continue;

                KomsulukYonu  yon = dx == 0 || dy == 0 ? dy == 0 ? KomsulukYonu.Yatay : KomsulukYonu.Dikey : KomsulukYonu.Capraz;
                // Each link is added to both seats, so every neighbour relation is symmetric.
                bir.Komsular.Add(new Komsu(b,  yon));
                iki.Komsular.Add(new Komsu(a,  yon));
            }
        }
    }

    /// <summary>Aradaki bir sütun boşluğu koridora denk geliyorsa iki tarafı komşu sayılmaz.</summary>
    private static bool KoridorAyiriyor(int x1,  int x2,  Salon salon)  {
        int   kucuk   = Math.Min(x1, x2);
        int   buyuk   = Math.Max(x1, x2);
        // Turns X back into a 1-based column, e.g. X = 3 with three seats per column gives column
        // 2.
        int   sutun1  = kucuk / salon.KoltukSayisi + 1;
        int   sutun2  = buyuk / salon.KoltukSayisi + 1;

        // The aisle is checked after the lower column, so it is taken to lie between that column
        // and the next.
        return sutun1 != sutun2 && salon.KoridorVar(sutun1);
    }

    /// <summary>
    /// Left and right share one horizontal direction, and front and back one vertical, so either
    /// flag turns that direction on.
    /// </summary>
    public static bool YonAcik(KomsulukKurali kural,  KomsulukYonu yon)  => yon switch
    {  KomsulukYonu.Yatay  => kural.Sol || kural.Sag,
        KomsulukYonu.Dikey  => kural.On || kural.Arka,
        _              => kural.Capraz,
    };

    public static string YonAdi(KomsulukYonu yon)  => yon switch
    {  KomsulukYonu.Yatay  => "yan yana",
        KomsulukYonu.Dikey  => "önlü arkalı",
        _              => "çapraz",
    };
}
