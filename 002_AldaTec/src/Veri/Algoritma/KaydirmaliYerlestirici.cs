namespace AldaTec.Veri.Algoritma;

/// <summary>
/// Kaydırmalı yerleştirme motoru: bir ortak dersin L saatlik bloğunu haftada uygun bir yere
/// (<see cref="Yerlestir"/>) ya da verilen gün ve saate (<see cref="HedefeYerlestir"/>) koyar.
/// Doğrudan yer yoksa ve <see cref="ZincirDerinligi"/> 1'den büyükse yolu kesen hareketli
/// blokları kenara alır, bloğu koyar ve kenara alınanları bir kademe daha sığ olarak yeniden
/// yerleştirir.
/// <para>Her hücre değişikliği <see cref="YerlesimGunlugu"/> üzerinden yapılır; tutmayan bir
/// deneme girişte alınan günlük konumuna geri alınır. İptal ya da biten bütçe de yalnızca
/// false döndürür, hiçbir zaman istisna atmaz.</para>
/// </summary>
internal sealed class KaydirmaliYerlestirici
{
    private readonly YerlesimGunlugu _gunluk;
    private readonly int _gunSayisi;
    private readonly int _saatSayisi;
    private int _deneme;

    public KaydirmaliYerlestirici(YerlesimGunlugu gunluk, int gun, int saat, CancellationToken iptal)
    {
        _gunluk = gunluk;
        _gunSayisi = Math.Clamp(gun, 1, Sabitler.GunSayisi);
        _saatSayisi = Math.Clamp(saat, 1, Sabitler.SaatSayisi);
        Iptal = iptal;
    }

    /// <summary>
    /// Dağıtım turu: o turda yerleştirilen blok boyu. Zincirde bundan (ve konan bloktan) uzun
    /// bloklar kenara alınmaz.
    /// </summary>
    public int Tur { get; set; } = 1;

    /// <summary>1: yalnız doğrudan yerleştirme; her fazlası bir kademe kaydırma.</summary>
    public int ZincirDerinligi { get; set; } = 1;

    /// <summary>Bir sayaç sıfırlamasından sonra denenebilecek en çok konum.</summary>
    public int DenemeButcesi { get; set; } = 5000;

    public CancellationToken Iptal { get; set; }

    public void DenemeSayaciniSifirla() => _deneme = 0;

    /// <summary>
    /// Bloğu haftanın uygun bir yerine koyar. Blok sığmazsa ve ders izin veriyorsa bir saat
    /// büyütülmüş (madde 12) ya da bölünmüş (DevamliMi veya madde 5) hâli denenir. true: dersin
    /// yerleşen saati arttı.
    /// </summary>
    public bool Yerlestir(int ortakDersNo, int uzunluk)
    {
        var c = VeriDeposu.Aktif.OrtakDersIle(ortakDersNo);
        if (c is null || uzunluk <= 0) return false;

        if (BlokYerlestir(c, uzunluk, ZincirDerinligi, [])) return true;

        if (OtomatAyarlari.EtkinEvet(OtomatAyarlari.BlokBirlesebilir, c)
            && c.YerlesmisSaat + uzunluk + 1 <= c.HaftalikDersSaati
            && BlokYerlestir(c, uzunluk + 1, ZincirDerinligi, []))
            return true;

        // A block may be split when the lesson allows it, or by option 5, unless it must never
        // be split; the largest part that fits is placed and the caller asks again for the rest.
        if (uzunluk > 1 && !c.KesinlikleBolunmesin
            && (c.DevamliMi || OtomatAyarlari.EtkinEvet(OtomatAyarlari.BlokBolunebilir, c)))
            for (var parca = uzunluk - 1; parca >= 1; parca--)
                if (BlokYerlestir(c, parca, ZincirDerinligi, [])) return true;

        return false;
    }

    /// <summary>
    /// Bloğu tam olarak verilen gün ve saate koyar; <paramref name="zincirli"/> ise yolu kesen
    /// hareketli bloklar kenara alınıp yeniden yerleştirilebilir.
    /// </summary>
    public bool HedefeYerlestir(int ortakDersNo, int uzunluk, int gun, int saat, bool zincirli)
    {
        var c = VeriDeposu.Aktif.OrtakDersIle(ortakDersNo);
        if (c is null || uzunluk <= 0 || gun < 1 || gun > _gunSayisi) return false;
        if (BitmeliMi()) return false;
        if (Uygun(c, uzunluk, gun, saat, IkinciDersGevsetilebilir(c, uzunluk)))
        {
            _gunluk.Yerlestir(c.No, uzunluk, gun, saat);
            return true;
        }
        return zincirli && ZincirDerinligi > 1 && KaydirarakYerlestir(c, uzunluk, gun, saat, ZincirDerinligi, []);
    }

    private bool BitmeliMi() => Iptal.IsCancellationRequested || _deneme >= DenemeButcesi;

    private bool BlokYerlestir(OrtakDers c, int uzunluk, int derinlik, HashSet<int> zincirdekiler)
    {
        if (c.YerlesmisSaat + uzunluk > c.HaftalikDersSaati) return false;
        var adaylar = Adaylar(c, uzunluk);

        // Option 9 loosens option 4 only when no day is left that keeps it.
        foreach (var gevsek in new[] { false, true })
        {
            if (gevsek && !IkinciDersGevsetilebilir(c, uzunluk)) break;
            foreach (var (gun, saat) in adaylar)
            {
                if (BitmeliMi()) return false;
                _deneme++;
                if (!Uygun(c, uzunluk, gun, saat, gevsek)) continue;
                _gunluk.Yerlestir(c.No, uzunluk, gun, saat);
                return true;
            }
        }

        if (derinlik <= 1) return false;
        foreach (var (gun, saat) in adaylar)
        {
            if (BitmeliMi()) return false;
            if (KaydirarakYerlestir(c, uzunluk, gun, saat, derinlik, zincirdekiler)) return true;
        }
        return false;
    }

    /// <summary>
    /// Yolu kesen blokları kenara alır, bloğu koyar ve kenara alınanları yeniden yerleştirir;
    /// biri yerleşmezse her şey girişteki konuma geri alınır.
    /// </summary>
    private bool KaydirarakYerlestir(OrtakDers c, int uzunluk, int gun, int saat, int derinlik, HashSet<int> zincirdekiler)
    {
        if (saat < 1 || saat + uzunluk - 1 > _saatSayisi || !HucreIslemleri.Hareketli(gun, saat, uzunluk, c)) return false;
        var engeller = Engeller(c, uzunluk, gun, saat, zincirdekiler);
        if (engeller is null || engeller.Count == 0) return false;

        _deneme++;
        var konum = _gunluk.Konum;
        foreach (var b in engeller)
            _gunluk.Sil(b.Ders.No, b.Uzunluk, gun, b.Saat);

        var yeniZincir = new HashSet<int>(zincirdekiler) { c.No };
        if (Uygun(c, uzunluk, gun, saat, gevsek: false))
        {
            _gunluk.Yerlestir(c.No, uzunluk, gun, saat);
            if (engeller.All(b => BlokYerlestir(b.Ders, b.Uzunluk, derinlik - 1, yeniZincir)))
                return true;
        }
        _gunluk.GeriAl(konum);
        return false;
    }

    private readonly record struct Blok(OrtakDers Ders, int Saat, int Uzunluk);

    /// <summary>
    /// Dersin öğretmen, sınıf ve dersliklerinde bu saatleri tutan bloklar; biri taşınamıyorsa null.
    /// </summary>
    private List<Blok>? Engeller(OrtakDers c, int uzunluk, int gun, int saat, HashSet<int> zincirdekiler)
    {
        var nolar = new HashSet<int>();
        for (var h = saat; h < saat + uzunluk; h++)
        {
            for (var a = 1; a <= c.OgretmenSayisi; a++)
                if (VeriDeposu.Aktif.OgretmenIle(c.OgretmenNolari[a]) is { } t) nolar.Add(t.OrtakDersNoMatrisi[gun, h]);
            for (var a = 1; a <= c.SinifSayisi; a++)
                if (VeriDeposu.Aktif.SinifIle(c.SinifNolari[a]) is { } s) nolar.Add(s.OrtakDersNoMatrisi[gun, h]);
            for (var a = 1; a <= c.DerslikSayisi; a++)
                if (VeriDeposu.Aktif.DerslikIle(c.DerslikNolari[a]) is { } l) nolar.Add(l.OrtakDersNoMatrisi[gun, h]);
        }
        nolar.Remove(0);

        var bloklar = new List<Blok>();
        var enUzun = Math.Max(Tur, uzunluk);
        foreach (var no in nolar)
        {
            var d = VeriDeposu.Aktif.OrtakDersIle(no);
            if (d is null || no == c.No || zincirdekiler.Contains(no) || d.SecmeliGrupId != 0) return null;
            foreach (var (bas, uz) in BlokAraliklari(d, gun, saat, uzunluk))
            {
                if (uz > enUzun || !HucreIslemleri.Hareketli(gun, bas, uz, d)) return null;
                bloklar.Add(new Blok(d, bas, uz));
            }
        }
        return bloklar;
    }

    /// <summary>Dersin o gün [saat, saat+uzunluk) ile kesişen bloklarının başlangıç ve boyları.</summary>
    private static IEnumerable<(int Bas, int Uzunluk)> BlokAraliklari(OrtakDers d, int gun, int saat, int uzunluk)
    {
        var h = 1;
        while (h <= Sabitler.SaatSayisi)
        {
            if (!HucreIslemleri.OrtakDersYerlesikMi(d, gun, h)) { h++; continue; }
            var bas = d.BlokBaslangicSaatMatrisi[gun, h] > 0 ? d.BlokBaslangicSaatMatrisi[gun, h] : h;
            var uz = Math.Max(1, d.BlokUzunlukMatrisi[gun, bas]);
            if (bas < saat + uzunluk && saat < bas + uz) yield return (bas, uz);
            h = Math.Max(h + 1, bas + uz);
        }
    }

    /// <summary>
    /// Aranacak (gün, saat) konumları, tercih sırasıyla: dersin henüz olmadığı günler, binaya
    /// uyan günler, sınıfların daha az dolu olduğu günler; gün içinde ders saati kuralının
    /// dilimleri (yoksa dersin tüm aralığı) baştan sona.
    /// </summary>
    private List<(int Gun, int Saat)> Adaylar(OrtakDers c, int uzunluk)
    {
        var dilimler = DersSaatKurali.Dilimler(c);
        var binaTercihi = BinaKurali.TercihGerekliMi(c);
        var gunler = Enumerable.Range(1, _gunSayisi)
            .OrderBy(g => c.GunlukYerlesen[g] > 0)
            .ThenBy(g => binaTercihi && !BinaKurali.GunBinayaUyuyorMu(c, g, _saatSayisi))
            .ThenBy(g => SiniflarinYuku(c, g))
            .ThenBy(g => g);

        var sonuc = new List<(int, int)>();
        foreach (var gun in gunler)
        {
            int ilk = c.GunlukIlkSaat[gun], son = Math.Min(c.GunlukSonSaat[gun], _saatSayisi);
            if (ilk <= 0 || son < ilk) continue;
            if (dilimler.Count == 0)
            {
                for (var s = ilk; s + uzunluk - 1 <= son; s++) sonuc.Add((gun, s));
                continue;
            }
            foreach (var dilim in dilimler)
            {
                var (bas, ust) = DersSaatKurali.Aralik(dilim, ilk, son, uzunluk);
                for (var s = bas; s <= ust; s++)
                    if (!sonuc.Contains((gun, s))) sonuc.Add((gun, s));
            }
        }
        return sonuc;
    }

    private int SiniflarinYuku(OrtakDers c, int gun)
    {
        var yuk = 0;
        for (var a = 1; a <= c.SinifSayisi; a++)
            if (VeriDeposu.Aktif.SinifIle(c.SinifNolari[a]) is { } s)
                for (var h = 1; h <= _saatSayisi; h++)
                    if (s.OrtakDersNoMatrisi[gun, h] != 0) yuk++;
        return yuk;
    }

    /// <summary>
    /// Bloğun bu konuma kurallara uygun konup konamayacağı. <paramref name="gevsek"/> madde 9'un
    /// gevşemesiyle madde 4'ü ölçer.
    /// </summary>
    private bool Uygun(OrtakDers c, int uzunluk, int gun, int saat, bool gevsek)
    {
        if (saat < 1 || saat + uzunluk - 1 > _saatSayisi) return false;
        if (c.YerlesmisSaat + uzunluk > c.HaftalikDersSaati) return false;
        for (var h = saat; h < saat + uzunluk; h++)
            if (!HucreIslemleri.HucreUygunMu(gun, h, c)) return false;

        for (var a = 1; a <= c.OgretmenSayisi; a++)
        {
            if (VeriDeposu.Aktif.OgretmenIle(c.OgretmenNolari[a]) is not { } t) continue;
            var maks = HucreIslemleri.OgretmenGunlukMaks(t);
            if (maks > 0 && t.GunlukYerlesen[gun] + uzunluk > maks) return false;
            if (!BoslukUygun(t, uzunluk, gun, saat)) return false;
        }

        if (YerlesmeAnalizi.AyniGuneIkinciBlokMu(c, uzunluk, gun, _saatSayisi)) return false;
        if (!DevamlilikUygun(c, uzunluk, gun, saat)) return false;
        if (BinaKurali.Etkin && !BinaKurali.GecisBosluguVarMi(c, uzunluk, gun, saat, _saatSayisi)) return false;
        if (OtomatAyarlari.Genel(OtomatAyarlari.GunAraVer) == 1 && KomsuGundeVar(c, gun)) return false;
        if (OtomatAyarlari.Genel(OtomatAyarlari.GrupFarkliGun) == 1 && GrupAyniGunde(c, gun)) return false;
        if (OtomatAyarlari.EtkinEvet(OtomatAyarlari.AyniSinifFarkliDers, c))
        {
            var farkli = AyniGundekiFarkliDersler(c, gun);
            if (farkli > (gevsek ? 1 : 0) || (farkli > 0 && uzunluk > 1)) return false;
        }
        return true;
    }

    private static bool IkinciDersGevsetilebilir(OrtakDers c, int uzunluk) =>
        uzunluk == 1
        && OtomatAyarlari.Genel(OtomatAyarlari.IkinciDersGevsemesi) == 1
        && OtomatAyarlari.EtkinEvet(OtomatAyarlari.AyniSinifFarkliDers, c);

    /// <summary>
    /// Aynı ders bir sınıfta üst üste <see cref="Ayarlar.MaksimumDersDevamliligi"/> saatten
    /// fazla olmasın: bitişik aynı ders saatleri blokla birlikte sayılır.
    /// </summary>
    private bool DevamlilikUygun(OrtakDers c, int uzunluk, int gun, int saat)
    {
        var maks = VeriDeposu.Aktif.Ayarlar.MaksimumDersDevamliligi;
        if (maks <= 0) return true;
        for (var a = 1; a <= c.SinifSayisi; a++)
        {
            if (VeriDeposu.Aktif.SinifIle(c.SinifNolari[a]) is not { } s) continue;
            var seri = uzunluk;
            for (var h = saat - 1; h >= 1 && s.OrtakDersNoMatrisi[gun, h] == c.No; h--) seri++;
            for (var h = saat + uzunluk; h <= Sabitler.SaatSayisi && s.OrtakDersNoMatrisi[gun, h] == c.No; h++) seri++;
            if (seri > maks) return false;
        }
        return true;
    }

    /// <summary>
    /// Madde 1-3: boşluğa izin verilmeyen öğretmende blok, gün içi boşluğu madde 3'ün ve haftalık
    /// boşluğu madde 2'nin üstüne çıkaramaz (zaten üstündeyse artıramaz). Boşluk, iki dolu saat
    /// arasındaki kapalı olmayan hareketli saatlerdir.
    /// </summary>
    private bool BoslukUygun(Ogretmen t, int uzunluk, int gun, int saat)
    {
        if (OtomatAyarlari.Etkin(OtomatAyarlari.Bosluk, t) == 1) return true;
        var (gunOnce, enUzunOnce) = GunBosluklari(t, gun, 0, 0);
        var (gunSonra, enUzunSonra) = GunBosluklari(t, gun, saat, uzunluk);
        var aradaki = OtomatAyarlari.Etkin(OtomatAyarlari.AradakiBosluk, t);
        if (enUzunSonra > aradaki && enUzunSonra > enUzunOnce) return false;
        if (gunSonra <= gunOnce) return true;
        var haftalik = OtomatAyarlari.Etkin(OtomatAyarlari.HaftalikBosluk, t);
        var toplam = gunSonra;
        for (var g = 1; g <= _gunSayisi; g++)
            if (g != gun) toplam += GunBosluklari(t, g, 0, 0).Toplam;
        return toplam <= haftalik;
    }

    private (int Toplam, int EnUzun) GunBosluklari(Ogretmen t, int gun, int saat, int uzunluk)
    {
        int toplam = 0, enUzun = 0, aci = 0;
        var dersVar = false;
        for (var h = 1; h <= _saatSayisi; h++)
        {
            var dolu = t.OrtakDersNoMatrisi[gun, h] != 0 || t.DersDisiMatrisi[gun, h] > 0 || (h >= saat && h < saat + uzunluk);
            if (dolu)
            {
                if (dersVar) { toplam += aci; enUzun = Math.Max(enUzun, aci); }
                dersVar = true;
                aci = 0;
            }
            else if (dersVar && !t.KapaliMatrisi[gun, h] && t.HareketliMatrisi[gun, h]) aci++;
        }
        return (toplam, enUzun);
    }

    /// <summary>Madde 8: dersin bir önceki ya da sonraki günde bloğu var mı.</summary>
    private bool KomsuGundeVar(OrtakDers c, int gun) =>
        (gun > 1 && c.GunlukYerlesen[gun - 1] > 0) || (gun < _gunSayisi && c.GunlukYerlesen[gun + 1] > 0);

    /// <summary>Madde 7: aynı alandaki (Ders.Grubu) başka bir ders sınıflardan birinde o gün var mı.</summary>
    private bool GrupAyniGunde(OrtakDers c, int gun)
    {
        var grup = VeriDeposu.Aktif.DersIle(c.DersNo)?.Grubu.Trim() ?? "";
        if (grup.Length == 0) return false;
        for (var a = 1; a <= c.SinifSayisi; a++)
        {
            if (VeriDeposu.Aktif.SinifIle(c.SinifNolari[a]) is not { } s) continue;
            for (var h = 1; h <= _saatSayisi; h++)
            {
                var no = s.OrtakDersNoMatrisi[gun, h];
                if (no == 0 || no == c.No) continue;
                var ders = VeriDeposu.Aktif.DersIle(VeriDeposu.Aktif.OrtakDersIle(no)?.DersNo ?? 0);
                if (ders is not null && string.Equals(ders.Grubu.Trim(), grup, StringComparison.OrdinalIgnoreCase)) return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Madde 4: dersin öğretmenlerinin o gün aynı sınıflara verdiği başka derslerin sayısı.
    /// </summary>
    private int AyniGundekiFarkliDersler(OrtakDers c, int gun)
    {
        var siniflar = Enumerable.Range(1, c.SinifSayisi).Select(a => c.SinifNolari[a]).ToHashSet();
        var farkli = new HashSet<int>();
        for (var a = 1; a <= c.OgretmenSayisi; a++)
        {
            if (VeriDeposu.Aktif.OgretmenIle(c.OgretmenNolari[a]) is not { } t) continue;
            for (var h = 1; h <= _saatSayisi; h++)
            {
                var no = t.OrtakDersNoMatrisi[gun, h];
                if (no == 0 || no == c.No || VeriDeposu.Aktif.OrtakDersIle(no) is not { } d) continue;
                for (var k = 1; k <= d.SinifSayisi; k++)
                    if (siniflar.Contains(d.SinifNolari[k])) farkli.Add(no);
            }
        }
        return farkli.Count;
    }
}
