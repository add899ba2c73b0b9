/*
 * Adds, deletes and reorders the ders, sınıf, bina, derslik and öğretmen records of the active
 * VeriDeposu. Each add takes a fresh No from KayitYardimcisi, trims the text fields, sets KayitNo
 * from the current count plus one and stores the record under its No. Each delete first clears or
 * removes what points at the record (ortak dersler, sınıf öğretmeni links, BinaNo values,
 * nöbetler), then removes it and renumbers the remaining KayitNo values. The alphabetic sorts
 * rewrite KayitNo in Turkish order.
 */
using System.Globalization;
using AldaTec.Veri;

namespace AldaTec.Servisler;

/// <summary>
/// Varlık ekle / sil / sırala / alfabetik sırala — dersleri, sınıfları, binaları,
/// derslikleri, öğretmenleri yönetir.
/// </summary>
public static class KayitIslemleri
{
    /// <summary>
    /// VeriDeposu.Aktif is read again on every access, so each call works on whichever store is
    /// active at that moment.
    /// </summary>
    private static VeriDeposu D => VeriDeposu.Aktif;

    // ==========================================================
    //  DERSLER
    // ==========================================================
    public static Ders DersEkle(string adi, string kisaAdi, int haftalikDersSaati,
                                 string yerlesmeBicimi, string grubu = "")
    {
        var no = KayitYardimcisi.YeniDersNo();
        // KayitNo is taken from DersSayisi before the new ders is stored, so with DersSayisi 4 the
        // new ders gets 5.
        var d = new Ders
        {
            ProgramNo = Uygulama.AktifProgramNo,
            No = no,
            KayitNo = D.DersSayisi + 1,
            Adi = adi.Trim(),
            KisaAdi = kisaAdi.Trim(),
            HaftalikDersSaati = haftalikDersSaati,
            YerlesmeBicimi = YerlesmeBicimiYardimcisi.ParseEt(yerlesmeBicimi),
            Grubu = grubu.Trim(),
            DersMi = true,
        };
        // Marks every cell possible for days 1..GunSayisi and hours 1..SaatSayisi; because both
        // loops start at 1, index 0 of either dimension is not set here.
        for (var gun = 1; gun <= Sabitler.GunSayisi; gun++)
            for (var saat = 1; saat <= Sabitler.SaatSayisi; saat++)
                d.MumkunHucreler[gun, saat] = true;
        // The dictionary key is the same No written into the record.
        D.TumDersler[no] = d;
        return d;
    }

    public static void DersSil(int dersNo)
    {
        // Varsa önce buna ait ortak dersler.
        foreach (var od in OrtakDersIslemleri.DerseAitOrtakDersler(dersNo).ToList())
            OrtakDersIslemleri.OrtakDersSil(od.No);

        D.TumDersler.Remove(dersNo);
        // Closes the gap left by the deletion while keeping the old relative order: KayitNo
        // 1,2,3,4 with 2 deleted becomes 1,2,3.
        SiralamayiYenile(D.TumDersler.Values, d => d.KayitNo, (d, n) => d.KayitNo = n);
    }

    /// <summary>
    /// Only KayitNo changes; dictionary keys and No values stay the same.
    /// </summary>
    public static void DersleriAlfabetikSirala()
        => AlfabetikSirala(D.TumDersler.Values, d => d.Adi, (d, n) => d.KayitNo = n);

    public static void YerlesmeBicimiTumuneUygula(int kaynakDersNo)
    {
        // An unknown kaynakDersNo leaves every ders unchanged.
        var kaynak = D.DersIle(kaynakDersNo);
        if (kaynak is null) return;
        // The kaynak ders is included in the loop. Each ders gets its own cloned array, so a later
        // edit to one ders's YerlesmeBicimi does not change the others.
        foreach (var d in D.TumDersler.Values)
            d.YerlesmeBicimi = (int[])kaynak.YerlesmeBicimi.Clone();
    }

    // ==========================================================
    //  SINIFLAR
    // ==========================================================
    public static Sinif SinifEkle(string adi)
    {
        var no = KayitYardimcisi.YeniSinifNo();
        var s = new Sinif
        {
            ProgramNo = Uygulama.AktifProgramNo,
            No = no,
            KayitNo = D.SinifSayisi + 1,
            Adi = adi.Trim(),
            Duzey = Veri.OrtakSinav.SinifDuzeyi.Tahmin(adi),
        };
        // The sınıf, derslik and öğretmen records start their HareketliMatrisi through the same
        // helper. Ders records take the MumkunHucreler loop instead.
        EntityYardimcisi.HareketliMatrisiniBaslat(s.HareketliMatrisi);
        // The assignment expression returns the stored sınıf.
        return D.TumSiniflar[no] = s;
    }

    public static void SinifSil(int sinifNo)
    {
        // Varsa önce bu sınıfın ait olduğu ortak dersler.
        foreach (var od in OrtakDersIslemleri.SinifinDersleri(sinifNo).ToList())
        {
            // An ortak ders that has only this sınıf is deleted as a whole. A shared one only
            // loses this sınıf.
            if (od.SinifSayisi <= 1) OrtakDersIslemleri.OrtakDersSil(od.No);
            else OrtakDersIslemleri.SinifiOrtakCikar(od.No, sinifNo);
        }

        // Sınıf ÖĞRETMENİ bu sınıfa atanmışsa referansı temizle.
        foreach (var o in D.TumOgretmenler.Values)
            if (o.SinifOgretmeniSinifNo == sinifNo) o.SinifOgretmeniSinifNo = 0;

        D.TumSiniflar.Remove(sinifNo);
        SiralamayiYenile(D.TumSiniflar.Values, s => s.KayitNo, (s, n) => s.KayitNo = n);
    }

    public static void SiniflariAlfabetikSirala()
        => AlfabetikSirala(D.TumSiniflar.Values, s => s.Adi, (s, n) => s.KayitNo = n);

    /// <summary>
    /// Copies only the first and last hour of each day. Any other sınıf setting is left as it is.
    /// </summary>
    public static void GunlukSaatleriKopyala(int kaynakSinifNo, int hedefSinifNo)
    {
        var k = D.SinifIle(kaynakSinifNo);
        var h = D.SinifIle(hedefSinifNo);
        // If either sınıf is missing, nothing is copied.
        if (k is null || h is null) return;
        for (var gun = 1; gun <= Sabitler.GunSayisi; gun++)
        {
            h.GunlukIlkSaat[gun] = k.GunlukIlkSaat[gun];
            h.GunlukSonSaat[gun] = k.GunlukSonSaat[gun];
        }
    }

    // ==========================================================
    //  BİNALAR
    // ==========================================================
    public static Bina BinaEkle(string adi, string kisaAdi = "", string aciklama = "")
    {
        var no = KayitYardimcisi.YeniBinaNo();
        var b = new Bina
        {
            ProgramNo = Uygulama.AktifProgramNo,
            No = no,
            KayitNo = D.BinaSayisi + 1,
            Adi = adi.Trim(),
            KisaAdi = kisaAdi.Trim(),
            Aciklama = aciklama.Trim(),
        };
        return D.TumBinalar[no] = b;
    }

    public static void BinaSil(int binaNo)
    {
        // Sınıflar and nöbet yerleri that point at this bina are reset to BinaNo 0, which the code
        // uses for no bina.
        foreach (var s in D.TumSiniflar.Values)
            if (s.BinaNo == binaNo) s.BinaNo = 0;
        foreach (var y in D.TumNobetYerleri.Values)
            if (y.BinaNo == binaNo) y.BinaNo = 0;

        D.TumBinalar.Remove(binaNo);
        SiralamayiYenile(D.TumBinalar.Values, b => b.KayitNo, (b, n) => b.KayitNo = n);
    }

    public static void BinalariAlfabetikSirala()
        => AlfabetikSirala(D.TumBinalar.Values, b => b.Adi, (b, n) => b.KayitNo = n);

    /// <summary>
    /// Counts only sınıflar; nöbet yerleri in the bina are not included.
    /// </summary>
    public static int BinadakiSinifSayisi(int binaNo)
        => D.TumSiniflar.Values.Count(s => s.BinaNo == binaNo);

    // ==========================================================
    //  DERSLİKLER
    // ==========================================================
    public static Derslik DerslikEkle(string adi, string kisaAdi)
    {
        var no = KayitYardimcisi.YeniDerslikNo();
        var d = new Derslik
        {
            ProgramNo = Uygulama.AktifProgramNo,
            No = no,
            KayitNo = D.DerslikSayisi + 1,
            Adi = adi.Trim(),
            KisaAdi = kisaAdi.Trim(),
        };
        EntityYardimcisi.HareketliMatrisiniBaslat(d.HareketliMatrisi);
        return D.TumDerslikler[no] = d;
    }

    /// <summary>
    /// Ortak dersler that use this derslik are kept; only the derslik is taken out of each of them.
    /// </summary>
    public static void DerslikSil(int derslikNo)
    {
        // Varsa önce bu dersliği kullanan ortak dersler.
        foreach (var od in OrtakDersIslemleri.DerslikDersleri(derslikNo).ToList())
            OrtakDersIslemleri.DersliktenCikar(od.No, derslikNo);

        D.TumDerslikler.Remove(derslikNo);
        SiralamayiYenile(D.TumDerslikler.Values, d => d.KayitNo, (d, n) => d.KayitNo = n);
    }

    public static void DerslikleriAlfabetikSirala()
        => AlfabetikSirala(D.TumDerslikler.Values, d => d.Adi, (d, n) => d.KayitNo = n);

    // ==========================================================
    //  ÖĞRETMENLER
    // ==========================================================
    public static Ogretmen OgretmenEkle(string adiSoyadi, string kisaAdi, string bransi)
    {
        var no = KayitYardimcisi.YeniOgretmenNo();
        var o = new Ogretmen
        {
            ProgramNo = Uygulama.AktifProgramNo,
            No = no,
            KayitNo = D.OgretmenSayisi + 1,
            AdiSoyadi = adiSoyadi.Trim(),
            KisaAdi = kisaAdi.Trim(),
            Bransi = bransi.Trim(),
        };
        EntityYardimcisi.HareketliMatrisiniBaslat(o.HareketliMatrisi);
        return D.TumOgretmenler[no] = o;
    }

    /// <summary>
    /// Ortak dersler lose only this öğretmen, but the öğretmen's nöbetler are deleted outright.
    /// </summary>
    public static void OgretmenSil(int ogretmenNo)
    {
        // Varsa önce bu öğretmenin parçası olduğu ortak dersler.
        foreach (var od in OrtakDersIslemleri.OgretmeninDersleri(ogretmenNo).ToList())
            OrtakDersIslemleri.OgretmeniCikar(od.No, ogretmenNo);

        // Varsa bu öğretmene ait nöbetleri de sil
        D.TumNobetler.RemoveAll(n => n.OgretmenNo == ogretmenNo);

        D.TumOgretmenler.Remove(ogretmenNo);
        SiralamayiYenile(D.TumOgretmenler.Values, t => t.KayitNo, (t, n) => t.KayitNo = n);
    }

    public static void OgretmenleriAlfabetikSirala()
        => AlfabetikSirala(D.TumOgretmenler.Values, t => t.AdiSoyadi, (t, n) => t.KayitNo = n);

    /// <summary>
    /// Sorts by branş first and then by name within the same branş, both case-insensitive in
    /// Turkish order. KayitNo is then rewritten from 1.
    /// </summary>
    public static void OgretmenleriBransaSirala()
    {
        var n = 1;
        foreach (var o in D.TumOgretmenler.Values
            .OrderBy(t => t.Bransi, TurkceKarsilastirici)
            .ThenBy(t => t.AdiSoyadi, TurkceKarsilastirici))
            o.KayitNo = n++;
    }

    // ==========================================================
    //  KAYIT SIRASINI DEĞİŞTİR
    // ==========================================================
    public static void SirayiTakasEt<T>(T a, T b, Func<T, int> oku, Action<T, int> yaz)
    { var x = oku(a); var y = oku(b); yaz(a, y); yaz(b, x); }

    /// <summary>
    /// Orders by the current KayitNo values and writes 1..n. The sort is finished into a list
    /// before any value is written, so the writes cannot disturb the ordering. OrderBy is stable,
    /// so records with equal KayitNo keep their dictionary enumeration order.
    /// </summary>
    private static void SiralamayiYenile<T>(IEnumerable<T> kayitlar, Func<T, int> oku, Action<T, int> yaz)
    {
        var n = 1;
        foreach (var kayit in kayitlar.OrderBy(oku).ToList())
            yaz(kayit, n++);
    }

    /// <summary>
    /// Türkçe kültürüne göre, büyük/küçük harf ayırmadan ad karşılaştırır;
    /// "Ç", "Ş", "İ" gibi harfler Türkçe alfabedeki yerlerinde sıralanır.
    /// </summary>
    private static readonly StringComparer TurkceKarsilastirici =
        StringComparer.Create(CultureInfo.GetCultureInfo("tr-TR"), ignoreCase: true);

    /// <summary>
    /// Same numbering scheme as SiralamayiYenile, but the key is the name, compared with
    /// TurkceKarsilastirici. Records with equal names keep their enumeration order.
    /// </summary>
    private static void AlfabetikSirala<T>(IEnumerable<T> kayitlar, Func<T, string> ad, Action<T, int> yaz)
    {
        var n = 1;
        foreach (var kayit in kayitlar.OrderBy(ad, TurkceKarsilastirici).ToList())
            yaz(kayit, n++);
    }
}
