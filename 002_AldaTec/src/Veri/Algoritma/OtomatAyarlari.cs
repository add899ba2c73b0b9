namespace AldaTec.Veri.Algoritma;

/// <summary>
/// Dersleri yerleştiren otomatın ayarları.
/// Madde numaraları, otomat opsiyonları dizisinin indeksleridir.
/// </summary>
public static class OtomatAyarlari
{
    /// <summary>
    /// These numbers are indices into saved option arrays. Renumbering them would misread existing
    /// files.
    /// </summary>
    public const int Bosluk = 1;                  // 1 = hedefe dokunma
    public const int HaftalikBosluk = 2;          // haftada en çok kaç saat boşluk
    public const int AradakiBosluk = 3;           // aynı gündeki iki ders arası en çok kaç saat
    public const int AyniSinifFarkliDers = 4;     // aynı sınıfın farklı dersleri aynı güne gelmesin
    public const int BlokBolunebilir = 5;         // >2 saatlik blok yerleşmezse 2+1+1'e bölünebilir
    public const int GunlukMaksSaat = 6;          // bir öğretmenin bir günde en çok ders saati (0=sınırsız)
    public const int GrupFarkliGun = 7;           // aynı alandaki dersler farklı günlere
    public const int GunAraVer = 8;               // aynı dersin blokları arasında en az bir gün ara
    public const int IkinciDersGevsemesi = 9;     // gün kalmazsa aynı güne ikinci ders (1 saat)
    public const int IzinGunu = 10;               // bu saat ve altında ders veren öğretmene izin günü (0 = kapalı)
    public const int BinalarArasiGecis = 11;      // 1=açık: dersler binaya göre toplanır, bina değişince arada boşluk kalır
    public const int BlokBirlesebilir = 12;       // 1=açık: sığmayan parça dersin sonraki saatiyle birleştirilip denenir
    /// <summary>
    /// This is the upper bound of the loop in EtkinDegerleriYaz. A new item must be added after it
    /// and this constant moved.
    /// </summary>
    public const int SonMadde = BlokBirlesebilir;
    /// <summary>
    /// Index 19 of the options array holds the layout version of the saved file, not a rule value.
    /// It must stay clear of every rule number.
    /// </summary>
    private const int DuzenSurumuSlotu = 19;
    private const int GuncelDuzen = 4;

    /// <summary>
    /// These items may be overridden on a teacher's card. The items in the next list are read only
    /// from the general settings.
    /// </summary>
    public static readonly int[] OgretmeneOzelMaddeler = { Bosluk, HaftalikBosluk, AradakiBosluk, AyniSinifFarkliDers, BlokBolunebilir, BlokBirlesebilir, GunlukMaksSaat };
    public static readonly int[] YalnizGenelMaddeler  = { GrupFarkliGun, GunAraVer, IkinciDersGevsemesi, IzinGunu, BinalarArasiGecis };

    public static string Baslik(int madde) => madde switch
    {
        Bosluk                  => "Öğretmenin programında boşluk (pencere) olabilir",
        HaftalikBosluk          => "Haftada en fazla boşluk saati",
        AradakiBosluk           => "İki ders arasında en fazla boşluk saati",
        AyniSinifFarkliDers     => "Aynı sınıfın farklı dersleri aynı güne gelmesin",
        BlokBolunebilir         => "Yer bulunamazsa blok otomatik parçalanabilsin",
        GunlukMaksSaat          => "Öğretmene bir günde en fazla ders saati",
        GrupFarkliGun           => "Aynı alandaki dersler farklı günlere dağıtılsın",
        GunAraVer               => "Aynı dersin blokları arasında en az bir gün ara olsun",
        IkinciDersGevsemesi     => "Gün kalmazsa aynı güne ikinci ders konabilsin (1 saat)",
        IzinGunu                => "Bu saat ve altında derse giren öğretmene izin günü",
        BinalarArasiGecis       => "Öğretmenin dersleri binaya göre toplansın, bina değişince arada boşluk kalsın",
        BlokBirlesebilir        => "Yer bulunamazsa dersin blokları birleştirilebilsin",
        _                       => $"Madde {madde}",
    };

    /// Seçim panelindeki açıklama metni.
    public static string Aciklama(int madde) => madde switch
    {
        Bosluk              => "İşaretliyse öğretmenin günü içinde boş saat kalabilir; işaretli değilse aşağıdaki iki sınır uygulanır.",
        HaftalikBosluk      => "Hafta genelinde izin verilen toplam boş saat. 0 = hiç boşluk yok.",
        AradakiBosluk       => "Ardışık iki ders arasında bırakılabilecek en fazla boş saat. 0 = bitişik olmalı.",
        AyniSinifFarkliDers => "İşaretliyse aynı sınıfa aynı gün iki farklı ders verilmez.",
        BlokBolunebilir     => "İşaretliyse 2+2 gibi bir blok, yer bulunamazsa 2+1+1'e bölünebilir.",
        GunlukMaksSaat      => "0 = sınır yok.",
        GrupFarkliGun       => "Dersler ekranında aynı alana verilmiş dersler aynı güne gelmez.",
        GunAraVer           => "Yerleşme biçimi birden çok güne yayılıyorsa günler arka arkaya olmaz.",
        IkinciDersGevsemesi => "4. maddenin gevşemesi. Ders, o öğretmende kuralı bozmadan gidebileceği hiçbir gün kalmadıysa hiç yerleşmemektense aynı güne konur: sınıfa aynı gün en çok iki farklı ders verilir ve sonradan gelen ders o günde yalnız bir saat alır. 4. madde işaretli değilse bu maddenin etkisi yoktur.",
        IzinGunu            => "Haftalık ders saati bu değeri aşmayan öğretmenlere bir izin günü verilir: dağıtımdan önce uygun bir günü tamamen kapatılır, motor o güne ders koymaz. Dersi olan bir gün kapatılmaz; kapanınca kalan saatler dersleri almaya yetmiyorsa o öğretmen atlanır. Zaten kapalı bir günü olan öğretmene ikinci gün verilmez. 0 = kapalı.",
        BinalarArasiGecis   => "Sınıflara bina seçilmiş okullar için. Motor önce öğretmenin o gün girdiği binadan başka binaya sokmayacak günleri dener; aynı binadaki dersler böylece aynı güne toplanır. Yer bulunamaz da öğretmen aynı gün iki binaya girmek zorunda kalırsa iki ders arasında en az bir saat boşluk bırakılır. Hiç bina tanımlanmamışsa bu maddenin etkisi yoktur.",
        BlokBirlesebilir    => "İşaretliyse bir parça (ör. yerleşme biçimindeki tek saatlik bir dilim) hiçbir yere sığmadığında, dersin henüz yerleşmemiş bir sonraki saatiyle birleştirilip daha büyük tek bir blok olarak denenir — ör. \"1+1\" yerine \"2\". 5. maddenin tersi: orada sığmayan büyük blok küçülüyordu, burada sığmayan küçük parça büyüyor.",
        _                   => "",
    };

    /// <summary>
    /// Only the four listed items take a number. Every other item is a tick box, where 1 means on.
    /// </summary>
    public static bool OnayKutusuMu(int madde) => madde is not (HaftalikBosluk or AradakiBosluk or GunlukMaksSaat or IzinGunu);
    /// <summary>
    /// The day-off item compares a weekly hour count, so it allows values up to 126. All other
    /// number items are capped at 18.
    /// </summary>
    public static int UstSinir(int madde) => madde == IzinGunu ? 126 : 18;

    /// Dosyadaki değerleri bu paketi yazan düzene göre günceller.
    public static void SurumGecisiUygula()
    {
        var dizi = VeriDeposu.Aktif.Ayarlar.OtomatOpsiyonlari;
        // An array too short to hold the version slot carries no version, so it is left exactly as
        // loaded.
        if (dizi.Length <= DuzenSurumuSlotu) return;
        var dosyaSurumu = dizi[DuzenSurumuSlotu];
        // The version is stamped below, so each step runs only once per file and the current
        // layout is never changed.
        if (dosyaSurumu >= GuncelDuzen) return;

        if (dosyaSurumu < 2)
        {
            // Files older than layout 2 get items 6, 7 and 8 reset to 0, which means off or
            // unlimited. Every teacher's override mask is cleared too, so old per-teacher values
            // stop applying.
            dizi[6] = 0; dizi[7] = 0; dizi[8] = 0;
            foreach (var t in VeriDeposu.Aktif.TumOgretmenler.Values) t.OzelOpsiyonMaskesi = 0;
        }

        // Before layout 3, item 9 is switched on. The length check protects short arrays.
        if (dosyaSurumu < 3 && 9 < dizi.Length) dizi[9] = 1;

        // Before layout 4, the building rule is switched on by default.
        if (dosyaSurumu < 4 && BinalarArasiGecis < dizi.Length) dizi[BinalarArasiGecis] = 1;

        // Stamping the version last means the steps above run only if every earlier step has
        // finished.
        dizi[DuzenSurumuSlotu] = GuncelDuzen;
    }

    /// <summary>
    /// Yeni bir okulun dizisi güncel düzendedir: sürüm damgalı ve düzen adımlarının açtığı
    /// maddeler (9 ve bina kuralı) açık.
    /// </summary>
    internal static int[] YeniOkulDizisi()
    {
        var dizi = new int[21];
        dizi[IkinciDersGevsemesi] = 1;
        dizi[BinalarArasiGecis] = 1;
        dizi[DuzenSurumuSlotu] = GuncelDuzen;
        return dizi;
    }

    // Bir öğretmenin kendi kartındaki değerler genel otomatların önüne geçer.
    public static int Genel(int madde)
    {
        var dizi = VeriDeposu.Aktif.Ayarlar.OtomatOpsiyonlari;
        // An out-of-range item reads as 0. For tick boxes that means off, and for number items 0
        // means no limit or closed.
        return madde >= 0 && madde < dizi.Length ? dizi[madde] : 0;
    }
    /// <summary>
    /// A teacher's value wins only when the mask marks that item and the teacher's array is long
    /// enough. Otherwise the general value is used.
    /// </summary>
    public static int Etkin(int madde, Ogretmen? t) =>
        t != null && t.OzelOpsiyonVarMi(madde) && madde >= 0 && madde < t.OzelOpsiyonlari.Length
            ? t.OzelOpsiyonlari[madde]
            : Genel(madde);

    /// Ortak derste öğretmenlerden birinde madde açıksa açık sayılır; öğretmen yoksa genel değer geçerlidir.
    public static bool EtkinEvet(int madde, OrtakDers c)
    {
        if (c.OgretmenSayisi == 0) return Genel(madde) == 1;
        // Teacher numbers are 1-based, so index 0 of OgretmenNolari is skipped.
        for (int o = 1; o <= c.OgretmenSayisi; o++)
            if (Etkin(madde, VeriDeposu.Aktif.OgretmenIle(c.OgretmenNolari[o])) == 1) return true;
        return false;
    }

    /// Her öğretmenin etkin madde değerlerini kendi kartına yazar.
    public static void EtkinDegerleriYaz()
    {
        foreach (var t in VeriDeposu.Aktif.TumOgretmenler.Values)
            for (int m = 1; m <= SonMadde; m++)
                if (m < t.EtkinOpsiyonlari.Length) t.EtkinOpsiyonlari[m] = Etkin(m, t);
    }
}
