namespace AldaTec.Veri.OrtakSinav;

/// <summary>Sınıf-ders atamalarından sınav katılımcılarını türetir.</summary>
public static class KatilimciTuretici
{
    /// <summary>
    /// Sınıf-ders atamaları ve sınıf öğrencilerinden sınav katılım listesini üretir. Aktif
    /// olmayan öğrenciler atlanır. Mevcut kaydın dersi sınıfın dersleri arasındaysa korunur,
    /// değilse sınıfın ilk dersi atanır; hariç tutulma bilgisi mevcut kayıttan alınır.
    /// </summary>
    public static List<SinavKatilimci> Turet(long sinavNo,  IEnumerable<SinavSinifDers> sinifDersleri,  IReadOnlyDictionary<int,  List<Ogrenci>> sinifOgrencileri,  IEnumerable<SinavKatilimci> mevcut)  {
        Dictionary<int,  List<int>> derslerPerSinif = new();
        foreach (SinavSinifDers sd  in sinifDersleri)
        {  if (!derslerPerSinif.TryGetValue(sd.SinifNo,  out List<int>? kullanilan))
                derslerPerSinif[sd.SinifNo] = kullanilan = [];
            if (!kullanilan.Contains(sd.DersNo))  kullanilan.Add(sd.DersNo);
        }
        // ToDictionary throws if the current records hold the same student twice.
        Dictionary<long,  SinavKatilimci>  eski  = mevcut.ToDictionary(k => k.OgrenciNo);

        List<SinavKatilimci>  yeni  = [];
        foreach ((int sinifNo,  List<int> sinifDerslerid)  in derslerPerSinif)
            if (sinifDerslerid.Count == 0 || !sinifOgrencileri.TryGetValue(sinifNo,  out List<Ogrenci>? ogrenciler))  continue;
            else  foreach (Ogrenci ogrenci  in ogrenciler)
            {  if (!ogrenci.AktifMi)  continue;

                eski.TryGetValue(ogrenci.No,  out SinavKatilimci? katilimci);
                yeni.Add(new SinavKatilimci
                {  SinavNo = sinavNo,
                    OgrenciNo = ogrenci.No,
                    DersNo = katilimci != null && sinifDerslerid.Contains(katilimci.DersNo) ? katilimci.DersNo : sinifDerslerid[0],
                    HaricMi = katilimci?.HaricMi ?? false,
                });
            }

        return yeni;
    }

    /// <summary>
    /// Only students not marked excluded sit the exam.
    /// </summary>
    public static IEnumerable<SinavKatilimci> Girecekler(IEnumerable<SinavKatilimci> katilimcilar)  => katilimcilar.Where(k => !k.HaricMi);
}
