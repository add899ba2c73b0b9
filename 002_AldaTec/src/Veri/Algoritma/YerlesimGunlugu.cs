namespace AldaTec.Veri.Algoritma;

/// <summary>
/// Deneme yerleştirmeleri için yerleşme günlüğü.
///
/// Her yerleştirme bir "bu kadar hücre yerleştir" kaydı, her silme bir "bu kadar
/// hücre sil" kaydı bırakır. Denenen hamle tutmadı mı, kayıtlar sondan başa doğru
/// geri oynatılır (silinenler yerleştirilir, yerleştirilenler silinir); böylece
/// kirli bir kopya tutulmaz, her zaman gerçek duruma dönülür.
///
/// Bir deneme başladığında <see cref="Konum"/> alınır, deneme bozulursa
/// <see cref="GeriAl(int)"/> ile o konuma dönülür. Hangi derslerin etkilendiğini
/// bilmek gerektiğinde <see cref="EtkilenenDersler"/> o konumdan sonrasını verir.
/// </summary>
internal sealed class YerlesimGunlugu
{
    private readonly List<Kayit> _kayitlar = new();

    /// <summary>
    /// Geçerli konum: günlükteki kayıt sayısı.
    /// <see cref="GeriAl(int)"/> ile bu konuma dönülür.
    /// </summary>
    public int Konum => _kayitlar.Count;

    /// <summary>
    /// While this is false (only inside GeriAl), Yerlestir and Sil change cells but add no record,
    /// so undoing never grows the log it is walking through.
    /// </summary>
    private bool _kayitAcik = true;

    /// <summary>
    /// Bir hücre aralığını yerleştirir ve geri alınabilmesi için kayıt bırakır.
    /// <see cref="GeriAl(int)"/> sırasındaki tersine çevirmeler günlüğe işlenmez.
    /// </summary>
    public void Yerlestir(int ortakDersNo, int uzunluk, int gun, int saat)
    {
        for (var d = 0; d < uzunluk; d++)
            HucreIslemleri.HucreyiYerlestir(gun, saat + d, ortakDersNo);

        // The record is added only after every cell in the range has been placed.
        if (_kayitAcik)
            _kayitlar.Add(new Kayit(Islem.Yerlestir, ortakDersNo, uzunluk, gun, saat));
    }

    /// <summary>
    /// Bir hücre aralığını siler ve geri alınabilmesi için kayıt bırakır.
    /// </summary>
    /// <param name="ortakDersNo">Silinecek hücrelerdeki ortak dersin numarası.</param>
    public void Sil(int ortakDersNo, int uzunluk, int gun, int saat)
    {
        // Sil records before clearing, then clears from the last hour of the range back to the
        // first.
        if (_kayitAcik)
            _kayitlar.Add(new Kayit(Islem.Sil, ortakDersNo, uzunluk, gun, saat));

        for (var omur = uzunluk - 1; omur >= 0; omur--)
            HucreIslemleri.HucreyiTemizle(gun, saat + omur, ortakDersNo);
    }

    /// <summary>
    /// <paramref name="konum"/> konumundan sonraki kayıtlardaki ortak ders numaralarını verir.
    /// </summary>
    public IEnumerable<int> EtkilenenDersler(int konum)
    {
        // A negative konum is treated as 0, and a konum at or past the count yields nothing.
        for (int i = Math.Max(0, konum); i < _kayitlar.Count; i++)
            yield return _kayitlar[i].OrtakDersNo;
    }

    /// <summary>
    /// <paramref name="konum"/> konumundan sonraki kayıtları sondan başa doğru tersine
    /// oynatır ve günlükten çıkarır; tersine çevirmeler günlüğe işlenmez.
    /// </summary>
    public void GeriAl(int konum)
    {
        // Nothing was added after konum, so there is nothing to reverse.
        if (_kayitlar.Count == konum)
            return;

        _kayitAcik = false;
        try
        {
            // Newest first, so each reversal runs on the state its own record left behind.
            for (int i = _kayitlar.Count - 1; i >= konum; i--)
            {
                var (tur, ortakDersNo, uzunluk, gun, saat) = _kayitlar[i];

                if (tur == Islem.Yerlestir)
                    Sil(ortakDersNo, uzunluk, gun, saat);
                else
                    Yerlestir(ortakDersNo, uzunluk, gun, saat);
            }
        }
        finally
        {
            _kayitAcik = true;
            // This runs in finally, so recording is switched back on and entries from konum onward
            // are dropped even if a reversal throws.
            _kayitlar.RemoveRange(konum, _kayitlar.Count - konum);
        }
    }

    private enum Islem { Yerlestir = 1, Sil = 2 }

    private readonly record struct Kayit(
        Islem Tur,
        int OrtakDersNo,
        int Uzunluk,
        int Gun,
        int Saat);

    public YerlesimGunlugu() { }
}
