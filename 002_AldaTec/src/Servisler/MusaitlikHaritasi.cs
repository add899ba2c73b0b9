namespace AldaTec.Servisler;

using AldaTec.Veri;

/// <summary>
/// Bir sınıfın / öğretmenin / derslik havuzunun haftalık ızgarasını ortak ders
/// aday saati için tarayan durum haritası: kapalı hücre → Kapalı, sabit ders →
/// Sabit, alınmış ders → Dolu, geri kalanı → Bos.
/// </summary>
public static class MusaitlikHaritasi
{
    private static VeriDeposu D => VeriDeposu.Aktif;

    public static HucreDurumu SinifDurumu(Sinif s, int gun, int saat)
    {
        int ilk = s.GunlukIlkSaat[gun], son = s.GunlukSonSaat[gun];
        // A day whose first or last period is 0 or negative has no lessons at all, so every period
        // of that day is out of range before any matrix is read.
        if (ilk <= 0 || son <= 0 || saat < ilk || saat > son) return HucreDurumu.AlanDisi;
        if (s.KapaliMatrisi[gun, saat]) return HucreDurumu.Kapali;
        // A cell that is not marked movable is treated as fixed, even when no joint lesson sits in
        // it.
        if (!s.HareketliMatrisi[gun, saat]) return HucreDurumu.Sabit;
        return s.OrtakDersNoMatrisi[gun, saat] != 0 ? HucreDurumu.Dolu : HucreDurumu.Bos;
    }

    public static HucreDurumu OgretmenDurumu(Ogretmen t, int gun, int saat)
    {
        if (t.KapaliMatrisi[gun, saat]) return HucreDurumu.Kapali;
        if (!t.HareketliMatrisi[gun, saat]) return HucreDurumu.Sabit;
        return t.OrtakDersNoMatrisi[gun, saat] != 0 ? HucreDurumu.Dolu : HucreDurumu.Bos;
    }

    public static HucreDurumu DerslikDurumu(Derslik r, int gun, int saat)
    {
        if (r.KapaliMatrisi[gun, saat]) return HucreDurumu.Kapali;
        if (!r.HareketliMatrisi[gun, saat]) return HucreDurumu.Sabit;
        return r.OrtakDersNoMatrisi[gun, saat] != 0 ? HucreDurumu.Dolu : HucreDurumu.Bos;
    }

    /// <summary>Ortak dersi bu saate alan SINIFLARIN durumu — birden fazla
    /// sınıf varsa en kısıtlayıcı belirleyici (sabit/dolu/kapalı).</summary>
    public static HucreDurumu SiniflarinDurumu(OrtakDers c, int gun, int saat)
    {
        // A lesson with no classes counts as Dolu, so it can never be placed from this side.
        if (c.SinifSayisi == 0) return HucreDurumu.Dolu;
        var sonuc = HucreDurumu.Bos;
        // Class lists are 1-based; index 0 of SinifNolari is never read.
        for (int i = 1; i <= c.SinifSayisi; i++)
        {
            var s = D.SinifIle(c.SinifNolari[i]);
            // A class number that no longer resolves is skipped rather than blocking the cell.
            if (s == null) continue;
            var d = SinifDurumu(s, gun, saat);
            // The comparison relies on the enum order: a larger HucreDurumu value is more
            // restrictive, so the worst class decides the cell.
            if (d > sonuc) sonuc = d;
        }
        return sonuc;
    }

    public static HucreDurumu OgretmenlerinDurumu(OrtakDers c, int gun, int saat)
    {
        // A lesson with no teachers counts as Dolu, the same rule as for classes.
        if (c.OgretmenSayisi == 0) return HucreDurumu.Dolu;
        var sonuc = HucreDurumu.Bos;
        for (int i = 1; i <= c.OgretmenSayisi; i++)
        {
            var t = D.OgretmenIle(c.OgretmenNolari[i]);
            if (t == null) continue;
            var d = OgretmenDurumu(t, gun, saat);
            if (d > sonuc) sonuc = d;
        }
        return sonuc;
    }

    /// <summary>Bu ders için listelenmiş DERSLİKLERİN durumu.
    /// En az kısıtlayıcı olanı seçer; hiç derslik yoksa veya hiçbiri
    /// bulunamazsa Bos döner.</summary>
    public static HucreDurumu DersliklerinDurumu(OrtakDers c, int gun, int saat)
    {
        // Unlike classes and teachers, having no rooms never blocks a cell.
        if (c.DerslikSayisi == 0) return HucreDurumu.Bos;
        // AlanDisi acts as a sentinel above every real state, so the smallest state found means at
        // least one room is usable.
        var sonuc = HucreDurumu.AlanDisi;
        for (int i = 1; i <= c.DerslikSayisi; i++)
        {
            var r = D.DerslikIle(c.DerslikNolari[i]);
            if (r == null) continue;
            var d = DerslikDurumu(r, gun, saat);
            if (d < sonuc) sonuc = d;
        }
        // If every listed room failed to resolve, the sentinel survives and is reported as Bos.
        return sonuc == HucreDurumu.AlanDisi ? HucreDurumu.Bos : sonuc;
    }

    /// <summary>bu saat için karşı tarafın uygunluğu (sınıf panosundayken
    /// öğretmenlerin durumu, öğretmen panosundayken sınıfların durumu).</summary>
    public static HucreDurumu KarsiTaraf(PanoSahibi sahip, OrtakDers c, int gun, int saat)
        => sahip switch
        {
            PanoSahibi.Ogretmen => SiniflarinDurumu(c, gun, saat),
            PanoSahibi.Sinif => OgretmenlerinDurumu(c, gun, saat),
            _ => EnKisitli(SiniflarinDurumu(c, gun, saat), OgretmenlerinDurumu(c, gun, saat)),
        };

    /// <summary>
    /// On a tie either value is returned, since both are equal.
    /// </summary>
    private static HucreDurumu EnKisitli(HucreDurumu a, HucreDurumu b) => a >= b ? a : b;

    /// <summary>Partner engeli: parçalı derste aynı taraftaki başka bir kaynak
    /// aynı saatte boş değilse işaretlenir (öğretmen panosunda dersin diğer
    /// öğretmenleri, sınıf panosunda diğer sınıfları). Diğer panolarda engel yok.</summary>
    public static bool PartnerEngeli(PanoSahibi sahip, OrtakDers c, int sahipNo, int gun, int saat)
    {
        if (sahip == PanoSahibi.Ogretmen)
        {
            // With fewer than two teachers there is no partner to check.
            if (c.OgretmenSayisi < 2) return false;
            for (int i = 1; i <= c.OgretmenSayisi; i++)
            {
                int no = c.OgretmenNolari[i];
                if (no == sahipNo) continue;
                var t = D.OgretmenIle(no);
                if (t != null && OgretmenDurumu(t, gun, saat) != HucreDurumu.Bos) return true;
            }
            return false;
        }
        if (sahip == PanoSahibi.Sinif)
        {
            if (c.SinifSayisi < 2) return false;
            for (int i = 1; i <= c.SinifSayisi; i++)
            {
                int no = c.SinifNolari[i];
                if (no == sahipNo) continue;
                var s = D.SinifIle(no);
                if (s != null && SinifDurumu(s, gun, saat) != HucreDurumu.Bos) return true;
            }
        }
        return false;
    }

    /// <summary>Gün x saat boyutlu durum ızgarası (X = gün, Y = saat,
    /// 1 tabanlı).</summary>
    public static Hucre[,] Cikar(PanoSahibi sahip, int sahipNo, OrtakDers c,
                                 int gunSayisi, int saatSayisi)
    {
        // The grid gets one extra row and column so that day and period can index it directly from
        // 1; index 0 stays default.
        var alan = new Hucre[gunSayisi + 1, saatSayisi + 1];
        for (int gun = 1; gun <= gunSayisi; gun++)
            for (int saat = 1; saat <= saatSayisi; saat++)
            {
                // On the room board both classes and teachers are checked, because the switch
                // default covers that owner.
                var durum = KarsiTaraf(sahip, c, gun, saat);
                // Derslik panosu dışındaki panolarda DERSLİKLERİN durumu da dikkate alınır
                if (sahip != PanoSahibi.Derslik && durum == HucreDurumu.Bos)
                {
                    var dd = DersliklerinDurumu(c, gun, saat);
                    // Room state only replaces a free cell, so a class or teacher restriction is
                    // never overwritten by a room state.
                    if (dd != HucreDurumu.Bos) durum = dd;
                }
                alan[gun, saat] = new Hucre(durum, PartnerEngeli(sahip, c, sahipNo, gun, saat));
            }
        return alan;
    }

    public readonly record struct Hucre(HucreDurumu Durum, bool PartnerEngeli)
    {
        /// <summary>
        /// A cell is usable only when it is free and has no partner block.
        /// </summary>
        public bool Uygun => Durum == HucreDurumu.Bos && !PartnerEngeli;
    }

    public static string DurumMetni(HucreDurumu durum, PanoSahibi sahip)
    {
        var k = sahip switch
        {
            PanoSahibi.Ogretmen => "Sınıf",
            PanoSahibi.Sinif => "Öğretmen",
            _ => "Sınıf/öğretmen",
        };
        return durum switch
        {
            HucreDurumu.Bos => $"{k} boş — ders buraya konabilir",
            HucreDurumu.Dolu => $"{k} bu saatte başka derste",
            HucreDurumu.Sabit => $"{k} tarafında sabitlenmiş saat",
            HucreDurumu.Kapali => $"{k} bu saati kapatmış",
            _ => "Sınıfın günlük ders aralığı dışında",
        };
    }
}
