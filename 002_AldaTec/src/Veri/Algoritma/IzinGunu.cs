namespace AldaTec.Veri.Algoritma;

/// <summary>
/// Otomat maddesi 10: haftalık ders saati bu değeri aşmayan öğretmenlere dağıtımdan önce bir
/// izin günü kapatılır. Kapatılan gün <see cref="Ogretmen.OtomatikIzinGunu"/>, kapatılan saatler
/// <see cref="Ogretmen.OtomatikIzinSaatleri"/> bitlerinde (saat s → bit s-1) tutulur; böylece
/// yalnız otomatik kapatılanlar geri açılır.
/// </summary>
public static class IzinGunu
{
    /// <summary>
    /// İzin günü verir; <paramref name="ogretmenNo"/> verilirse yalnız o öğretmene. İzin günü verilen
    /// öğretmen sayısını döner.
    /// </summary>
    public static int Uygula(int gunSayisi, int saatSayisi, int? ogretmenNo)
    {
        var sinir = OtomatAyarlari.Genel(OtomatAyarlari.IzinGunu);
        if (sinir <= 0) return 0;

        var verilen = 0;
        foreach (var t in VeriDeposu.Aktif.TumOgretmenler.Values)
        {
            if (ogretmenNo is { } no && t.No != no) continue;
            if (t.OtomatikIzinGunu > 0) continue;
            var yuk = OrtakDersIslemleri.OgretmeninDersleri(t.No).Sum(c => c.HaftalikDersSaati);
            if (yuk <= 0 || yuk > sinir) continue;
            if (Enumerable.Range(1, gunSayisi).Any(g => GunKapali(t, g, saatSayisi))) continue;

            var acik = 0;
            for (var g = 1; g <= gunSayisi; g++)
                for (var s = 1; s <= saatSayisi; s++)
                    if (!t.KapaliMatrisi[g, s]) acik++;

            for (var g = 1; g <= gunSayisi; g++)
            {
                var gununAcigi = 0;
                var dersVar = false;
                for (var s = 1; s <= saatSayisi; s++)
                {
                    if (t.OrtakDersNoMatrisi[g, s] != 0 || t.DersDisiMatrisi[g, s] != 0) dersVar = true;
                    if (!t.KapaliMatrisi[g, s]) gununAcigi++;
                }
                // A day that already holds a lesson is never closed, nor one that would leave too
                // few open hours for the teacher's lessons.
                if (dersVar || acik - gununAcigi < yuk) continue;

                var bitler = 0;
                for (var s = 1; s <= saatSayisi; s++)
                {
                    if (t.KapaliMatrisi[g, s]) continue;
                    t.KapaliMatrisi[g, s] = true;
                    t.HareketliMatrisi[g, s] = false;
                    bitler |= 1 << (s - 1);
                }
                t.OtomatikIzinGunu = g;
                t.OtomatikIzinSaatleri = bitler;
                verilen++;
                break;
            }
        }
        return verilen;
    }

    /// <summary>
    /// Otomatik kapatılan saatleri yeniden açar ve kayıtları siler; açılan saat sayısını döner.
    /// </summary>
    public static int OtomatikleriKaldir()
    {
        var acilan = 0;
        foreach (var t in VeriDeposu.Aktif.TumOgretmenler.Values)
        {
            var g = t.OtomatikIzinGunu;
            if (g is >= 1 and <= Sabitler.GunSayisi)
                for (var s = 1; s <= Sabitler.SaatSayisi; s++)
                {
                    if ((t.OtomatikIzinSaatleri & (1 << (s - 1))) == 0 || !t.KapaliMatrisi[g, s]) continue;
                    t.KapaliMatrisi[g, s] = false;
                    t.HareketliMatrisi[g, s] = true;
                    acilan++;
                }
            t.OtomatikIzinGunu = 0;
            t.OtomatikIzinSaatleri = 0;
        }
        return acilan;
    }

    private static bool GunKapali(Ogretmen t, int gun, int saatSayisi)
    {
        for (var s = 1; s <= saatSayisi; s++)
            if (!t.KapaliMatrisi[gun, s]) return false;
        return true;
    }
}
