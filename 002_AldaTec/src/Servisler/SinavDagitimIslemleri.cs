using AldaTec.Veri;
using AldaTec.Veri.OrtakSinav;
using AldaTec.Veri.SinavDagitim;

namespace AldaTec.Servisler;

/// <summary>
/// Sınav dağıtımının kalıcı katmanı: sınavın salonlarını ve katılımcılarını okur,
/// <see cref="SinavDagitici"/>'ya verir, hesaplanan yerleşimleri sınavın kendi
/// kayıtlarına yazar.
/// </summary>
public static class SinavDagitimIslemleri
{
    /// <summary>
    /// Sınavı baştan dağıtır; tohum yoksa yenisi üretilir. Yerleşim çıkarsa sınav
    /// hazır, çıkmazsa taslak durumuna geçer.
    /// </summary>
    public static DagitimSonucu Dagit(Sinav sinav)
    {
        var salonlar = SinavSalonlari(sinav.No);
        var ogrenciler = DagitimOgrencileri(sinav.No);
        // Zero means no seed yet; a stored seed is reused so the same data gives the same layout
        // again.
        if (sinav.Tohum == 0)
            sinav.Tohum = YeniTohum();
        var sonuc = SinavDagitici.Dagit(sinav, salonlar, ogrenciler);
        // Placements are written even when empty, which replaces any earlier layout.
        SinavIslemleri.YerlesimleriYaz(sinav.No, sonuc.Yerlesimler);
        // An empty result sends the exam back to draft instead of leaving it ready.
        sinav.Durum = sonuc.Yerlesimler.Count > 0
            ? SinavDurumu.Dagitildi : SinavDurumu.Taslak;
        SinavIslemleri.SinavGuncelle(sinav);
        return sonuc;
    }

    /// <summary>
    /// Yeni bir tohumla sınavı yeniden dağıtır.
    /// </summary>
    public static DagitimSonucu YenidenKaristir(Sinav sinav)
    {
        sinav.Tohum = YeniTohum();
        return Dagit(sinav);
    }

    /// <summary>Dağıtımı siler ve sınavı taslağa döndürür.</summary>
    public static void Temizle(Sinav sinav)
    {
        SinavIslemleri.YerlesimleriYaz(sinav.No, []);
        sinav.Durum = SinavDurumu.Taslak;
        SinavIslemleri.SinavGuncelle(sinav);
    }

    /// <summary>
    /// Mevcut yerleşimlerin ihlallerini, dağıtımı yeniden üretmeden raporlar.
    /// </summary>
    public static List<DagitimIhlali> Degerlendir(Sinav sinav)
    {
        var yerlesimler = SinavIslemleri.Yerlesimler(sinav.No);
        if (yerlesimler.Count == 0)
            return [];
        return SinavDagitici.Degerlendir(sinav, SinavSalonlari(sinav.No), yerlesimler,
            DagitimOgrencileri(sinav.No).ToDictionary(o => o.No));
    }

    /// <summary>
    /// İki yer arasında takas yapar. İki yer de doluysa öğrenciler yer değiştirir;
    /// biri boşsa dolu yerdeki öğrenci boş yere taşınır. İki yer de boşsa ya da
    /// aynıysa hiçbir şey yapılmaz.
    /// </summary>
    public static bool Takas(Sinav sinav, long salonA, KoltukYeri yerA, long salonB, KoltukYeri yerB)
    {
        // Same hall and same seat means no move, reported as false.
        if (salonA == salonB && yerA == yerB)
            return false;
        var yerlesimler = SinavIslemleri.Yerlesimler(sinav.No).ToList();
        var a = yerlesimler.FirstOrDefault(y => y.SalonNo == salonA && y.Yer == yerA);
        var b = yerlesimler.FirstOrDefault(y => y.SalonNo == salonB && y.Yer == yerB);
        if (a == null && b == null)
            return false;
        if (a != null && b != null)
        {
            (a.OgrenciNo, b.OgrenciNo) = (b.OgrenciNo, a.OgrenciNo);
        }
        else
        {
            // Exactly one side is occupied here; its record is removed and a new one is added at
            // the empty seat, keeping the student and booklet.
            var dolu = a ?? b!;
            var bosSalon = a == null ? salonA : salonB;
            var bosYer = a == null ? yerA : yerB;
            yerlesimler.Remove(dolu);
            yerlesimler.Add(new SinavYerlesim
            {
                SinavNo = sinav.No,
                SalonNo = bosSalon,
                Satir = bosYer.Satir,
                Sutun = bosYer.Sutun,
                Koltuk = bosYer.Koltuk,
                OgrenciNo = dolu.OgrenciNo,
                Kitapcik = dolu.Kitapcik
            });
        }
        // The whole placement list is rewritten, not just the two seats touched.
        SinavIslemleri.YerlesimleriYaz(sinav.No, yerlesimler);
        return true;
    }

    /// <summary>
    /// Sınavın salonlarını sıra numarasına göre döndürür; bulunamayan salonlar atlanır.
    /// </summary>
    public static List<Salon> SinavSalonlari(long sinavNo)
    {
        // Halls listed for the exam but missing from the hall table are dropped silently.
        var tumu = SinavIslemleri.Salonlar().ToDictionary(s => s.No);
        return SinavIslemleri.SinavSalonlari(sinavNo)
            .OrderBy(x => x.SiraNo)
            .Select(x => tumu.GetValueOrDefault(x.SalonNo))
            .Where(s => s != null).Select(s => s!)
            .ToList();
    }

    /// <summary>
    /// Hariç tutulmayan katılımcıları sınıf düzeyleriyle birlikte dağıtım öğrencilerine çevirir.
    /// </summary>
    public static List<DagitimOgrencisi> DagitimOgrencileri(long sinavNo)
    {
        var katilimcilar = SinavIslemleri.Katilimcilar(sinavNo)
            .Where(k => !k.HaricMi).ToList();
        if (katilimcilar.Count == 0)
            return [];
        // Only students who are participants are loaded into the lookup.
        var nolar = katilimcilar.Select(k => k.OgrenciNo).ToHashSet();
        var ogrenciler = SinavIslemleri.Ogrenciler()
            .Where(o => nolar.Contains(o.No))
            .ToDictionary(o => o.No);
        var sonuc = new List<DagitimOgrencisi>(katilimcilar.Count);
        foreach (var k in katilimcilar)
        {
            // A participant whose student record no longer exists is skipped.
            if (!ogrenciler.TryGetValue(k.OgrenciNo, out var o))
                continue;
            // An unknown class gives level 0.
            var duzey = VeriDeposu.Aktif.SinifIle(o.SinifNo)?.Duzey ?? 0;
            sonuc.Add(new DagitimOgrencisi(o.No, o.SinifNo, duzey, k.DersNo));
        }
        return sonuc;
    }

    /// <summary>
    /// Returns a value from 1 up to int.MaxValue - 1, never 0, since 0 means no seed in Dagit.
    /// </summary>
    private static int YeniTohum()
    {
        var t = Random.Shared.Next(1, int.MaxValue);
        return t == 0 ? 1 : t;
    }
}
