using AldaTec.Servisler;
using AldaTec.Veri;
using AldaTec.Veri.Algoritma;

namespace AldaTec.Tests;

[Collection(nameof(OkulDosyasi))]
public sealed class PanoTestleri
{
    [Fact]
    public void Pano_YerlestirirTasirTemizlerKilitlerKapatir()
    {
        using var dosya = new OkulDosyasi();
        var okul = new KucukOkul();
        HucreIslemleri.DagitimOncesiHesapla();
        var mat9A = okul.Dersler[0];
        var mat9B = okul.Dersler[1];
        var ogr = PanoSahibi.Ogretmen;

        Assert.True(PanoIslemleri.Yerlestir(2, 1, mat9A.No).Basarili);
        Assert.Equal(HucreDurumu.Dolu, MusaitlikHaritasi.OgretmenDurumu(okul.Mat, 2, 1));
        var cakisma = PanoIslemleri.Yerlestir(2, 1, mat9B.No);
        Assert.Equal((false, "öğretmen başka derste"), (cakisma.Basarili, cakisma.Mesaj));

        Assert.True(PanoIslemleri.Tasi(ogr, okul.Mat.No, 2, 1, 3, 2).Basarili);
        Assert.Equal(mat9A.No, okul.A9.OrtakDersNoMatrisi[3, 2]);
        Assert.Equal(0, okul.A9.OrtakDersNoMatrisi[2, 1]);

        PanoIslemleri.KilidiDegistir(ogr, okul.Mat.No, 3, 2);
        Assert.Equal(HucreDurumu.Sabit, MusaitlikHaritasi.SinifDurumu(okul.A9, 3, 2));
        Assert.False(PanoIslemleri.Temizle(ogr, okul.Mat.No, 3, 2).Basarili);
        Assert.False(PanoIslemleri.KapaliyiDegistir(ogr, okul.Mat.No, 3, 2).Basarili);
        PanoIslemleri.KilidiDegistir(ogr, okul.Mat.No, 3, 2);
        Assert.True(PanoIslemleri.Temizle(ogr, okul.Mat.No, 3, 2).Basarili);
        Assert.Equal(0, mat9A.YerlesmisSaat);

        Assert.True(PanoIslemleri.KapaliyiDegistir(ogr, okul.Mat.No, 4, 1).Basarili);
        Assert.Equal(HucreDurumu.Kapali, MusaitlikHaritasi.OgretmenlerinDurumu(mat9A, 4, 1));
        Assert.Equal("öğretmenin kapalı saati", PanoIslemleri.Yerlestir(4, 1, mat9A.No).Mesaj);
        KucukOkul.TutarliMi();
    }

    [Fact]
    public void BlokTasi_BlokuBirlikteTasir_SigmazsaYerindeBirakir()
    {
        using var dosya = new OkulDosyasi();
        var okul = new KucukOkul();
        HucreIslemleri.DagitimOncesiHesapla();
        var fiz = okul.Dersler[2];
        for (var s = 1; s <= 3; s++) PanoIslemleri.Yerlestir(2, s, fiz.No);

        Assert.False(PanoIslemleri.BlokTasi(PanoSahibi.Sinif, okul.A9.No, 2, 1, 3, 2, 5, 6).Basarili);
        Assert.Equal(fiz.No, okul.A9.OrtakDersNoMatrisi[2, 1]);
        Assert.True(PanoIslemleri.BlokTasi(PanoSahibi.Sinif, okul.A9.No, 2, 1, 3, 4, 4, 6).Basarili);
        var pano = PanoIslemleri.Oku(PanoSahibi.Derslik, okul.Lab.No, 5, 6);
        Assert.Equal((true, 3), (pano[4, 4].BlokBaslangici, pano[4, 4].BlokUzunlugu));
        Assert.Equal(0, pano[2, 1].OrtakDersNo);
        KucukOkul.TutarliMi();
    }
}
