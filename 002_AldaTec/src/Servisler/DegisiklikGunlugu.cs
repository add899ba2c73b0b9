using System.Text.Json;
using AldaTec.Veri;
using AldaTec.Veri.Algoritma;

namespace AldaTec.Servisler;

/// <summary>
/// Çizelge üzerinde "şimdi girdiğim değer" ile "az önceki değer" arasındaki farkı taşır.
///
/// <para><b>Nasıl çalışır.</b> Her düzenleme yolunun başında <see cref="Baslat"/>
/// (öncekini) alınır; bitince iki anlık görüntü arasındaki fark
/// <see cref="AldaTec.Veri.Algoritma.YerlesimAnligi.Karsilastir(AldaTec.Veri.Algoritma.YerlesimAnligi, AldaTec.Veri.Algoritma.YerlesimAnligi)"/>
/// ile bulunup bir kayıt olarak yazılır. Kayıtta önceki anlık görüntü ile fark listesi
/// JSON olarak saklanır; geri dönüş önceki anlık görüntüden yapılır.</para>
/// </summary>
public static class DegisiklikGunlugu
{
    /// <summary>
    /// Master switch for the change log; when false, Baslat returns null and Bitir writes nothing,
    /// so edits made while it is off leave no record.
    /// </summary>
    public static bool Acik { get; set; } = true;

    private static readonly JsonSerializerOptions JsonAyari = new() { WriteIndented = false };

    /// <summary>
    /// Yeni bir günlük kaydı eklendiğinde tetiklenir.
    /// </summary>
    public static event Action? Degisti;

    /// <summary>Düzenleme yolunun başında çağrılır. Günlük kapalıysa hiç dokunmaz.</summary>
    public static YerlesimAnligi? Baslat()
    {
        if (!Acik || !Uygulama.Hazir) return null;
        // Any failure to capture the snapshot gives null, which Bitir treats as "nothing to log",
        // so the log can never break the edit it wraps.
        try { return YerlesimAnligi.Al("günlük"); } catch { return null; }
    }

    /// <summary>
    /// Öncekiyle şimdiki hal farklıysa bir kayıt düşürür. Değişiklik yoksa hiçbir şey yazmaz
    /// — bir tık seçip çıkan kullanıcı için boş kayıt geçmişi doldurmaz.
    /// </summary>
    public static void Bitir(YerlesimAnligi? once, string kaynak = "Elle", string? etiket = null)
    {
        // A null starting snapshot means the log was off or not ready when the edit began; logging
        // it now would compare against nothing.
        if (once is null || !Acik || !Uygulama.Hazir) return;
        try
        {
            var simdi = YerlesimAnligi.Al("günlük");
            var farklar = YerlesimAnligi.Karsilastir(once, simdi);
            // No entry is written for an edit with no net change, so the history is not filled
            // with empty records.
            if (farklar.Count == 0) return;

            var kayit = new GunlukKaydi
            {
                ProgramNo = Uygulama.AktifProgramNo,
                Zaman = DateTime.Now,
                Kaynak = kaynak,
                Ozet = string.IsNullOrEmpty(etiket) ? OzetCikar(farklar) : etiket!,
                DegisiklikSayisi = farklar.Count,
                OncekiJson = JsonSerializer.Serialize(once, JsonAyari),
                FarkJson = JsonSerializer.Serialize(farklar, JsonAyari),
            };
            Uygulama.Gunluk.Ekle(kayit);
            // Listeners are notified only after the entry has been stored.
            Degisti?.Invoke();
        }
        catch { }
    }

    /// <summary>
    /// Returns an empty list before the application is ready, and otherwise only entries for the
    /// active program, capped at enFazla.
    /// </summary>
    public static IReadOnlyList<GunlukKaydi> Listele(int enFazla = 500)
    {
        if (!Uygulama.Hazir) return Array.Empty<GunlukKaydi>();
        return Uygulama.Gunluk.Listele(Uygulama.AktifProgramNo, enFazla);
    }

    public static GunlukKaydi? Getir(long no) => Uygulama.Hazir ? Uygulama.Gunluk.Getir(no) : null;
    public static void MemoYaz(long no, string memo) { if (Uygulama.Hazir) Uygulama.Gunluk.MemoYaz(no, memo ?? ""); }
    /// <summary>
    /// Returns the number of entries removed, or zero when the application is not ready.
    /// </summary>
    public static int Buda(int gun) => Uygulama.Hazir ? Uygulama.Gunluk.Buda(Uygulama.AktifProgramNo, gun) : 0;
    public static long Boyut() => Uygulama.Hazir ? Uygulama.Gunluk.Boyut(Uygulama.AktifProgramNo) : 0;

    /// <summary>Kaydın kendi <c>FarkJson</c> alanından dolu listesi. Bozuksa boş döner.</summary>
    public static List<YerlesimAnligi.Fark> Farklar(GunlukKaydi kayit)
    {
        if (string.IsNullOrWhiteSpace(kayit.FarkJson)) return new List<YerlesimAnligi.Fark>();
        // A JSON null or an unreadable diff both give an empty list, so callers never receive
        // null.
        try { return JsonSerializer.Deserialize<List<YerlesimAnligi.Fark>>(kayit.FarkJson) ?? new List<YerlesimAnligi.Fark>(); }
        catch { return new List<YerlesimAnligi.Fark>(); }
    }

    /// <summary>Bir kaydın ÖNCEKİ hali ("şimdi girdiğim" değil "az önce olan"). Bozuksa null.</summary>
    public static YerlesimAnligi? OncekiAnlik(long kayitNo)
    {
        var k = Getir(kayitNo);
        if (k is null || string.IsNullOrWhiteSpace(k.OncekiJson)) return null;
        try { return JsonSerializer.Deserialize<YerlesimAnligi>(k.OncekiJson); } catch { return null; }
    }

    // ---------- Geri yükleme ----------

    /// <summary>
    /// Görünen çizelgeyi bu kaydın öncesindeki haline döndürür.
    /// Kayıt bulunamaz ya da önceki anlık görüntü okunamazsa -1 döner;
    /// aksi halde geri yüklemenin sonucunu döner.
    /// </summary>
    public static int GeriDon(long kayitNo)
    {
        var k = Getir(kayitNo);
        // -1 covers a missing record, an empty snapshot and unreadable JSON alike, and is kept
        // apart from the restore's own result.
        if (k is null || string.IsNullOrWhiteSpace(k.OncekiJson)) return -1;
        YerlesimAnligi? hedef;
        try { hedef = JsonSerializer.Deserialize<YerlesimAnligi>(k.OncekiJson); } catch { return -1; }
        if (hedef is null) return -1;

        return YerlesimAnligi.GeriYukle(hedef);
    }

    // ---------- Özet metni ----------

    public static string OzetCikar(List<YerlesimAnligi.Fark> farklar)
    {
        // A single change is described in full; several are grouped by type and counted, with the
        // largest group first.
        if (farklar.Count == 0) return "Değişiklik yok";
        if (farklar.Count == 1) return Anlat(farklar[0]);
        var tur = farklar.GroupBy(f => f.Tur).OrderByDescending(g => g.Count())
            .Select(g => $"{g.Count()} {TurAdi(g.Key).ToLowerInvariant()}");
        return $"{farklar.Count} değişiklik · {string.Join(", ", tur)}";
    }

    public static string Anlat(YerlesimAnligi.Fark f)
    {
        var kim = Kim(f);
        return f.Tur switch
        {
            YerlesimAnligi.FarkTuru.Eklendi => $"{kim} kondu: {f.Sonraki}",
            YerlesimAnligi.FarkTuru.Kaldirildi => $"{kim} kaldırıldı: {f.Onceki}",
            YerlesimAnligi.FarkTuru.Tasindi => $"{kim} taşındı: {f.Onceki} → {f.Sonraki}",
            YerlesimAnligi.FarkTuru.SaatDegisti => $"{kim} saatleri değişti: {f.Onceki} → {f.Sonraki}",
            YerlesimAnligi.FarkTuru.Kapatildi => $"{kim} saati kapatıldı: {f.Sonraki}",
            YerlesimAnligi.FarkTuru.Acildi => $"{kim} saati açıldı: {f.Onceki}",
            YerlesimAnligi.FarkTuru.Kilitlendi => $"{kim} sabitlendi: {f.Sonraki}",
            _ => $"{kim} sabitlemesi kaldırıldı: {f.Onceki}",
        };
    }

    private static string Kim(YerlesimAnligi.Fark f)
    {
        // A change that carries a shared-lesson number is named by class and lesson; any other
        // change is named by teacher, then by class.
        if (f.OrtakDersNo > 0)
        {
            var parcalar = new[] { Varsa(f.Sinif), Varsa(f.Ders) }.Where(s => s.Length > 0);
            var ad = string.Join(" ", parcalar);
            return ad.Length > 0 ? ad : "Ders";
        }
        var kim = Varsa(f.Ogretmen);
        if (kim.Length == 0) kim = Varsa(f.Sinif);
        return kim.Length > 0 ? kim : "Hücre";
    }

    /// <summary>
    /// "—" is treated as an empty value, so a placeholder dash never appears in a summary.
    /// </summary>
    private static string Varsa(string? s) => s is null or "—" ? "" : s.Trim();

    public static string TurAdi(YerlesimAnligi.FarkTuru t) => t switch
    {
        YerlesimAnligi.FarkTuru.Tasindi => "Taşındı",
        YerlesimAnligi.FarkTuru.Eklendi => "Eklendi",
        YerlesimAnligi.FarkTuru.Kaldirildi => "Kaldırıldı",
        YerlesimAnligi.FarkTuru.SaatDegisti => "Saat değişti",
        YerlesimAnligi.FarkTuru.Kapatildi => "Kapatıldı",
        YerlesimAnligi.FarkTuru.Acildi => "Açıldı",
        YerlesimAnligi.FarkTuru.Kilitlendi => "Kilitlendi",
        _ => "Kilit açıldı",
    };
}
