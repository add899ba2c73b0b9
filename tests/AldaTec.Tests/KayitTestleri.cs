/*
 * Adds a building, classes, a room, a teacher and a lesson through the record calls and links them
 * into one shared lesson. It then checks that sorting renumbers the classes and that each delete
 * also clears every reference to the deleted record.
 */
using AldaTec.Servisler;
using AldaTec.Veri;

namespace AldaTec.Tests;

[Collection(nameof(OkulDosyasi))]
public sealed class KayitTestleri
{
    [Fact]
    public void Kayitlar_EklenirSiralanirSilinir_BaglantilariTemizlenir()
    {
        using var dosya = new OkulDosyasi();
        var bina = KayitIslemleri.BinaEkle("Ana Bina");
        var sinifC = KayitIslemleri.SinifEkle("Çevre");
        var sinifA = KayitIslemleri.SinifEkle("Atölye");
        sinifC.BinaNo = bina.No;
        var derslik = KayitIslemleri.DerslikEkle("Lab", "L");
        var ogretmen = KayitIslemleri.OgretmenEkle("İlker Şen", "İŞ", "Kimya");
        ogretmen.SinifOgretmeniSinifNo = sinifC.No;
        var ders = KayitIslemleri.DersEkle("Kimya", "KİM", 2, "2");
        // The shared lesson starts with Çevre and then gets Atölye as its second class, plus the
        // teacher and the room.
        var od = OrtakDersIslemleri.SinifaDersAta(sinifC.No, ders.No);
        OrtakDersIslemleri.SinifeOrtakEkle(od.No, sinifA.No);
        OrtakDersIslemleri.OgretmeneAta(od.No, ogretmen.No);
        OrtakDersIslemleri.DersligeAta(od.No, derslik.No);

        KayitIslemleri.SiniflariAlfabetikSirala();
        Assert.Equal(["Atölye", "Çevre"], VeriDeposu.Aktif.SinifListesi.Select(s => s.Adi));

        KayitIslemleri.SinifSil(sinifC.No);
        Assert.Equal(0, ogretmen.SinifOgretmeniSinifNo);
        // Lists are 1-based here: after Çevre is deleted, Atölye is the lesson's only class at
        // index 1, and its record number closes up to 1.
        Assert.Equal((1, sinifA.No), (od.SinifSayisi, od.SinifNolari[1]));
        Assert.Equal(1, sinifA.KayitNo);

        KayitIslemleri.DerslikSil(derslik.No);
        Assert.Equal(0, od.DerslikSayisi);
        KayitIslemleri.BinaSil(bina.No);
        Assert.Equal(0, VeriDeposu.Aktif.BinaSayisi);

        KayitIslemleri.OgretmenSil(ogretmen.No);
        Assert.Equal(0, od.OgretmenSayisi);
        KayitIslemleri.DersSil(ders.No);
        // Deleting the lesson also removes the shared lesson built on it.
        Assert.Empty(VeriDeposu.Aktif.OrtakDersListesi);
    }
}
