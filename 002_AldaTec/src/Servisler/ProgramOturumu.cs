using AldaTec.Veri;
using AldaTec.Veri.Algoritma;

namespace AldaTec.Servisler;

/// <summary>
/// Tüm pencerelerin paylaştığı tek veri noktası. Kendi kopyasını tutmaz:
/// her zaman aktif program ile <see cref="VeriDeposu"/> içindeki durumu kullanır.
/// Düzenlemeler kilit altında <c>YazAsync</c> ile geçer, değişiklik günlüğüne
/// işlenir ve istenirse diske kaydedilir.
/// </summary>
public sealed class ProgramOturumu
{
    /// <summary>
    /// Capacity of one: every write, long job, reload and reset runs strictly one after another, so
    /// two edits never interleave.
    /// </summary>
    private readonly SemaphoreSlim _kilit = new(1, 1);

    /// <summary>
    /// Raised after the lock is released, so a handler may start another YazAsync without waiting
    /// on itself.
    /// </summary>
    public event Action? Degisti;

    /// <summary>Etkin veri deposu.</summary>
    public VeriDeposu Depo => VeriDeposu.Aktif;

    /// <summary>Etkin veri deposunun ayarları.</summary>
    public Ayarlar Ayarlar => VeriDeposu.Aktif.Ayarlar;

    public int AktifProgramNo => Uygulama.AktifProgramNo;

    /// <summary>Aktif programın kök verisi. Yoksa null döner.</summary>
    public OkulProgrami? AktifProgram =>
        Depo.TumProgramlar.GetValueOrDefault(AktifProgramNo);

    /// <summary>Gün sayısı; 1 ile 7 arasına sınırlanır.</summary>
    public int GunSayisi => Math.Clamp(Ayarlar.GunSayisi, 1, Sabitler.GunSayisi);

    /// <summary>
    /// Hour count is clamped to 1..18 whatever the settings hold.
    /// </summary>
    public int SaatSayisi => Math.Clamp(Ayarlar.SaatSayisi, 1, Sabitler.SaatSayisi);

    /// <summary>
    /// Index 0 is blank so a day number 1..7 indexes the name directly.
    /// </summary>
    private static readonly string[] VarsayilanGunAdlari =
        ["", "Pazartesi", "Salı", "Çarşamba", "Perşembe", "Cuma", "Cumartesi", "Pazar"];

    private static readonly string[] VarsayilanKisaGunAdlari =
        ["", "Pt", "Sa", "Ça", "Pe", "Cu", "Ct", "Pa"];

    /// <summary>
    /// Programdaki gün adı; özel bir ad girilmemişse standart ad döner.
    /// </summary>
    public string GunAdi(int gun)
    {
        // Out-of-range or blank custom names fall back to the standard list; clamping keeps even
        // gun 0 or 9 inside it, e.g. 9 gives the name at index 7.
        if (gun < 1 || gun >= Ayarlar.GunAdlari.Length || string.IsNullOrWhiteSpace(Ayarlar.GunAdlari[gun]))
            return VarsayilanGunAdlari[Math.Clamp(gun, 1, Sabitler.GunSayisi)];
        return Ayarlar.GunAdlari[gun];
    }

    public string KisaGunAdi(int gun)
    {
        if (gun < 1 || gun >= Ayarlar.KisaGunAdlari.Length || string.IsNullOrWhiteSpace(Ayarlar.KisaGunAdlari[gun]))
            return VarsayilanKisaGunAdlari[Math.Clamp(gun, 1, Sabitler.GunSayisi)];
        return Ayarlar.KisaGunAdlari[gun];
    }

    public Istatistik Istatistik => Istatistik.Hesapla();

    /// <summary>Boş bir yazım ile kaydeder ve değişikliği duyurur.</summary>
    public Task KaydetAsync() => YazAsync(() => { });

    /// <summary>
    /// Düzenlemeyi kilit altında çalıştırır, değişiklik günlüğüne işler ve
    /// istenirse kaydeder; sonunda değişikliği duyurur.
    /// </summary>
    public async Task YazAsync(Action is_, bool kaydet = true, string kaynak = "Elle",
        string? etiket = null)
    {
        await _kilit.WaitAsync();
        try
        {
            // The change log is opened before the edit and closed after it, so the record brackets
            // exactly what the edit changed.
            var kayit = DegisiklikGunlugu.Baslat();
            is_();
            DegisiklikGunlugu.Bitir(kayit, kaynak, etiket);
            // If the edit throws, neither the log close nor the save runs, and Duyur is skipped
            // too.
            if (kaydet)
                Uygulama.Kaydet();
        }
        finally
        {
            _kilit.Release();
        }
        // Listeners are told outside the lock, only after a successful edit.
        Duyur();
    }

    public async Task<T> YazAsync<T>(Func<T> is_, bool kaydet = true, string kaynak = "Elle",
        string? etiket = null)
    {
        T sonuc;
        await _kilit.WaitAsync();
        try
        {
            var kayit = DegisiklikGunlugu.Baslat();
            sonuc = is_();
            DegisiklikGunlugu.Bitir(kayit, kaynak, etiket);
            if (kaydet)
                Uygulama.Kaydet();
        }
        finally
        {
            _kilit.Release();
        }
        Duyur();
        return sonuc;
    }

    /// <summary>
    /// Uzun işi arka planda çalıştırır (UI donmaz); iş bitince istenirse kaydedilir.
    /// Değişiklik günlüğü iş başarısız olsa da kapatılır.
    /// </summary>
    public async Task<T> UzunIsAsync<T>(Func<CancellationToken, T> is_, CancellationToken iptal,
        bool kaydet = true, string kaynak = "Otomatik dağıtım", string? etiket = null)
    {
        // Cancelling while waiting throws before the change log is opened, so nothing needs
        // closing.
        await _kilit.WaitAsync(iptal);
        var once = DegisiklikGunlugu.Baslat();
        try
        {
            // The job runs on a thread-pool thread while the lock is held, so other writes queue
            // until it ends.
            var sonuc = await Task.Run(() => is_(iptal), iptal);
            if (kaydet)
                Uygulama.Kaydet();
            return sonuc;
        }
        finally
        {
            // Unlike YazAsync, the log is closed, the lock freed and listeners told even when the
            // job fails or is cancelled.
            DegisiklikGunlugu.Bitir(once, kaynak, etiket);
            _kilit.Release();
            Duyur();
        }
    }

    public void Duyur() => Degisti?.Invoke();

    /// <summary>Veriyi kilit altında yeniden yükler.</summary>
    public async Task YenidenYukleAsync()
    {
        await _kilit.WaitAsync();
        try
        {
            Uygulama.YenidenYukle();
        }
        finally
        {
            _kilit.Release();
        }
        Duyur();
    }

    /// <summary>Veritabanı dosyalarını silip veriyi başlangıç durumuna döndürür.</summary>
    public async Task SifirlaAsync()
    {
        await _kilit.WaitAsync();
        try
        {
            var dosya = Uygulama.VeritabaniYolu;
            // Connections are released first so the database file and its WAL and shared-memory
            // side files can be deleted.
            SqliteDeposu.BaglantilariSerbestBirak();
            foreach (var yol in new[] { dosya, dosya + "-wal", dosya + "-shm" })
            {
                if (File.Exists(yol))
                    File.Delete(yol);
            }
            // In-memory state is cleared before reloading so nothing from the deleted data
            // survives.
            VeriDeposu.Aktif.Temizle();
            Uygulama.YenidenYukle();
        }
        finally
        {
            _kilit.Release();
        }
        Duyur();
    }
}
