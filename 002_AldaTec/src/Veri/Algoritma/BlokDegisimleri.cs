/*
 * Compares, for each fully placed joint course, the block lengths it asked for with the blocks it
 * actually holds, and can re-place a course to match. Both sides become lists of lengths sorted in
 * descending order, so AyniMi compares them position by position. BicimiOnar removes the blocks
 * through a YerlesimGunlugu, re-places them with the split and merge options zeroed, and reverts
 * the attempt when the result still differs.
 */
#nullable disable
namespace AldaTec.Veri.Algoritma;

/// <summary>Yerleşen blok düzeni istenen yerleşme biçiminden farklı olan ortak dersler.</summary>
public static class BlokDegisimleri
{
    /// <summary>
    /// Bolundu means more blocks formed than requested, Birlesti means fewer, and Degisti means the
    /// same count with different lengths. Bul sorts rows in this declaration order.
    /// </summary>
    public enum Tur { Bolundu, Birlesti, Degisti }

    public sealed record Satir(int OrtakDersNo, string Sinif, string Ders, string Ogretmen, Tur Cins, string Istenen, string Olusan);

    public static List<Satir> Bul()
    {
        var sonuc = new List<Satir>();
        foreach (var c in VeriDeposu.Aktif.TumOrtakDersler.Values)
        {
            // Courses without teachers or not fully placed are skipped. So is a format whose
            // pieces do not add up to the weekly hours, which IstenenParcalar signals with an
            // empty list.
            if (c.OgretmenSayisi == 0 || c.YerlesmisSaat == 0 || c.YerlesmisSaat < c.HaftalikDersSaati) continue;
            var istenen = IstenenParcalar(c);
            if (istenen.Count == 0) continue;
            var olusan = OlusanParcalar(c);
            if (olusan.Count == 0 || AyniMi(istenen, olusan)) continue;

            // Example: a request of 2+2+1 for 5 hours that formed as 2+1+1+1 gives four blocks
            // against three, so the row is Bolundu.
            var cins = olusan.Count > istenen.Count ? Tur.Bolundu : olusan.Count < istenen.Count ? Tur.Birlesti : Tur.Degisti;
            sonuc.Add(new Satir(
                c.No,
                Adlar(c.SinifNolari, c.SinifSayisi, n => VeriDeposu.Aktif.SinifIle(n)?.Adi),
                VeriDeposu.Aktif.DersIle(c.DersNo)?.Adi ?? "?",
                Adlar(c.OgretmenNolari, c.OgretmenSayisi, n => VeriDeposu.Aktif.OgretmenIle(n)?.AdiSoyadi),
                cins,
                string.Join("+", istenen),
                string.Join("+", olusan)));
        }
        return sonuc.OrderBy(x => (int)x.Cins).ThenBy(x => x.Sinif, StringComparer.CurrentCulture).ThenBy(x => x.Ders, StringComparer.CurrentCulture).ToList();
    }

    private static List<int> IstenenParcalar(OrtakDers c)
    {
        var ham = YerlesmeBicimiYardimcisi.EtkinBicim(c);
        var n = new List<int>();
        // Index 0 of the format is skipped and entries that are not positive are dropped.
        for (var i = 1; i < ham.Length; i++) if (ham[i] > 0) n.Add(ham[i]);
        if (n.Sum() != c.HaftalikDersSaati) return new List<int>();
        n.Sort((a, b) => b.CompareTo(a));
        return n;
    }

    private static List<int> OlusanParcalar(OrtakDers c)
    {
        var n = BlokKonumlari(c).Select(b => b.Uzunluk).ToList();
        n.Sort((a, b) => b.CompareTo(a));
        return n;
    }

    /// <summary>Blok konumları.</summary>
    private static List<(int Gun, int Saat, int Uzunluk)> BlokKonumlari(OrtakDers c)
    {
        var d = new List<(int, int, int)>();
        for (var g = 1; g <= Sabitler.GunSayisi; g++)
            for (var s = 1; s <= Sabitler.SaatSayisi; s++)
            {
                if (!HucreIslemleri.OrtakDersYerlesikMi(c, g, s)) continue;
                var bas = c.BlokBaslangicSaatMatrisi[g, s];
                // A cell starts a block when no start hour is recorded or the start is this hour.
                // Later hours of a block are skipped, so each block is counted once, and a length
                // that is not positive counts as 1.
                if (bas != 0 && bas != s) continue;
                var u = c.BlokUzunlukMatrisi[g, s];
                d.Add((g, s, u > 0 ? u : 1));
            }
        return d;
    }

    private static bool AyniMi(List<int> a, List<int> b)
    {
        if (a.Count != b.Count) return false;
        for (var i = 0; i < a.Count; i++) if (a[i] != b[i]) return false;
        return true;
    }

    private static string Adlar(int[] nolar, int sayi, Func<int, string> ad)
    {
        var d = new List<string>(Math.Max(0, sayi));
        for (var k = 1; k <= sayi; k++)
        {
            var a = ad(nolar[k]);
            if (!string.IsNullOrWhiteSpace(a)) d.Add(a);
        }
        // Blank names are left out, and when no names remain the cell shows a dash.
        return d.Count > 0 ? string.Join(", ", d) : "—";
    }

    /// <summary>Dersin bloklarını kaldırıp istenen biçimle yeniden yerleştirmeyi dener; tutmazsa geri alır.</summary>
    public static bool BicimiOnar(int ortakDersNo)
    {
        var c = VeriDeposu.Aktif.OrtakDersIle(ortakDersNo);
        if (c == null) return false;
        var istenen = IstenenParcalar(c);
        if (istenen.Count == 0) return false;
        var g = new YerlesimGunlugu();
        foreach (var (gun, saat, uz) in BlokKonumlari(c)) g.Sil(c.No, uz, gun, saat);

        var op = VeriDeposu.Aktif.Ayarlar.OtomatOpsiyonlari;
        var bolunebilir = Deger(op, OtomatAyarlari.BlokBolunebilir); var birlesebilir = Deger(op, OtomatAyarlari.BlokBirlesebilir);
        // Both options are zeroed while placing and restored in finally, even if placement throws.
        Ayarla(op, OtomatAyarlari.BlokBolunebilir, 0); Ayarla(op, OtomatAyarlari.BlokBirlesebilir, 0);
        try
        {
            var k = new KaydirmaliYerlestirici(g, YerlesimKurtarma.AktifGun(), YerlesimKurtarma.AktifSaat(), CancellationToken.None)
                { Tur = 1, ZincirDerinligi = 12 };
            while (c.YerlesmisSaat < c.HaftalikDersSaati)
            {
                // The loop stops when no further length is given or the placer fails, which can
                // leave the course partly placed for the check below.
                var u = OtoDagitim.SonrakiBlokUzunlugu(c);
                if (u <= 0) break;
                if (!k.Yerlestir(c.No, u)) break;
            }
        }
        finally { Ayarla(op, OtomatAyarlari.BlokBolunebilir, bolunebilir); Ayarla(op, OtomatAyarlari.BlokBirlesebilir, birlesebilir); }

        var tuttu = c.YerlesmisSaat >= c.HaftalikDersSaati && AyniMi(istenen, OlusanParcalar(c));
        // g received the removals and was also handed to the placer. GeriAl(0) is called on it
        // when the result is incomplete or its pieces still differ.
        if (!tuttu) g.GeriAl(0);
        return tuttu;
    }

    /// <summary>
    /// Indexes past the end of the options array read as 0, and writes to them are ignored.
    /// </summary>
    private static int Deger(int[] op, int madde) => madde < op.Length ? op[madde] : 0;
    private static void Ayarla(int[] op, int madde, int deger) { if (madde < op.Length) op[madde] = deger; }
}
