using AldaTec.Veri;
using AldaTec.Veri.Algoritma;

namespace AldaTec.Servisler;

/// <summary>
/// Pano ekranlarının (öğretmen, sınıf, derslik) ortak pano(ları) üzerindeki
/// işlemleri. Pano matrisleri varlıklarda (Ogretmen.OrtakDersNoMatrisi vb.)
/// tutulur; bu sınıf o matrisleri ders/ortak ders ismiyle okuyup yazar.
/// </summary>
public static class PanoIslemleri
{
    private static VeriDeposu D => VeriDeposu.Aktif;

    // -------------------------------------------------------------
    //  Okuma
    // -------------------------------------------------------------
    public static int HucredekiDersNo(PanoSahibi sahip, int sahipNo, int gun, int saat) => sahip switch
    {
        PanoSahibi.Ogretmen => D.OgretmenIle(sahipNo)?.OrtakDersNoMatrisi[gun, saat] ?? 0,
        PanoSahibi.Sinif => D.SinifIle(sahipNo)?.OrtakDersNoMatrisi[gun, saat] ?? 0,
        _ => D.DerslikIle(sahipNo)?.OrtakDersNoMatrisi[gun, saat] ?? 0,
    };

    /// <summary>
    /// A missing owner reads as movable, not closed and empty, so the callers' checks go through
    /// without error.
    /// </summary>
    public static bool Hareketli(PanoSahibi sahip, int sahipNo, int gun, int saat) => sahip switch
    {
        PanoSahibi.Ogretmen => D.OgretmenIle(sahipNo)?.HareketliMatrisi[gun, saat] ?? true,
        PanoSahibi.Sinif => D.SinifIle(sahipNo)?.HareketliMatrisi[gun, saat] ?? true,
        _ => D.DerslikIle(sahipNo)?.HareketliMatrisi[gun, saat] ?? true,
    };

    public static bool Kapali(PanoSahibi sahip, int sahipNo, int gun, int saat) => sahip switch
    {
        PanoSahibi.Ogretmen => D.OgretmenIle(sahipNo)?.KapaliMatrisi[gun, saat] ?? false,
        PanoSahibi.Sinif => D.SinifIle(sahipNo)?.KapaliMatrisi[gun, saat] ?? false,
        _ => D.DerslikIle(sahipNo)?.KapaliMatrisi[gun, saat] ?? false,
    };

    public static string SahipAdi(PanoSahibi sahip, int sahipNo) => sahip switch
    {
        PanoSahibi.Ogretmen => D.OgretmenIle(sahipNo)?.AdiSoyadi ?? "",
        PanoSahibi.Sinif => D.SinifIle(sahipNo)?.Adi ?? "",
        _ => D.DerslikIle(sahipNo)?.Adi ?? "",
    };

    /// <summary>
    /// Varlıktaki ders numaralarından, ızgara için blok başlangıçları ve
    /// boyutlarıyla PanoHucresi[gun, saat] matrisi üretir.
    /// </summary>
    public static PanoHucresi[,] Oku(PanoSahibi sahip, int sahipNo, int gunSayisi, int saatSayisi)
    {
        // Index 0 is left unused so that days and hours map directly to indices starting at 1.
        var hucreler = new PanoHucresi[gunSayisi + 1, saatSayisi + 1];
        for (var g = 1; g <= gunSayisi; g++)
        {
            for (var s = 1; s <= saatSayisi; s++)
            {
                var ders = HucredekiDersNo(sahip, sahipNo, g, s);
                // A cell starts a block when it holds a lesson and the hour before it holds a
                // different one or the cell is the first hour. Empty cells never start a block.
                var blokBasi = ders != 0 && (s == 1 || HucredekiDersNo(sahip, sahipNo, g, s - 1) != ders);

                // Aynı dersin birleşik saatleri art arda kaç hücreye yayılmış?
                var uzunluk = 1;
                if (blokBasi)
                {
                    // The block length counts consecutive hours with the same lesson number: for
                    // example hours 3, 4 and 5 of the same lesson give a block of 3 that starts at
                    // hour 3.
                    while (s + uzunluk <= saatSayisi && HucredekiDersNo(sahip, sahipNo, g, s + uzunluk) == ders)
                    {
                        uzunluk++;
                    }
                }

                hucreler[g, s] = new PanoHucresi(g, s, ders, Hareketli(sahip, sahipNo, g, s),
                    Kapali(sahip, sahipNo, g, s), blokBasi, blokBasi ? uzunluk : 1);
            }
        }

        return hucreler;
    }

    // -------------------------------------------------------------
    //  Yazma (hepsi varlık matrislerini değiştirir)
    // -------------------------------------------------------------
    public readonly record struct Sonuc(bool Basarili, string Mesaj)
    {
        public static Sonuc Oldu(string mesaj = "") => new(true, mesaj);
        public static Sonuc Olmadi(string mesaj) => new(false, mesaj);
    }

    /// <summary>Boş pano hücresine bir ortak dersi yerleştirir (öğretmen+sınıf+derslik matrisleri).</summary>
    public static Sonuc Yerlestir(int gun, int saat, int ortakDersNo)
    {
        var o = D.OrtakDersIle(ortakDersNo);
        if (o == null) return Sonuc.Olmadi("Ders kaydı bulunamadı.");
        // A lesson whose weekly hours are all placed is refused before any cell check is made.
        if (o.YerlesmisSaat >= o.HaftalikDersSaati)
            return Sonuc.Olmadi($"Bu dersin {o.HaftalikDersSaati} saatinin tamamı zaten yerleşmiş.");

        if (!HucreIslemleri.HucreUygunMu(gun, saat, o))
        {
            // The analysis runs only on failure, and only to produce the message; the board is not
            // changed.
            var analiz = YerlesmeAnalizi.HucreyiDegerlendir(o, gun, saat, 1);
            return Sonuc.Olmadi(YerlesmeAnalizi.SebepMetni(analiz.Sebep));
        }

        HucreIslemleri.HucreyiYerlestir(gun, saat, ortakDersNo);
        return Sonuc.Oldu();
    }

    /// <summary>Hücreyi boşaltır (öğretmen+sınıf+derslik matrislerinden siler).</summary>
    public static Sonuc Temizle(PanoSahibi sahip, int sahipNo, int gun, int saat)
    {
        var ders = HucredekiDersNo(sahip, sahipNo, gun, saat);
        if (ders == 0) return Sonuc.Olmadi("Hücre zaten boş.");
        if (!Hareketli(sahip, sahipNo, gun, saat))
            return Sonuc.Olmadi("Bu hücre sabitlenmiş. Önce kilidi açın.");

        HucreIslemleri.HucreyiTemizle(gun, saat, ders);
        return Sonuc.Oldu();
    }

    /// <summary>
    /// Hücreyi başka bir hücreye taşır. Hedef uygun değilse (öğretmenin o saatte
    /// meşgul/kapalı olması, derslik çakışması...) kaynak hücre aynen korunur.
    /// </summary>
    public static Sonuc Tasi(PanoSahibi sahip, int sahipNo, int kaynakGun, int kaynakSaat, int hedefGun, int hedefSaat)
    {
        if (kaynakGun == hedefGun && kaynakSaat == hedefSaat) return Sonuc.Oldu();

        var ders = HucredekiDersNo(sahip, sahipNo, kaynakGun, kaynakSaat);
        if (ders == 0) return Sonuc.Olmadi("Taşınacak ders yok.");
        if (!Hareketli(sahip, sahipNo, kaynakGun, kaynakSaat))
            return Sonuc.Olmadi("Bu hücre sabitlenmiş. Önce kilidi açın.");
        if (HucredekiDersNo(sahip, sahipNo, hedefGun, hedefSaat) != 0)
            return Sonuc.Olmadi("Hedef hücre dolu. Önce oradaki dersi kaldırın.");

        // The source is cleared before the target is checked, because HucreUygunMu would otherwise
        // see the lesson's own teacher, class and room busy at the source hour. Every failure path
        // after this point must put the source back.
        HucreIslemleri.HucreyiTemizle(kaynakGun, kaynakSaat, ders);
        var o = D.OrtakDersIle(ders);
        if (o != null && HucreIslemleri.HucreUygunMu(hedefGun, hedefSaat, o))
        {
            HucreIslemleri.HucreyiYerlestir(hedefGun, hedefSaat, ders);
            return Sonuc.Oldu();
        }

        // The reason is asked while the source is still empty, so the lesson's own hour is not
        // taken for it. Restoring the source is reached both when the target is unsuitable and
        // when the lesson record is missing, so the board always comes back to its earlier state.
        var sebep = o == null ? default : YerlesmeAnalizi.HucreyiDegerlendir(o, hedefGun, hedefSaat, 1).Sebep;
        HucreIslemleri.HucreyiYerlestir(kaynakGun, kaynakSaat, ders);
        if (o == null) return Sonuc.Olmadi("Ders kaydı bulunamadı.");
        return Sonuc.Olmadi(YerlesmeAnalizi.SebepMetni(sebep));
    }

    /// <summary>
    /// Aynı dersin birleşik blok halindeki uzunluk saatlik parçasını birlikte taşır.
    /// Blok gün sonuna sığmıyorsa, içinde sabitlenmiş saat varsa veya hedef
    /// aralıkta başka bir ders varsa taşıma yapılmaz. Hedefe yerleşme yarıda
    /// kalırsa blok eski yerine geri konur. Hedef aralık eskiyle örtüşüyorsa
    /// (sadece kayma) kendi parçaları engel sayılmaz.
    /// </summary>
    public static Sonuc BlokTasi(PanoSahibi sahip, int sahipNo, int kaynakGun, int kaynakSaat, int uzunluk, int hedefGun, int hedefSaat, int saatSayisi)
    {
        // A block of one hour or less is handled as a single-cell move.
        if (uzunluk <= 1)
            return Tasi(sahip, sahipNo, kaynakGun, kaynakSaat, hedefGun, hedefSaat);

        if (kaynakGun == hedefGun && kaynakSaat == hedefSaat)
            return Sonuc.Oldu();

        var ders = HucredekiDersNo(sahip, sahipNo, kaynakGun, kaynakSaat);
        if (ders == 0) return Sonuc.Olmadi("Taşınacak ders yok.");
        // Hours run from 1, so the block's last hour is hedefSaat + uzunluk - 1.
        if (hedefSaat + uzunluk - 1 > saatSayisi)
            return Sonuc.Olmadi($"{uzunluk} saatlik blok gün sonuna sığmıyor.");

        // Blok içinde sabitlenmiş hücre varsa iptal edilir.
        for (var k = 0; k < uzunluk; k++)
        {
            if (!Hareketli(sahip, sahipNo, kaynakGun, kaynakSaat + k))
                return Sonuc.Olmadi("Blok içinde sabitlenmiş saat var. Önce kilidi açın.");
        }

        // A target cell holding the same lesson is allowed, because on a shift within the same day
        // the block's own hours can overlap the target range. Those cells are emptied by the
        // clearing loop that follows.
        for (var k = 0; k < uzunluk; k++)
        {
            var hedefDersi = HucredekiDersNo(sahip, sahipNo, hedefGun, hedefSaat + k);
            if (hedefDersi != 0 && hedefDersi != ders)
                return Sonuc.Olmadi("Hedef bölgede başka ders var.");
        }

        // Kaynağı temizle
        for (var k = 0; k < uzunluk; k++)
            HucreIslemleri.HucreyiTemizle(kaynakGun, kaynakSaat + k, ders);

        var o = D.OrtakDersIle(ders);
        if (o != null)
        {
            var basarili = true;
            var yazilan = 0;
            // Placement stops at the first unsuitable hour. The yazilan hours already written stay
            // on the board until the rollback loop below removes them.
            for (var k = 0; k < uzunluk && basarili; k++)
            {
                if (HucreIslemleri.HucreUygunMu(hedefGun, hedefSaat + k, o))
                {
                    HucreIslemleri.HucreyiYerlestir(hedefGun, hedefSaat + k, ders);
                    yazilan++;
                }
                else
                    basarili = false;
            }
            if (basarili) return Sonuc.Oldu();

            // Hedefe yarım yazılmış olanları geri al
            for (var k = 0; k < yazilan; k++)
            {
                // Only the target cells written above are cleared, so lessons that were there
                // before, this lesson's own separate hours included, are left alone. Where the
                // target overlaps the source, those overlapping cells are cleared as well and then
                // refilled by the source restore below.
                if (HucredekiDersNo(sahip, sahipNo, hedefGun, hedefSaat + k) == ders)
                    HucreIslemleri.HucreyiTemizle(hedefGun, hedefSaat + k, ders);
            }
        }

        // The source block is written back both after a failed placement and when the lesson
        // record is missing.
        for (var k = 0; k < uzunluk; k++)
            HucreIslemleri.HucreyiYerlestir(kaynakGun, kaynakSaat + k, ders);
        return Sonuc.Olmadi("Blok bu güne/saate sığmıyor.");
    }

    /// <summary>
    /// Dersin eski öğretmendeki tüm saatlerinde müsait olan, dersin öğretmenleri
    /// arasında bulunmayan ve günlük ders sınırını aşmayacak öğretmenleri
    /// ada göre sıralı döndürür.
    /// </summary>
    public static List<Ogretmen> DersiDevralabilecekOgretmenler(int ortakDersNo, int eskiOgretmenNo)
    {
        var o = D.OrtakDersIle(ortakDersNo);
        var eskiOgretmen = D.OgretmenIle(eskiOgretmenNo);
        if (o == null || eskiOgretmen == null) return [];

        var gunSayisi = VeriDeposu.Aktif.Ayarlar.GunSayisi;
        var saatSayisi = VeriDeposu.Aktif.Ayarlar.SaatSayisi;
        var saatler = new List<(int Gun, int Saat)>();
        for (var g = 1; g <= gunSayisi; g++)
            for (var s = 1; s <= saatSayisi; s++)
                if (eskiOgretmen.OrtakDersNoMatrisi[g, s] == ortakDersNo)
                    saatler.Add((g, s));

        if (saatler.Count == 0) return [];

        var ayniDersinOgretmenleri = new HashSet<int>();
        // Teachers who already teach this lesson are left out as candidates. OgretmenNolari is
        // indexed from 1.
        for (var i = 1; i <= o.OgretmenSayisi; i++)
            ayniDersinOgretmenleri.Add(o.OgretmenNolari[i]);

        var adaylar = new List<Ogretmen>();
        foreach (var aday in VeriDeposu.Aktif.OgretmenListesi)
        {
            if (ayniDersinOgretmenleri.Contains(aday.No)) continue;
            var musait = true;
            foreach (var (gun, saat) in saatler)
            {
                if (MusaitlikHaritasi.OgretmenDurumu(aday, gun, saat) != HucreDurumu.Bos)
                {
                    musait = false;
                    break;
                }
            }
            if (!musait) continue;

            // Taşınan saatler adayın o günlerdeki yüküne eklenir; günlük sınırı
            // aşan aday listeye alınmaz.
            var maks = HucreIslemleri.OgretmenGunlukMaks(aday);
            // A maximum of zero or less disables the daily limit check.
            if (maks > 0)
            {
                // This counts how many hours each day would add to the candidate: for example
                // hours on Monday 2 and 3 and Wednesday 1 give Monday:2 and Wednesday:1. Each
                // day's total must stay at or below the daily maximum.
                var hergunEklenecek = saatler.Select(x => x.Gun).Distinct().ToDictionary(g => g, g => saatler.Count(x => x.Gun == g));
                if (hergunEklenecek.Any(kvp => aday.GunlukYerlesen[kvp.Key] + kvp.Value > maks))
                    continue;
            }

            adaylar.Add(aday);
        }

        return adaylar.OrderBy(t => t.AdiSoyadi, StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>
    /// Bir dersin saatlerini mevcut öğretmenden seçilen öğretmene aktarır.
    /// Sabitlenmiş saat varsa ya da seçilen öğretmen o saatlerde doluysa aktarım yapılmaz.
    /// </summary>
    public static Sonuc OgretmenDegistir(int ortakDersNo, int eskiOgretmenNo, int yeniOgretmenNo)
    {
        if (D.OrtakDersIle(ortakDersNo) == null)
            return Sonuc.Olmadi("Ders kaydı bulunamadı.");

        var eski = D.OgretmenIle(eskiOgretmenNo);
        var yeni = D.OgretmenIle(yeniOgretmenNo);
        if (eski == null)
            return Sonuc.Olmadi("Mevcut öğretmen bulunamadı.");
        if (yeni == null)
            return Sonuc.Olmadi("Seçilen öğretmen bulunamadı.");

        var gunSayisi = VeriDeposu.Aktif.Ayarlar.GunSayisi;
        var saatSayisi = VeriDeposu.Aktif.Ayarlar.SaatSayisi;
        var varMi = false;
        var kilitliVar = false;
        // The scan stops at the first locked hour. varMi is already true by then, so the locked
        // check takes effect.
        for (var g = 1; g <= gunSayisi && !kilitliVar; g++)
            for (var s = 1; s <= saatSayisi; s++)
                if (eski.OrtakDersNoMatrisi[g, s] == ortakDersNo)
                {
                    varMi = true;
                    // A teacher already holding the hour, for another lesson or this one, would
                    // have it overwritten and counted twice.
                    if (yeni.OrtakDersNoMatrisi[g, s] != 0)
                        return Sonuc.Olmadi("Seçilen öğretmen bu dersin bazı saatlerinde dolu.");
                    if (!eski.HareketliMatrisi[g, s])
                    {
                        kilitliVar = true;
                        break;
                    }
                }

        if (!varMi)
            return Sonuc.Olmadi("Bu ders bu öğretmene yerleşmemiş.");
        if (kilitliVar)
            return Sonuc.Olmadi("Bu dersin bazı saatleri sabitlenmiş. Önce kilidi açın.");

        OrtakDersIslemleri.OgretmenDegistir(ortakDersNo, eskiOgretmenNo, yeniOgretmenNo);
        return Sonuc.Oldu($"Ders {eski.AdiSoyadi} öğretmeninden {yeni.AdiSoyadi} öğretmenine verildi.");
    }

    /// <summary>Hücrenin kilidini (sabitlenmiş/hareketli) değiştirir.</summary>
    public static void KilidiDegistir(PanoSahibi sahip, int sahipNo, int gun, int saat)
    {
        var yeniHareketli = !Hareketli(sahip, sahipNo, gun, saat);
        switch (sahip)
        {
            case PanoSahibi.Ogretmen:
                HucreIslemleri.OgretmenKilidi(gun, saat, sahipNo, yeniHareketli);
                break;
            case PanoSahibi.Sinif:
                HucreIslemleri.SinifKilidi(gun, saat, sahipNo, yeniHareketli);
                break;
            default:
                HucreIslemleri.DerslikKilidi(gun, saat, sahipNo, yeniHareketli);
                break;
        }
    }

    /// <summary>
    /// Boş bir hücreyi kapatır/açar. Dolu hücre kapatılmaz; kapatılan hücre
    /// sabitlenmiş, açılan hücre hareketli olarak saklanır.
    /// </summary>
    public static Sonuc KapaliyiDegistir(PanoSahibi sahip, int sahipNo, int gun, int saat)
    {
        if (HucredekiDersNo(sahip, sahipNo, gun, saat) != 0)
            return Sonuc.Olmadi("Dolu hücre kapatılamaz. Önce dersi kaldırın.");

        var yeniKapali = !Kapali(sahip, sahipNo, gun, saat);
        switch (sahip)
        {
            case PanoSahibi.Ogretmen:
                if (D.OgretmenIle(sahipNo) is { } o)
                {
                    o.KapaliMatrisi[gun, saat] = yeniKapali;
                    // A closed cell is stored as locked and an opened cell as movable, keeping the
                    // two matrices in step.
                    o.HareketliMatrisi[gun, saat] = !yeniKapali;
                }
                break;
            case PanoSahibi.Sinif:
                if (D.SinifIle(sahipNo) is { } s)
                {
                    s.KapaliMatrisi[gun, saat] = yeniKapali;
                    s.HareketliMatrisi[gun, saat] = !yeniKapali;
                }
                break;
            case PanoSahibi.Derslik:
                if (D.DerslikIle(sahipNo) is { } d)
                {
                    d.KapaliMatrisi[gun, saat] = yeniKapali;
                    d.HareketliMatrisi[gun, saat] = !yeniKapali;
                }
                break;
        }

        return Sonuc.Oldu();
    }

    /// <summary>
    /// Günün boş saatlerini KAPALI yapar veya KAPALI'yı kaldırıp boş saatleri
    /// hareketli olarak açar. Dolu hücreler (ders) olduğu gibi kalır. O gün dolu
    /// saat varsa sayısı başarısız sonucun mesajında bildirilir.
    /// </summary>
    public static Sonuc GunuKapat(PanoSahibi sahip, int sahipNo, int gun, int saatSayisi, bool kapat)
    {
        var doluSayisi = 0;
        for (var s = 1; s <= saatSayisi; s++)
        {
            if (HucredekiDersNo(sahip, sahipNo, gun, s) != 0)
            {
                doluSayisi++;
                continue;
            }

            // Only cells whose state differs from the requested one are toggled, because
            // KapaliyiDegistir flips the value instead of setting it.
            if (Kapali(sahip, sahipNo, gun, s) != kapat)
                KapaliyiDegistir(sahip, sahipNo, gun, s);
        }

        // Filled hours are only counted, never changed. Any filled hour turns the result into a
        // failure even though the empty hours were already updated.
        return doluSayisi == 0
            ? Sonuc.Oldu()
            : Sonuc.Olmadi(kapat
                ? $"{doluSayisi} saatte ders var; o saatler kapatılmadı. Önce dersleri kaldırın."
                : $"{doluSayisi} saatte ders var; o saatler zaten açıktı.");
    }

    /// <summary>
    /// Bir saatteki kapalı öğretmen, dersteki sınıf ve dersteki öğretmen sayıları.
    /// </summary>
    public readonly record struct SaatOzeti(int KapaliOgretmen, int DersteSinif, int DersteOgretmen);

    public readonly record struct SaatYukTablosu(SaatOzeti[,] Hucreler, int ToplamSinif, int DersliOgretmen);

    public static SaatYukTablosu SaatYukleri(int gunSayisi, int saatSayisi)
    {
        var kapali = new int[gunSayisi + 1, saatSayisi + 1];
        var dersteSinif = new int[gunSayisi + 1, saatSayisi + 1];
        var dersteOgretmen = new int[gunSayisi + 1, saatSayisi + 1];

        foreach (var o in D.OgretmenListesi)
        {
            for (var g = 1; g <= gunSayisi; g++)
            {
                for (var s = 1; s <= saatSayisi; s++)
                {
                    if (o.KapaliMatrisi[g, s]) kapali[g, s]++;
                    if (o.OrtakDersNoMatrisi[g, s] != 0) dersteOgretmen[g, s]++;
                }
            }
        }

        foreach (var sinif in D.SinifListesi)
        {
            for (var g = 1; g <= gunSayisi; g++)
                for (var s = 1; s <= saatSayisi; s++)
                    if (sinif.OrtakDersNoMatrisi[g, s] != 0) dersteSinif[g, s]++;
        }

        var hucreler = new SaatOzeti[gunSayisi + 1, saatSayisi + 1];
        for (var g = 1; g <= gunSayisi; g++)
            for (var s = 1; s <= saatSayisi; s++)
                hucreler[g, s] = new SaatOzeti(kapali[g, s], dersteSinif[g, s], dersteOgretmen[g, s]);

        return new SaatYukTablosu(hucreler, D.SinifSayisi, DersliOgretmenSayisi());
    }

    private static int DersliOgretmenSayisi() => DersliOgretmenNolari().Count;

    private static HashSet<int> DersliOgretmenNolari()
    {
        var ogretmenNolari = new HashSet<int>();
        foreach (var od in D.TumOrtakDersler.Values)
            for (var i = 1; i <= od.OgretmenSayisi; i++)
                ogretmenNolari.Add(od.OgretmenNolari[i]);
        return ogretmenNolari;
    }

    /// <summary>
    /// Bir öğretmen için önerilen kapalı matris uygulanırsa, dersi olan
    /// öğretmenlerin sayısının sınıf sayısını karşılamayacağı ve bu eksikliğin
    /// mevcut durumdan büyük olacağı saatleri döndürür.
    /// </summary>
    public static List<SaatKapasitesi> KapatmaUyarilari(int ogretmenNo, bool[,] onerilen, int gunSayisi, int saatSayisi)
    {
        var sinifSayisi = D.SinifSayisi;
        // With no classes, no hour can be short of teachers.
        if (sinifSayisi == 0) return [];

        var ogretmenNolari = DersliOgretmenNolari();
        // A teacher with no lessons does not count toward capacity, so closing their hours can
        // never reduce the number of teachers available.
        if (!ogretmenNolari.Contains(ogretmenNo))
            return [];

        var dersliOgretmen = ogretmenNolari.Count;

        var kapaliMevcut = new int[gunSayisi + 1, saatSayisi + 1];
        var kapaliOneri = new int[gunSayisi + 1, saatSayisi + 1];

        // Only teachers who appear in some lesson are counted, which keeps these counts consistent
        // with dersliOgretmen.
        foreach (var no in ogretmenNolari)
        {
            var ogretmen = D.OgretmenIle(no);
            if (ogretmen == null) continue;
            var aday = no == ogretmenNo;
            for (var g = 1; g <= gunSayisi; g++)
                for (var s = 1; s <= saatSayisi; s++)
                {
                    if (ogretmen.KapaliMatrisi[g, s]) kapaliMevcut[g, s]++;
                    // For the teacher being checked, only the proposed matrix counts, not their
                    // current closures. Every other teacher keeps their present state.
                    if (aday ? onerilen[g, s] : ogretmen.KapaliMatrisi[g, s]) kapaliOneri[g, s]++;
                }
        }

        var sonuc = new List<SaatKapasitesi>();
        for (var g = 1; g <= gunSayisi; g++)
            for (var s = 1; s <= saatSayisi; s++)
            {
                // Eksik is ToplamSinif - (DersliOgretmen - KapaliOgretmen): with 10 classes, 9
                // teachers and 2 closed it is 10 - 7 = 3. Yetersiz holds when this is above zero.
                var kapasite = new SaatKapasitesi(g, s, dersliOgretmen, sinifSayisi, kapaliOneri[g, s]);
                if (!kapasite.Yetersiz) continue;

                // Mevcut durumda zaten var olan eksiklik bu öğretmenin önerisine
                // yazılmaz; uyarı yalnızca öneri eksikliği artırıyorsa çıkar.
                var mevcutEksik = sinifSayisi - (dersliOgretmen - kapaliMevcut[g, s]);
                if (kapasite.Eksik <= mevcutEksik) continue;

                sonuc.Add(kapasite);
            }

        return sonuc;
    }

    /// <summary>
    /// Öğretmenin mevcut kapalı matrisine verilen (gun, saat) listesini ekleyerek
    /// bir kerelik hesaplama yapar; öğretmenin kendi matrisi değişmez.
    /// </summary>
    public static List<SaatKapasitesi> KapatmaUyarilari(int ogretmenNo, IEnumerable<(int Gun, int Saat)> kapatilacak, int gunSayisi, int saatSayisi)
    {
        var og = D.OgretmenIle(ogretmenNo);
        if (og == null) return [];

        // The buffer is fixed at 8 by 19, so the teacher's KapaliMatrisi must have exactly that
        // many elements or fewer; Array.Copy copies element by element in row-major order, so both
        // arrays must also share the same second dimension or cells land under the wrong day and
        // hour. The copy keeps the teacher's own matrix unchanged.
        var onerilen = new bool[8, 19];
        Array.Copy(og.KapaliMatrisi, onerilen, og.KapaliMatrisi.Length);
        foreach (var (g, s) in kapatilacak)
            onerilen[g, s] = true;

        return KapatmaUyarilari(ogretmenNo, onerilen, gunSayisi, saatSayisi);
    }

    public readonly record struct SaatKapasitesi(int Gun, int Saat, int DersliOgretmen, int ToplamSinif, int KapaliOgretmen)
    {
        public int KalanOgretmen => DersliOgretmen - KapaliOgretmen;
        public int Eksik => ToplamSinif - KalanOgretmen;
        public bool Yetersiz => Eksik > 0;
    }

    /// <summary>
    /// Kapatma uyarılarından kullanıcıya gösterilecek metni üretir.
    /// </summary>
    public static string KapatmaUyariMetni(IReadOnlyList<SaatKapasitesi> uyarilar)
    {
        return uyarilar.Count switch
        {
            0 => "",
            1 => "Bu kapatmadan sonra o saatte açık kalan öğretmen sayısı sınıf sayısını karşılamıyor; o saatte en az bir sınıf boş kalır.",
            _ => $"Bu kapatmadan sonra {uyarilar.Count} saatte açık kalan öğretmen sayısı " +
                 "sınıf sayısını karşılamıyor; o saatlerde en az bir sınıf boş kalır.",
        };
    }

    /// <summary>Panonun tamamını boşaltır (sadece hareketli hücreleri). Silinen hücre sayısını döndürür.</summary>
    public static int PanoyuBosalt(PanoSahibi sahip, int sahipNo, int gunSayisi, int saatSayisi)
    {
        var silinen = 0;
        for (var g = 1; g <= gunSayisi; g++)
            for (var s = 1; s <= saatSayisi; s++)
            {
                var ders = HucredekiDersNo(sahip, sahipNo, g, s);
                // Locked cells are kept and are not included in the returned count.
                if (ders != 0 && Hareketli(sahip, sahipNo, g, s))
                {
                    HucreIslemleri.HucreyiTemizle(g, s, ders);
                    silinen++;
                }
            }

        return silinen;
    }

    public static string KartUstSatiri(PanoSahibi sahip, OrtakDers c)
    {
        var d = D.DersIle(c.DersNo);
        // The short name is used when it is not empty, otherwise the full name. On a teacher's
        // board the top line shows classes and the bottom line shows the lesson; on other boards
        // the top line shows the lesson and the bottom line shows the teachers.
        return sahip == PanoSahibi.Ogretmen ? SiniflarinAdi(c) : (d?.KisaAdi is { Length: > 0 } k ? k : d?.Adi) ?? "";
    }

    public static string KartAltSatiri(PanoSahibi sahip, OrtakDers c)
    {
        var d = D.DersIle(c.DersNo);
        return sahip != PanoSahibi.Ogretmen ? OgretmenlerinAdi(c) : (d?.KisaAdi is { Length: > 0 } k ? k : d?.Adi) ?? "";
    }

    public static string SiniflarinAdi(OrtakDers c)
    {
        // The combined name is used only when the flag is set and the name is not blank. Classes
        // that can't be found are skipped.
        if (c.BirlesikSinifKullan && !string.IsNullOrWhiteSpace(c.BirlesikSinifAdi))
            return c.BirlesikSinifAdi;

        var liste = new List<string>();
        for (var i = 1; i <= c.SinifSayisi; i++)
        {
            if (D.SinifIle(c.SinifNolari[i]) is { } s) liste.Add(s.Adi);
        }

        return string.Join("+", liste);
    }

    public static string OgretmenlerinAdi(OrtakDers c)
    {
        if (c.BirlesikOgretmenKullan && !string.IsNullOrWhiteSpace(c.BirlesikOgretmenAdi))
            return c.BirlesikOgretmenAdi;

        var liste = new List<string>();
        for (var i = 1; i <= c.OgretmenSayisi; i++)
        {
            if (D.OgretmenIle(c.OgretmenNolari[i]) is { } o) liste.Add(o.KisaAdi is { Length: > 0 } k ? k : o.AdiSoyadi);
        }

        return string.Join("+", liste);
    }

    public static string DersliklerinAdi(OrtakDers c)
    {
        var liste = new List<string>();
        for (var i = 1; i <= c.DerslikSayisi; i++)
        {
            if (D.DerslikIle(c.DerslikNolari[i]) is { } d) liste.Add(d.KisaAdi is { Length: > 0 } k ? k : d.Adi);
        }

        return string.Join("+", liste);
    }
}
