namespace AldaTec.Veri;

/// <summary>
/// Yeni kayıtlara numara verir: etkin depodaki en büyük numaranın bir fazlası. 0 boş hücre
/// anlamına geldiği için numaralar 1'den başlar.
/// </summary>
public static class KayitYardimcisi
{
    private static VeriDeposu D => VeriDeposu.Aktif;

    public static int YeniDersNo() => Yeni(D.TumDersler);
    public static int YeniSinifNo() => Yeni(D.TumSiniflar);
    public static int YeniBinaNo() => Yeni(D.TumBinalar);
    public static int YeniDerslikNo() => Yeni(D.TumDerslikler);
    public static int YeniOgretmenNo() => Yeni(D.TumOgretmenler);
    public static int YeniOrtakDersNo() => Yeni(D.TumOrtakDersler);
    public static int YeniNobetYeriNo() => Yeni(D.TumNobetYerleri);

    private static int Yeni<T>(Dictionary<int, T> kayitlar) =>
        Math.Max(0, kayitlar.Keys.DefaultIfEmpty(0).Max()) + 1;
}

/// <summary>Öğretmen, sınıf ve dersliklerin ortak matris işleri.</summary>
public static class EntityYardimcisi
{
    /// <summary>Gün 1..7, saat 1..18 hücrelerinin hepsini hareketli (kilitsiz) yapar.</summary>
    public static void HareketliMatrisiniBaslat(bool[,] matris)
    {
        for (var gun = 1; gun <= Sabitler.GunSayisi; gun++)
            for (var saat = 1; saat <= Sabitler.SaatSayisi; saat++)
                matris[gun, saat] = true;
    }

    /// <summary>
    /// Hiç hareketli hücresi olmayan matris (boş blobdan okunmuş, hiç başlatılmamış) başlatılır;
    /// aksi halde dokunulmaz.
    /// </summary>
    public static void HareketliMatrisiniDefansifDuzelt(bool[,] matris)
    {
        for (var gun = 1; gun <= Sabitler.GunSayisi; gun++)
            for (var saat = 1; saat <= Sabitler.SaatSayisi; saat++)
                if (matris[gun, saat]) return;
        HareketliMatrisiniBaslat(matris);
    }
}
