/*
 * Drives a page that wipes chosen parts of a timetable distribution, plus a password-gated full
 * data reset. Checkbox choices live in the _secim code set, and each option row shows a live count
 * read from the shared Oturum state. TemizleAsync turns the set into flags for a single
 * TemizlemeIslemleri.Uygula call made through Oturum.YazAsync, then builds a toast from the counts
 * it returns. SifirlaAsync checks the maintenance password, then calls the backup service's reset,
 * which returns the backup's file name and size. The component subscribes to Oturum.Degisti on
 * init and must unsubscribe in Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using AldaTec.Servisler;
using AldaTec.UI.Bilesenler;
using AldaTec.UI.Servisler;

namespace AldaTec.UI.Sayfalar;

/// <summary>
/// Dağıtımı temizleme sayfası; yalnız işaretli kalemler uygulanır. Ayrıca
/// parolayla korunan, önce yedek alan tam sıfırlama sunar.
/// </summary>
public partial class DagitimiTemizle : ComponentBase, IDisposable
{
    private bool _onayAcik;
    private bool _sifirlaAcik;
    private bool _sifirlaCalisiyor;
    private string? _sifirlaHata;
    /// <summary>
    /// Starts with only "yerlesim" ticked, and SifirlaAsync restores this same default after a
    /// successful reset.
    /// </summary>
    private readonly HashSet<string> _secim = new() { "yerlesim" };
    private string _parola = "";
    private string _sifirlaDurum = "";

    protected override void OnInitialized()
    {
        // Each subscription here is paired with the removal in Dispose, so a disposed page is not
        // kept alive or re-rendered by the session event.
        Oturum.Degisti += Yenile;
    }

    private void Yenile()
    {
        // InvokeAsync runs the re-render on the component's dispatcher, even if Degisti fires from
        // another thread.
        InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        Oturum.Degisti -= Yenile;
    }

    // -------------------------------------------------------------- seçenekler

    /// <summary>Seçilebilir temizlik kalemi.</summary>
    private sealed record Secenek(
        string Kod, string Baslik, string Aciklama, Func<string> Sayi,
        bool Kurulum = false);

    /// <summary>
    /// The array is rebuilt on each access, and each Sayi delegate only runs when called, so every
    /// count reflects current state when the page renders. Only "atama" sets Kurulum, which
    /// SatirSinifi uses to pick the warning hover background.
    /// </summary>
    private Secenek[] Secenekler => new Secenek[]
    {
        new("yerlesim",  "Yerleşmiş dersler",
            "Panodaki tüm dersleri kaldırır. Sabitlediğiniz saatler yerinde kalır.",
            () => $"{Oturum.Istatistik.Yerlesen} saat"),
        new("kilit",     "Kilitler ve kapatılmış saatler",
            "Elle sabitlediğiniz saatlerin kilidini açar ve kapattığınız saatleri geri açar.",
            () => $"{KilitSayisi()} hücre"),
        new("izin",      "Otomatik verilen izin günleri",
            "Dağıtımın “şu saatin altında derse girene izin günü” maddesiyle kapattığı "
            + "saatleri açar. Sizin elle kapattığınız saatlere dokunmaz.",
            () => $"{AldaTec.Servisler.TemizlemeIslemleri.OtomatikIzinSaatiSayisi()} saat"),
        new("dersdisi",  "Ders dışı görevler",
            "Öğretmen ve sınıflara verilmiş ders dışı görev atamalarını siler.",
            () => $"{DersDisiSayisi()} hücre"),
        new("secmeli",   "Seçmeli grup dersleri",
            "Seçmeli grup derslerinin yerleşimlerini kaldırır. Diğer temizliklerde "
            + "bunlara dokunulmaz.",
            () => $"{SecmeliSayisi()} ders"),
        new("nobet",     "Nöbet çizelgesi",
            "Haftalık nöbet atamalarını siler. Nöbet yerleri ve öğretmen şartları kalır.",
            () => $"{Oturum.Depo.NobetSayisi} nöbet"),
        new("atama",     "Öğretmen–ders atamaları",
            "“Öğretmenlere ders atanması” ekranında kurduğunuz bağları koparır: her "
            + "ders kaydı öğretmensiz kalır. Ders kayıtları silinmez, ama o derslerin "
            + "yerleşimi — sabitlediğiniz saatler dâhil — kalkar.",
            () => $"{AtamaSayisi()} atama", Kurulum: true),
    };

    /// <summary>Seç kutusunun satır sınıfı — Atama satırı uyarı zeminiyle.</summary>
    private static string SatirSinifi(Secenek s)
        => "flex cursor-pointer items-start gap-3 px-4 py-3.5 "
           + (s.Kurulum ? "hover:bg-uyari-yumusak/60" : "hover:bg-murekkep-50/60");

    /// <summary>Seçim kutusu işareti.</summary>
    private void Sec(string kod, bool secili)
    {
        // HashSet makes a repeated Add or a Remove of an absent code harmless.
        if (secili) _secim.Add(kod); else _secim.Remove(kod);
    }

    /// <summary>Kilitli + kapatılmış hücre sayısı (öğretmenler genelinde).</summary>
    private int KilitSayisi()
    {
        var toplam = 0;
        foreach (var ogretmen in Oturum.Depo.TumOgretmenler.Values)
            for (var g = 1; g <= Oturum.GunSayisi; g++)
                for (var s = 1; s <= Oturum.SaatSayisi; s++)
                    if (!ogretmen.HareketliMatrisi[g, s] || ogretmen.KapaliMatrisi[g, s])
                        toplam++;
        return toplam;
    }

    /// <summary>Ders dışı görev atayan hücre sayısı (öğretmenler genelinde).</summary>
    private int DersDisiSayisi()
    {
        var toplam = 0;
        foreach (var ogretmen in Oturum.Depo.TumOgretmenler.Values)
            for (var g = 1; g <= Oturum.GunSayisi; g++)
                for (var s = 1; s <= Oturum.SaatSayisi; s++)
                    if (ogretmen.DersDisiMatrisi[g, s] > 0)
                        toplam++;
        return toplam;
    }

    /// <summary>Yerleşmiş seçmeli grup dersi sayısı.</summary>
    private int SecmeliSayisi()
        => Oturum.Depo.TumOrtakDersler.Values.Count(c => c.SecmeliGrupId != 0 && c.YerlesmisSaat > 0);

    /// <summary>Tüm derslerde kurduğunuz öğretmen atamalarının toplamı.</summary>
    private int AtamaSayisi() => Oturum.Depo.TumOrtakDersler.Values.Sum(c => c.OgretmenSayisi);

    /// <summary>Onay penceresindeki özet cümlesi.</summary>
    private string OnayMetni => $"Seçtiğiniz {_secim.Count} temizlik uygulanacak.";

    /// <summary>Seçilen kalemleri sırayla uygular.</summary>
    private async Task TemizleAsync()
    {
        // With nothing selected, no write happens and no toast is shown.
        if (_secim.Count == 0) return;
        // Each flag is read once here, so the lambda below captures fixed booleans rather than the
        // mutable set.
        var kilit   = _secim.Contains("kilit");
        var yerlesim = _secim.Contains("yerlesim");
        var dersDisi = _secim.Contains("dersdisi");
        var secmeli  = _secim.Contains("secmeli");
        var nobet    = _secim.Contains("nobet");
        var atama    = _secim.Contains("atama");
        var izin     = _secim.Contains("izin");

        var sonuc = await Oturum.YazAsync(
            () => AldaTec.Servisler.TemizlemeIslemleri.Uygula(
                kilit, yerlesim, dersDisi, secmeli, nobet, atama, izin),
            true, "Toplu temizleme", "Dağıtım temizlendi");

        // Only nonzero counts enter the message. For example, Hucre 12, Kilit 0 and Nobet 3 give
        // "12 ders saati kaldırıldı · nöbet çizelgesi sıfırlandı.", because the nöbet text carries
        // no number.
        var parcalar = new List<string>();
        if (sonuc.Hucre > 0)
            parcalar.Add($"{sonuc.Hucre} ders saati kaldırıldı");
        if (sonuc.Kilit > 0)
            parcalar.Add($"{sonuc.Kilit} kilit açıldı");
        if (sonuc.Izin > 0)
            parcalar.Add($"{sonuc.Izin} otomatik izin saati açıldı");
        if (sonuc.DersDisi > 0)
            parcalar.Add($"{sonuc.DersDisi} ders dışı görev silindi");
        if (sonuc.Secmeli > 0)
            parcalar.Add($"{sonuc.Secmeli} seçmeli ders kaldırıldı");
        if (sonuc.Nobet > 0)
            parcalar.Add("nöbet çizelgesi sıfırlandı");
        if (sonuc.Atama > 0)
            parcalar.Add($"{sonuc.Atama} öğretmen–ders bağı koparıldı");

        Bildirimci.Basarili(
            parcalar.Count == 0
                ? "Temizlenecek bir şey yoktu."
                : string.Join(" · ", parcalar) + ".",
            3000);
    }

    // ----------------------------------------------------------------- sıfırlama

    /// <summary>Sıfırlama penceresini açar; parolayı ve durumu temizler.</summary>
    private void SifirlamaAc()
    {
        // Clears the previous attempt's input and messages so that a reopened dialog starts blank.
        _parola = "";
        _sifirlaHata = null;
        _sifirlaDurum = "";
        _sifirlaAcik = true;
    }

    /// <summary>Parola alanındaki tuşlar — Enter siler.</summary>
    private async Task ParolaTusu(KeyboardEventArgs e)
    {
        // Enter is ignored while a reset is already running or the field is blank, so repeated
        // keypresses cannot start a second reset.
        if (e.Key == "Enter" && !_sifirlaCalisiyor && !string.IsNullOrWhiteSpace(_parola))
            await SifirlaAsync();
    }

    /// <summary>Parolayı denetler, önce yedek alır, sonra her şeyi siler.</summary>
    private async Task SifirlaAsync()
    {
        _sifirlaHata = null;
        // A wrong password clears the field and returns before any backup or deletion, so the
        // dialog stays open showing the error.
        if (!BakimParolasi.Dogru(_parola))
        {
            _parola = "";
            _sifirlaHata = "Parola yanlış.";
            return;
        }

        // Setting the flag and status, then calling StateHasChanged before the await, lets the
        // "taking backup" state render while the reset is in progress.
        _sifirlaCalisiyor = true;
        _sifirlaDurum = "Yedek alınıyor…";
        StateHasChanged();
        try
        {
            var yedek = await Yedekler.TumVeriyiSifirlaAsync();
            _sifirlaAcik = false;
            _parola = "";
            _secim.Clear();
            _secim.Add("yerlesim");
            // The size is shown in KB with at most one decimal place. For example, a Boyut of 2560
            // bytes gives 2.5.
            Bildirimci.Basarili(
                $"Tüm veriler silindi. Yedek alındı: {yedek.DosyaAdi} " +
                $"({yedek.Boyut / 1024d:0.#} KB). Yedekleme ekranından geri yükleyebilirsiniz.",
                3000);
        }
        catch (Exception ex)
        {
            // On failure the dialog stays open and the typed password is kept, with the exception
            // text appended to the message.
            _sifirlaHata = "İşlem yapılamadı, veriler yerinde: " + ex.Message;
        }
        finally
        {
            // The finally block clears the running flag and status on both paths, so Enter works
            // again after either success or an error.
            _sifirlaCalisiyor = false;
            _sifirlaDurum = "";
        }
    }
}
