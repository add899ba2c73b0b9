using AldaTec.Servisler;
using AldaTec.Veri;

namespace AldaTec.Veri.Algoritma;

/// <summary>
/// Nöbet rotasyonu: Her gün kilitsiz nöbetler kaldırılır ve her öğretmen,
/// o günün nöbet yerleri halkasında bir önceki yere kaydırılarak yeniden yerleştirilir.
/// Yerleştirilemeyenler halka sırasına göre ilk uygun yere konur.
/// Kilitli nöbetlere dokunulmaz; boş kalan yuvalar sonuçta listelenir.
/// </summary>
public static class NobetRotasyonu
{
    public sealed record Sonuc(int Tasinan, int Sabit, int Kayan,
        IReadOnlyList<NobetDagitimi.BosGorev> BosKalanlar)
    {
        public bool TamamMi => BosKalanlar.Count == 0;
    }

    /// <summary>
    /// Runs day by day, from day 1 up to the configured day count clamped to 1..7; locked duties
    /// are only counted, never moved.
    /// </summary>
    public static Sonuc Donder()
    {
        var d = VeriDeposu.Aktif;
        int k = Math.Clamp(d.Ayarlar.GunSayisi, 1, Sabitler.GunSayisi);
        var ayar = d.Ayarlar.Nobet;
        NobetIslemleri.TutarsizlariTemizle();

        int tasinan = 0, sabit = 0, kayan = 0;
        var kalanlar = new List<NobetDagitimi.BosGorev>();

        for (int gun = 1; gun <= k; gun++)
        {
            var yerler = d.NobetYeriListesi
                .Where(y => y.GunlukIhtiyac[gun] > 0)
                .OrderBy(y => y.KayitNo)
                .ToList();
            if (yerler.Count == 0) continue;

            // The locked count is taken before any removal, and only over posts that need staff
            // that day.
            sabit += yerler.Sum(y => NobetIslemleri.Hucre(gun, y.No).Count(n => n.OgretmenNo > 0 && n.Kilitli));

            // Önce boşalt; aksi takdirde A→B ve B→A gibi takaslarda hedef yer hâlâ dolu görünür
            var tasinacaklar = new List<(int eskiYerNo, int ogretmenNo)>();
            foreach (var n in d.TumNobetler.Where(n => n.Gun == gun && n.OgretmenNo > 0 && !n.Kilitli).ToList())
            {
                int eskiYerNo = n.NobetYeriNo;
                // FindIndex gives -1 when the old post has no need today, and that teacher then
                // falls to the first-fit pass.
                tasinacaklar.Add((yerler.FindIndex(y => y.No == eskiYerNo), n.OgretmenNo));
                NobetIslemleri.Kaldir(n.Gun, eskiYerNo, n.Sira);
            }

            // With a single post the ring has no previous post, so everyone removed is tried again
            // at that same post.
            if (yerler.Count < 2)
            {
                foreach (var (_, ogretmen) in tasinacaklar)
                    if (Yerlestir(gun, yerler[0], ogretmen, ayar)) tasinan++;
                BosluklariTopla(gun, yerler, kalanlar);
                continue;
            }

            // Her öğretmen halkada bir önceki yere (i-1) kaydırılır
            var cakisma = new Dictionary<int, List<int>>();
            foreach (var y in yerler)
                cakisma[y.No] = new List<int>();
            var kayanlar = new List<int>();
            foreach (var (eskiIdx, ogretmen) in tasinacaklar)
            {
                if (eskiIdx < 0) { kayanlar.Add(ogretmen); continue; }   // eski yeri bugünkü halkada yok
                // Adding Count before the modulo keeps index 0 from going negative. Example: with
                // 4 posts, index 0 moves to index 3.
                int hedef = yerler[(eskiIdx - 1 + yerler.Count) % yerler.Count].No;
                cakisma[hedef].Add(ogretmen);
            }

            // Posts are filled in ring order, so when a target has more candidates than its need,
            // those listed first win and the rest fall to first-fit.
            foreach (var y in yerler)
                foreach (int ogretmen in cakisma[y.No])
                {
                    if (Yerlestir(gun, y, ogretmen, ayar)) tasinan++;
                    else kayanlar.Add(ogretmen);
                }

            // Rotasyon dışı kalanlar: Halka sırasına göre ilk uygun yere
            foreach (int ogretmen in kayanlar)
                foreach (var y in yerler)
                    if (Yerlestir(gun, y, ogretmen, ayar)) { tasinan++; kayan++; break; }

            BosluklariTopla(gun, yerler, kalanlar);
        }

        return new Sonuc(tasinan, sabit, kayan, kalanlar);
    }

    /// <summary>Muafiyet, gün kısıtı, yer kısıtı, çakışma, günlük tek nöbet kuralları.</summary>
    private static bool Yerlestir(int gun, NobetYeri yer, int ogretmenNo, NobetAyarlari ayar)
    {
        var ogr = VeriDeposu.Aktif.OgretmenIle(ogretmenNo);
        if (ogr is null) return false;
        if (ogr.NobetMuaf) return false;
        if (!ogr.NobetGunuAcikMi(gun)) return false;
        if (!ogr.NobetYeriAcikMi(yer.No)) return false;

        var hucre = NobetIslemleri.Hucre(gun, yer.No);
        // The capacity check counts only filled slots against the need for this day.
        if (hucre.Count(n => n.OgretmenNo > 0) >= yer.GunlukIhtiyac[gun]) return false;
        if (hucre.Any(n => n.OgretmenNo == ogretmenNo)) return false;
        if (ayar.GunlukTekNobet && NobetIslemleri.GunundeNobetVarMi(ogretmenNo, gun)) return false;

        return NobetIslemleri.Ata(gun, yer.No, ogretmenNo, false) is not null;
    }

    /// <summary>Halkada hâlâ boş kalan her yuvayı boş görev listesine ekler.</summary>
    private static void BosluklariTopla(int gun, List<NobetYeri> halka, List<NobetDagitimi.BosGorev> bosKalanlar)
    {
        foreach (var y in halka)
        {
            int dolu = NobetIslemleri.Hucre(gun, y.No).Count(n => n.OgretmenNo > 0);
            // Adds one entry for each missing slot; a post that is full or over its need adds
            // none.
            for (int i = dolu; i < y.GunlukIhtiyac[gun]; i++)
                bosKalanlar.Add(new NobetDagitimi.BosGorev(gun, y.No));
        }
    }
}
