/*
 * Tests for the timetable board operations on a small school fixture: placing, moving, locking,
 * clearing and closing hours, and moving whole blocks, checking both the success flag and the
 * refusal message. Each test opens a fresh database through OkulDosyasi, builds KucukOkul and
 * calls HucreIslemleri.DagitimOncesiHesapla before the first placement. The asserts then read the
 * class, teacher and room matrices or a board read back, so each step is checked from the side it
 * should change. Two tests end with KucukOkul.TutarliMi after their edits.
 */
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
        // The same cell is asked for a second lesson while the teacher already holds the first
        // there, so the result is a refusal with its reason text.
        var cakisma = PanoIslemleri.Yerlestir(2, 1, mat9B.No);
        Assert.Equal((false, "öğretmen başka derste"), (cakisma.Basarili, cakisma.Mesaj));
        // The lesson is not handed to a teacher who is busy at its hour.
        var fiz10A = okul.Dersler[3];
        PanoIslemleri.Yerlestir(2, 1, fiz10A.No);
        Assert.False(PanoIslemleri.OgretmenDegistir(mat9A.No, okul.Mat.No, okul.Fiz.No).Basarili);
        // Fiz's matrix still holds fiz10A at that cell and day 2 still counts one placed hour, so
        // the refused teacher change touched nothing.
        Assert.Equal((fiz10A.No, 1), (okul.Fiz.OrtakDersNoMatrisi[2, 1], (int)okul.Fiz.GunlukYerlesen[2]));

        // The move goes through the teacher's board, yet the class matrix shows it: the lesson is
        // now at [3,2] and its old cell is 0.
        Assert.True(PanoIslemleri.Tasi(ogr, okul.Mat.No, 2, 1, 3, 2).Basarili);
        Assert.Equal(mat9A.No, okul.A9.OrtakDersNoMatrisi[3, 2]);
        Assert.Equal(0, okul.A9.OrtakDersNoMatrisi[2, 1]);

        // KilidiDegistir toggles, so this call locks the cell and the later call with the same
        // arguments unlocks it.
        PanoIslemleri.KilidiDegistir(ogr, okul.Mat.No, 3, 2);
        Assert.Equal(HucreDurumu.Sabit, MusaitlikHaritasi.SinifDurumu(okul.A9, 3, 2));
        // A snapshot board shows the locked cell locked and the free cell beside it open.
        var anlik = AnlikPano.Oku(YerlesimAnligi.Al("kilit"), ogr, okul.Mat.No, 5, 6);
        Assert.Equal((false, false, true, false), (anlik[3, 2].Hareketli, anlik[3, 2].Kapali, anlik[3, 3].Hareketli, anlik[3, 3].Kapali));
        // While locked, the cell can be neither cleared nor closed.
        Assert.False(PanoIslemleri.Temizle(ogr, okul.Mat.No, 3, 2).Basarili);
        Assert.False(PanoIslemleri.KapaliyiDegistir(ogr, okul.Mat.No, 3, 2).Basarili);
        PanoIslemleri.KilidiDegistir(ogr, okul.Mat.No, 3, 2);
        Assert.True(PanoIslemleri.Temizle(ogr, okul.Mat.No, 3, 2).Basarili);
        // That cell held the lesson's only placed hour, so clearing it brings the placed count
        // back to 0.
        Assert.Equal(0, mat9A.YerlesmisSaat);

        // Closing an empty teacher cell succeeds, and a later placement there is refused with the
        // closed-hour reason.
        Assert.True(PanoIslemleri.KapaliyiDegistir(ogr, okul.Mat.No, 4, 1).Basarili);
        Assert.Equal(HucreDurumu.Kapali, MusaitlikHaritasi.OgretmenlerinDurumu(mat9A, 4, 1));
        Assert.Equal("öğretmenin kapalı saati", PanoIslemleri.Yerlestir(4, 1, mat9A.No).Mesaj);
        KucukOkul.TutarliMi();
    }

    [Fact]
    public void ReddedilenYerlestirme_SebebiSoyler_DerslikDahil()
    {
        using var dosya = new OkulDosyasi();
        var okul = new KucukOkul();
        var kimya = okul.Ata(okul.B9, KayitIslemleri.DersEkle("Kimya", "KİM", 2, "1+1"), okul.Edb, okul.Lab);
        HucreIslemleri.DagitimOncesiHesapla();
        // This lesson is placed where the Lab is then in use, giving the room-busy refusal for
        // chemistry at the same cell.
        PanoIslemleri.Yerlestir(2, 1, okul.Dersler[2].No);
        // Closing a room hour makes placement there fail with the room-locked text.
        PanoIslemleri.KapaliyiDegistir(PanoSahibi.Derslik, okul.Lab.No, 3, 1);

        Assert.Equal("derslik dolu", PanoIslemleri.Yerlestir(2, 1, kimya.No).Mesaj);
        Assert.Equal("derslik kilitli", PanoIslemleri.Yerlestir(3, 1, kimya.No).Mesaj);
        // The lesson's own hour on day 4 is not taken as the reason for refusing hour 3.
        PanoIslemleri.Yerlestir(4, 3, okul.Dersler[6].No);
        PanoIslemleri.Yerlestir(4, 5, okul.Dersler[0].No);
        // The move is refused because the target hour in class A9 is taken by the lesson placed
        // just before.
        Assert.Equal("sınıf başka derste", PanoIslemleri.Tasi(PanoSahibi.Ogretmen, okul.Mat.No, 4, 5, 4, 3).Mesaj);

        Assert.True(PanoIslemleri.Yerlestir(5, 1, kimya.No).Basarili);
        // After chemistry holds one hour on day 5, its report carries tags for the same-day,
        // room-locked and room-busy refusals shown above.
        var rapor = YerlesmeAnalizi.DersRaporu(kimya);
        Assert.Contains("aynı-gün", rapor);
        Assert.Contains("dl-kilit", rapor);
        Assert.Contains("dl-dolu", rapor);
    }

    [Fact]
    public void BlokTasi_BlokuBirlikteTasir_SigmazsaYerindeBirakir()
    {
        using var dosya = new OkulDosyasi();
        var okul = new KucukOkul();
        HucreIslemleri.DagitimOncesiHesapla();
        var fiz = okul.Dersler[2];
        // Three consecutive hours on day 2 form one block for the block move to carry.
        for (var s = 1; s <= 3; s++) PanoIslemleri.Yerlestir(2, s, fiz.No);

        // The refused move leaves the block's first hour where it was.
        Assert.False(PanoIslemleri.BlokTasi(PanoSahibi.Sinif, okul.A9.No, 2, 1, 3, 2, 5, 6).Basarili);
        Assert.Equal(fiz.No, okul.A9.OrtakDersNoMatrisi[2, 1]);
        Assert.True(PanoIslemleri.BlokTasi(PanoSahibi.Sinif, okul.A9.No, 2, 1, 3, 4, 4, 6).Basarili);
        var pano = PanoIslemleri.Oku(PanoSahibi.Derslik, okul.Lab.No, 5, 6);
        // The room's board is read to check the move from the room's side: a three-hour block
        // starts at [4,4] and its old start is empty.
        Assert.Equal((true, 3), (pano[4, 4].BlokBaslangici, pano[4, 4].BlokUzunlugu));
        Assert.Equal(0, pano[2, 1].OrtakDersNo);

        // A failed move onto the lesson's own separate hour keeps that hour.
        var mat = okul.Dersler[0];
        // Two consecutive hours on day 1 form the block to move; the third hour on day 2 is
        // separate.
        foreach (var (g, s) in new[] { (1, 1), (1, 2), (2, 3) }) PanoIslemleri.Yerlestir(g, s, mat.No);
        Assert.False(PanoIslemleri.BlokTasi(PanoSahibi.Sinif, okul.A9.No, 1, 1, 2, 2, 2, 6).Basarili);
        // All three hours stay in place and [2,2] stays empty, so the refused move left no partial
        // write.
        Assert.Equal((mat.No, mat.No, mat.No, 0), (okul.A9.OrtakDersNoMatrisi[1, 1], okul.A9.OrtakDersNoMatrisi[1, 2], okul.A9.OrtakDersNoMatrisi[2, 3], okul.A9.OrtakDersNoMatrisi[2, 2]));
        KucukOkul.TutarliMi();
    }
}
