using AldaTec.Veri;
using Algoritma = AldaTec.Veri.Algoritma;

namespace AldaTec.Servisler;

/// <summary>
/// Otomatik dağıtımı pencereden ayırır.
/// </summary>
public sealed class DagitimServisi
{
    /// <summary>Hız sınıfları — gecikme ms olarak, etiketi çağıran yazıyor.</summary>
    public static readonly (string Etiket, int Ms)[] Hizlar =
    [
        ("Tam hız", 0), ("Yavaş", 120), ("Çok yavaş", 400), ("Adım adım", 900)
    ];

    private ProgramOturumu _oturum;
    private CancellationTokenSource? _iptalKaynagi;
    private Algoritma.OtoDagitim? _motor;
    private int _adimGecikmesiMs;
    private readonly List<string> _atlananlar = new();
    private readonly List<GunlukSatiri> _gunluk = new();
    /// <summary>Günlük bu satırın üstünde kalmaz — çok sürgülenen koşuda liste sınırsız büyüyordu.</summary>
    private const int GunlukUstSiniri = 400;

    private int _gunluktekiDersNo;
    private bool _kurtarmaDuyuruldu;

    public DagitimServisi(ProgramOturumu oturum)
    {
        _oturum = oturum;
    }

    public event Action? Degisti;
    public bool Calisiyor { get; private set; }

    /// <summary>Her atama arasında beklenen süre — koşularken değiştir, koşu onu izler.</summary>
    public int AdimGecikmesiMs
    {
        get => _adimGecikmesiMs;
        set
        {
            // Negative delays are clamped to 0, meaning full speed.
            _adimGecikmesiMs = Math.Max(0, value);
            // Passed straight to the running engine, so a speed change takes effect in the middle
            // of a run.
            if (_motor is not null) _motor.AdimGecikmesiMs = _adimGecikmesiMs;
            Duyur();
        }
    }

    /// <summary>Şu an atama denenen öğretmen — pencere ona kayıyor.</summary>
    public int CalisanOgretmenNo { get; private set; }
    /// <summary>En son hangi ortak ders yerleşti — pencere ona kayıyor.</summary>
    public int SonYerlesenOrtakDersNo { get; private set; }
    /// <summary>Hangi dağıtımın koştuğu, adı.</summary>
    public string Konu { get; private set; } = "";
    /// <summary>Kurtarma turlarında mı — okulda solan rozetler bunun için.</summary>
    public bool SonAsamada { get; private set; }
    /// <summary>Son çalışmanın sonuç raporu.</summary>
    public Algoritma.OtoDagitim.DurumRaporu? SonDurum { get; private set; }
    /// <summary>Sonuç istatistiği — koşu sürerken de dolu (yarım kalanın).</summary>
    public Algoritma.Istatistik? Sonuc { get; private set; }
    /// <summary>Ne zaman başladı, ne zaman bitti — günlüğün başlığı için.</summary>
    public DateTime? BaslangicZamani { get; private set; }
    public DateTime? BitisZamani { get; private set; }

    /// <summary>Süresinde iş çıkartamayıp atlanan öğretmenler.</summary>
    public IReadOnlyList<string> AtlananOgretmenler => _atlananlar;
    /// <summary>Koşunun kaydı, eskiden yeniye.</summary>
    public IReadOnlyList<GunlukSatiri> Gunluk => _gunluk;

    /// <summary>Tam dağıtım — mevcut yerleştirmeler silinip baştan her şey (listede olmayanlar hariç).</summary>
    public Task<Algoritma.Istatistik> HepsiniDagitAsync()
    {
        return CalistirAsync("Tüm dersler", (motor, iptal) => motor.HepsiniDagit(iptal));
    }

    /// <summary>Tek öğretmen — gidilen yerin mevcut yerleştirmelerine dokunmaz.</summary>
    public Task<Algoritma.Istatistik> OgretmenIcinDagitAsync(int ogretmenNo)
    {
        string ad = VeriDeposu.Aktif.OgretmenIle(ogretmenNo)?.AdiSoyadi ?? $"Öğretmen {ogretmenNo}";
        return CalistirAsync(ad, (motor, iptal) => motor.TekOgretmenIcinDagit(ogretmenNo, iptal));
    }

    /// <summary>Çalışanı durdurur — durduğu yerde kalır, bütün yerleştirme raporlu.</summary>
    public void Durdur()
    {
        _iptalKaynagi?.Cancel();
    }

    /// <summary>
    /// Ortak çalışma boyunca — durum raporunu arayüz iş parçacığına alır, iptali izler.
    /// Duyurular 100 ms'de bire kısılır; önemli haberler beklemez. Son duyurunun zamanını hatırlıyoruz.
    /// </summary>
    private async Task<Algoritma.Istatistik> CalistirAsync(string konu, Func<Algoritma.OtoDagitim, CancellationToken, Algoritma.Istatistik> is_)
    {
        // Only one run at a time; the fields below are shared by every run and would be
        // overwritten by a second one.
        if (Calisiyor) throw new InvalidOperationException("Zaten bir dağıtım çalışıyor.");

        Calisiyor = true;
        Konu = konu;
        Sonuc = null;
        SonDurum = null;
        BaslangicZamani = DateTime.Now;
        BitisZamani = null;
        CalisanOgretmenNo = 0;
        SonYerlesenOrtakDersNo = 0;
        SonAsamada = false;
        _atlananlar.Clear();
        _gunluk.Clear();
        _gunluktekiDersNo = 0;
        _kurtarmaDuyuruldu = false;
        Duyur();

        // Starts at MinValue so the first unimportant report always passes the 100 ms check.
        DateTime son = DateTime.MinValue;
        // Progress captures the synchronization context of the calling thread, so when this is
        // started from the UI thread the handler runs there and may touch the lists without
        // locking.
        Progress<Algoritma.OtoDagitim.DurumRaporu> kanal = new(d =>
        {
            SonDurum = d;
            if (d.CalisanOgretmenNo > 0) CalisanOgretmenNo = d.CalisanOgretmenNo;
            if (d.YerlesenOrtakDersNo > 0) SonYerlesenOrtakDersNo = d.YerlesenOrtakDersNo;
            SonAsamada = d.SonAsama;
            if (d.ZamanAsimiOgretmenNo > 0)
            {
                string ad = VeriDeposu.Aktif.OgretmenIle(d.ZamanAsimiOgretmenNo)?.AdiSoyadi
                            ?? $"Öğretmen {d.ZamanAsimiOgretmenNo}";
                // Names are compared rather than numbers, so two teachers with the same full name
                // appear once.
                if (!_atlananlar.Contains(ad)) _atlananlar.Add(ad);
            }
            bool degisti = GunlugeIsle(d);

            // Important reports skip the throttle: the final "Bitti", a teacher skipped for time,
            // any new log line, and each placement while a step delay is set, so slowed runs show
            // every step.
            bool onemli = d.AciklamaSatiri == "Bitti" || d.ZamanAsimiOgretmenNo > 0 || degisti
                          || (d.YerlesenOrtakDersNo > 0 && _adimGecikmesiMs > 0);
            DateTime simdi = DateTime.UtcNow;
            // Reports arriving less than 100 ms after the last announcement are dropped unless
            // marked important; the state fields above are already updated, so the next
            // announcement still carries the latest values.
            if (!onemli && (simdi - son) < TimeSpan.FromMilliseconds(100)) return;
            son = simdi;
            Duyur();
        });

        _iptalKaynagi = new CancellationTokenSource();
        var motor = new Algoritma.OtoDagitim(kanal) { AdimGecikmesiMs = _adimGecikmesiMs };
        _motor = motor;
        try
        {
            var sonuc = await _oturum.UzunIsAsync(iptal => is_(motor, iptal), _iptalKaynagi.Token, true, "Otomatik dağıtım");
            Sonuc = sonuc;
            return sonuc;
        }
        catch (OperationCanceledException)
        {
            // On cancel, placements made so far stay in place, so statistics are computed from the
            // current state instead of being left null.
            Sonuc = Algoritma.Istatistik.Hesapla(); // İptal edildi, o ana kadarki yerleştirmelerle istatistik
            return Sonuc;
        }
        finally
        {
            // Cleared here so Durdur after the run ends does nothing, and so a later
            // AdimGecikmesiMs change no longer reaches a finished engine.
            _iptalKaynagi.Dispose();
            _iptalKaynagi = null;
            _motor = null;
            Calisiyor = false;
            BitisZamani = DateTime.Now;
            // Called after Calisiyor turns false so the summary is written once per run, whether
            // it finished, was cancelled or threw.
            GunlugeSonucuYaz();
            Duyur();
        }
    }

    /// <summary>İlerleme haberini okuyup günlüğe düşürür.</summary>
    private bool GunlugeIsle(Algoritma.OtoDagitim.DurumRaporu d)
    {
        bool degisti = false;

        // Motor sürenin dolduğunu haber veriyor, sıradaki öğretmene geçmeden önce — atlananlar
        // listesine onun adı oradan giriyordu; günlükte de aynı şey gözükmeli.
        if (d.ZamanAsimiOgretmenNo > 0)
        {
            Ogretmen? atlanan = VeriDeposu.Aktif.OgretmenIle(d.ZamanAsimiOgretmenNo);
            degisti |= GunlugeEkle(new GunlukSatiri(DateTime.Now, GunlukTuru.Atlandi,
                "Süre doldu, sıradaki öğretmene geçildi", Ogretmen: atlanan?.AdiSoyadi ?? $"Öğretmen {d.ZamanAsimiOgretmenNo}"));
        }

        // The final report carries no placement to log; only a timeout in it is recorded.
        if (d.AciklamaSatiri == "Bitti") return degisti;

        // Ana geçişteki atamalar günlüğe yazılmaz; yalnızca kurtarma turları izlenir.
        if (!d.SonAsama) return degisti;

        // Ana geçiş bitip kurtarma turuna geçince bir kez duyur.
        if (!_kurtarmaDuyuruldu)
        {
            _kurtarmaDuyuruldu = true;
            degisti |= GunlugeEkle(new GunlukSatiri(DateTime.Now, GunlukTuru.Bilgi,
                $"Kurtarma turları başladı — {d.Kalan} saat yerleşmedi"));
        }

        // Reports without a placed lesson only move the school pass, so after the recovery notice
        // there is nothing more to write.
        if (d.YerlesenOrtakDersNo <= 0) return degisti; // sadece okul geçişi, atama yok

        OrtakDers? c = VeriDeposu.Aktif.OrtakDersIle(d.YerlesenOrtakDersNo);
        if (c is null) return degisti;

        // Blok atamaları (2+ saat) ayrı bir satır olarak yazılır.
        if (d.YerlesenBlokSaati > 0)
        {
            degisti |= GunlugeEkle(Satir(GunlukTuru.Yerlesti, c, $"{d.YerlesenBlokSaati} saatlik blok yerleşti", d.YerlesenBlokSaati));
            // A block that completes the tracked lesson's weekly hours drops tracking, so
            // AcikDersiKapat will not later log it as unplaced; another lesson stays tracked.
            if (c.No == _gunluktekiDersNo && c.YerlesmisSaat >= c.HaftalikDersSaati) _gunluktekiDersNo = 0; // tam bitti, açık yok
            return degisti;
        }

        // Aynı ders ardışık raporlarda tekrar yazılmaz. Ders değişince önce açık kalan
        // önceki ders kapatılır, sonra yeni ders eklenir.
        if (d.YerlesenOrtakDersNo == _gunluktekiDersNo) return degisti;

        // Closing the previous lesson first keeps the order: its "Yerleştirilemedi" line comes
        // before the new lesson's attempt line.
        degisti |= AcikDersiKapat();

        _gunluktekiDersNo = c.No;
        degisti |= GunlugeEkle(Satir(GunlukTuru.Deneniyor, c, $"Yeniden deneniyor — okulda {d.Kalan} saat açıkta"));
        return degisti;
    }

    /// <summary>Koşu sonrası hâlâ açık kalanları tek tek tabloya satır olarak düşürür.</summary>
    private void GunlugeSonucuYaz()
    {
        // Closes any lesson still tracked so its unplaced state is logged before the summary.
        AcikDersiKapat();

        List<OrtakDers> acik = VeriDeposu.Aktif.TumOrtakDersler.Values
            .Where(c => c.OgretmenSayisi > 0 && c.YerlesmisSaat < c.HaftalikDersSaati)
            .OrderByDescending(c => c.HaftalikDersSaati - c.YerlesmisSaat)
            .ToList();

        int bosSaat = acik.Sum(c => c.HaftalikDersSaati - c.YerlesmisSaat);
        // When everything was placed and nothing was logged during the run, no summary line is
        // added.
        if (bosSaat == 0 && _gunluk.Count == 0) return;

        GunlugeEkle(new GunlukSatiri(DateTime.Now, GunlukTuru.Bilgi,
            bosSaat == 0
                ? "Koşu bitti — bütün saatler yerleşti"
                : $"Koşu bitti — {acik.Count} derste {bosSaat} saat açıkta"));

        foreach (OrtakDers c in acik)
        {
            int kalan = c.HaftalikDersSaati - c.YerlesmisSaat;
            VeriDeposu sVeri = VeriDeposu.Aktif;
            var ogretmenler = new List<string>();
            // Teacher numbers are read from index 1 to OgretmenSayisi, so slot 0 of OgretmenNolari
            // is never used.
            for (int d = 1; d <= c.OgretmenSayisi; d++)
            {
                // Teachers missing from the store are skipped; if none remain, the teacher column
                // stays null instead of empty.
                Ogretmen? o = sVeri.OgretmenIle(c.OgretmenNolari[d]);
                if (o is not null) ogretmenler.Add(o.AdiSoyadi);
            }
            GunlugeEkle(new GunlukSatiri(DateTime.Now, GunlukTuru.Yerlesemedi,
                $"{c.YerlesmisSaat}/{c.HaftalikDersSaati} saat yerleşti — {kalan} saat açıkta",
                Ders: sVeri.DersIle(c.DersNo)?.Adi ?? $"Ders {c.DersNo}",
                Sinif: PanoIslemleri.SiniflarinAdi(c),
                Ogretmen: ogretmenler.Count > 0 ? string.Join(" + ", ogretmenler) : null,
                Saat: kalan));
        }
    }

    /// <summary>Açık kalan dersi tabloya bir kez düşürür, takibi bırakır — günlük şişmesin.</summary>
    private bool AcikDersiKapat()
    {
        if (_gunluktekiDersNo == 0) return false;
        OrtakDers? eski = VeriDeposu.Aktif.OrtakDersIle(_gunluktekiDersNo);
        _gunluktekiDersNo = 0;
        // Tracking is cleared even when nothing is written, so a lesson that got all its hours or
        // no longer exists is never logged as unplaced.
        if (eski is null || eski.YerlesmisSaat >= eski.HaftalikDersSaati) return false;

        int eksik = eski.HaftalikDersSaati - eski.YerlesmisSaat;
        return GunlugeEkle(Satir(GunlukTuru.Yerlesemedi, eski,
            $"Yerleştirilemedi — {eksik} saat açıkta", eksik));
    }

    private static GunlukSatiri Satir(GunlukTuru tur, OrtakDers c, string metin, int saat = 0)
    {
        VeriDeposu d = VeriDeposu.Aktif;
        var ogretmenler = new List<string>();
        for (int i = 1; i <= c.OgretmenSayisi; i++)
        {
            Ogretmen? o = d.OgretmenIle(c.OgretmenNolari[i]);
            if (o is not null) ogretmenler.Add(o.AdiSoyadi);
        }

        return new GunlukSatiri(DateTime.Now, tur, metin,
            Ders: d.DersIle(c.DersNo)?.Adi ?? $"Ders {c.DersNo}",
            Sinif: PanoIslemleri.SiniflarinAdi(c),
            Ogretmen: ogretmenler.Count > 0 ? string.Join(" + ", ogretmenler) : null,
            Saat: saat);
    }

    /// <summary>Satırı listeye koyar, üst sınır aşılınca en eskisini atar — sonuç true.</summary>
    private bool GunlugeEkle(GunlukSatiri satir)
    {
        _gunluk.Add(satir);
        // At most 400 lines are kept: the 401st line pushes out the oldest. RemoveAt(0) shifts the
        // whole list, which stays cheap at this size.
        if (_gunluk.Count > GunlukUstSiniri) _gunluk.RemoveAt(0);
        // Always true, so callers can collect "did the log change" with |=.
        return true;
    }

    private void Duyur() => Degisti?.Invoke();

    /// <summary>Günlüğün bir satırı.</summary>
    public sealed record GunlukSatiri(
        DateTime Zaman,
        GunlukTuru Tur,
        string Metin,
        string? Ders = null,
        string? Sinif = null,
        string? Ogretmen = null,
        int Saat = 0);

    /// <summary>Günlük satırının türü.</summary>
    public enum GunlukTuru
    {
        Bilgi = 0,
        Deneniyor = 1,
        Yerlesti = 2,
        Yerlesemedi = 3,
        Atlandi = 4,
    }
}
