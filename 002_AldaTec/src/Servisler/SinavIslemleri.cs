/*
 * Gives the active program access to exam data: students, halls, exams, class-course records,
 * participants and placements, all through the store held by Uygulama. Every public member first
 * checks whether the application is ready. When it is not, reads return an empty collection, null
 * or zero, and writes do nothing. Insert methods stamp the active program number onto the entity
 * before handing it to the store. KatilimcilariTazele and CakisanKatilimcilar build on the simpler
 * readers: the first re-derives and stores participants, and the second crosses student numbers
 * across overlapping exams.
 */
using System.Collections.Generic;
using AldaTec.Veri.OrtakSinav;
using AldaTec.Veri;
using OrtakSinav = AldaTec.Veri.OrtakSinav;

namespace AldaTec.Servisler;

/// <summary>
/// Sınav verilerine (öğrenciler, salonlar, sınavlar, katılımcılar, yerleşimler) aktif
/// program üzerinden erişim. Uygulama henüz hazır değilse boş sonuç döner ve yazma yapılmaz.
/// </summary>
public static class SinavIslemleri
{
    /// <summary>
    /// Hazir, Depo and ProgramNo are read again on every access rather than cached. A change of
    /// active program or readiness therefore affects the very next call.
    /// </summary>
    private static bool Hazir => Uygulama.Hazir;

    private static OrtakSinav.SinavDeposu Depo => Uygulama.Sinavlar;

    private static int ProgramNo => Uygulama.AktifProgramNo;

    /// <summary>Programdaki öğrenciler; sınıf numarasına göre süzülerek döner.</summary>
    public static IReadOnlyList<OrtakSinav.Ogrenci> Ogrenciler(int sinifNo = 0)
    {
        return !Hazir ? Array.Empty<OrtakSinav.Ogrenci>() : Depo.OgrencileriListele(ProgramNo, sinifNo);
    }

    public static Dictionary<int, int> OgrenciSayilari()
    {
        return !Hazir ? new Dictionary<int, int>() : Depo.SinifBazliOgrenciSayilari(ProgramNo);
    }

    public static int OgrenciSayisi()
    {
        return !Hazir ? 0 : Depo.OgrenciSayisi(ProgramNo);
    }

    public static long OgrenciEkle(OrtakSinav.Ogrenci o)
    {
        // Returns 0 when not ready. Otherwise it overwrites whatever program number the caller
        // set, so the student always lands in the active program.
        if (!Hazir) return 0;
        o.ProgramNo = ProgramNo;
        return Depo.OgrenciEkle(o);
    }

    public static int OgrencileriEkle(IEnumerable<OrtakSinav.Ogrenci> ogrenciler)
    {
        if (!Hazir) return 0;
        // The input is materialized once so that the program-number loop and the store call work
        // on the same objects. A lazy sequence enumerated twice could yield fresh, unstamped
        // instances.
        var liste = ogrenciler.ToList();
        foreach (var o in liste)
            o.ProgramNo = ProgramNo;
        return Depo.OgrencileriEkle(liste);
    }

    public static void OgrenciGuncelle(OrtakSinav.Ogrenci o)
    {
        // Updates and deletes do not stamp a program number. They rely on the entity or record
        // number already belonging to the right program.
        if (Hazir) Depo.OgrenciGuncelle(o);
    }

    public static void OgrenciSil(long no)
    {
        if (Hazir) Depo.OgrenciSil(no);
    }

    public static int SinifinOgrencileriniSil(int sinifNo)
    {
        return !Hazir ? 0 : Depo.SinifinOgrencileriniSil(ProgramNo, sinifNo);
    }

    /// <summary>Sınıftaki öğrencilerin okul numaraları.</summary>
    public static HashSet<string> SinifinOkulNolari(int sinifNo)
    {
        return !Hazir ? new HashSet<string>() : Depo.SinifinOkulNolari(ProgramNo, sinifNo);
    }

    public static IReadOnlyList<OrtakSinav.Salon> Salonlar()
    {
        return !Hazir ? Array.Empty<OrtakSinav.Salon>() : Depo.SalonlariListele(ProgramNo);
    }

    public static OrtakSinav.Salon? SalonGetir(long no)
    {
        return !Hazir ? null : Depo.SalonGetir(no);
    }

    public static int SalonSayisi()
    {
        return !Hazir ? 0 : Depo.SalonSayisi(ProgramNo);
    }

    public static long SalonEkle(OrtakSinav.Salon s)
    {
        if (!Hazir) return 0;
        s.ProgramNo = ProgramNo;
        return Depo.SalonEkle(s);
    }

    public static void SalonGuncelle(OrtakSinav.Salon s)
    {
        if (Hazir) Depo.SalonGuncelle(s);
    }

    public static void SalonSil(long no)
    {
        if (Hazir) Depo.SalonSil(no);
    }

    /// <summary>
    /// Adı henüz bir salon adı olarak bulunmayan her sınıftan bir salon oluşturur.
    /// Eklenen kayıt sayısını döner.
    /// </summary>
    public static int SiniflardanSalonOlustur(IEnumerable<Sinif> siniflar)
    {
        if (!Hazir) return 0;
        // Existing halls supply both the taken names and the starting sequence number. With 3
        // halls already present, two new classes get SiraNo 4 and 5.
        var var = Salonlar();
        var adlar = var.Select(s => s.Adi).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var sira = var.Count;
        var eklenecekler = new List<OrtakSinav.Salon>();
        foreach (var sinif in siniflar)
        {
            // HashSet.Add returns false for a name already present, ignoring case. This skips
            // classes matching an existing hall and also duplicates within the input, so "9-A" and
            // "9-a" yield one hall. Blank names are skipped without using up a sequence number.
            if (string.IsNullOrWhiteSpace(sinif.Adi) || !adlar.Add(sinif.Adi))
                continue;
            var salon = OrtakSinav.Salon.SinifIcin(sinif);
            salon.ProgramNo = ProgramNo;
            salon.SiraNo = ++sira;
            eklenecekler.Add(salon);
        }
        // With nothing to add, the store is not called and 0 is returned as the count.
        if (eklenecekler.Count == 0) return 0;
        return Depo.SalonlariEkle(eklenecekler);
    }

    public static IReadOnlyList<OrtakSinav.Sinav> Sinavlar()
    {
        return !Hazir ? Array.Empty<OrtakSinav.Sinav>() : Depo.SinavlariListele(ProgramNo);
    }

    public static OrtakSinav.Sinav? SinavGetir(long no)
    {
        return !Hazir ? null : Depo.SinavGetir(no);
    }

    public static int SinavSayisi()
    {
        return !Hazir ? 0 : Depo.SinavSayisi(ProgramNo);
    }

    /// <summary>Sınavı aktif programa ekler; oluşturma tarihi boşsa şimdiki zaman atanır.</summary>
    public static long SinavEkle(OrtakSinav.Sinav s)
    {
        if (!Hazir) return 0;
        s.ProgramNo = ProgramNo;
        // An unset (default) DateTime is replaced with the local current time. A date the caller
        // already set is kept.
        if (s.OlusturmaTarihi == default) s.OlusturmaTarihi = DateTime.Now;
        return Depo.SinavEkle(s);
    }

    public static void SinavGuncelle(OrtakSinav.Sinav s)
    {
        if (Hazir) Depo.SinavGuncelle(s);
    }

    public static void SinavSil(long no)
    {
        if (Hazir) Depo.SinavSil(no);
    }

    /// <summary>
    /// Verilen sınavla çakışan, aktif programdaki diğer sınavlar.
    /// </summary>
    public static IReadOnlyList<OrtakSinav.Sinav> CakisanSinavlar(OrtakSinav.Sinav s)
    {
        // The exam itself is excluded by record number. When the application is not ready,
        // Sinavlar is empty, so this also returns an empty list.
        return Sinavlar().Where(o => o.No != s.No && s.CakisiyorMu(o)).ToList();
    }

    /// <summary>Sınavın hangi sınıftan hangi dersleri kapsadığı.</summary>
    public static IReadOnlyList<OrtakSinav.SinavSinifDers> SinifDersleri(long sinavNo)
    {
        return !Hazir ? Array.Empty<OrtakSinav.SinavSinifDers>() : Depo.SinifDersleriniGetir(sinavNo);
    }

    public static void SinifDersleriYaz(long sinavNo, IEnumerable<OrtakSinav.SinavSinifDers> kayitlar)
    {
        if (Hazir) Depo.SinifDersleriniYaz(sinavNo, kayitlar);
    }

    /// <summary>
    /// Sınavın katılımcı listesi.
    /// </summary>
    public static IReadOnlyList<OrtakSinav.SinavKatilimci> Katilimcilar(long sinavNo)
    {
        return !Hazir ? Array.Empty<OrtakSinav.SinavKatilimci>() : Depo.KatilimcilariGetir(sinavNo);
    }

    public static void KatilimcilariYaz(long sinavNo, IEnumerable<OrtakSinav.SinavKatilimci> kayitlar)
    {
        if (Hazir) Depo.KatilimcilariYaz(sinavNo, kayitlar);
    }

    public static Dictionary<int, List<OrtakSinav.Ogrenci>> SiniflarinOgrencileri(IEnumerable<int> sinifNolar)
    {
        return !Hazir ? new Dictionary<int, List<OrtakSinav.Ogrenci>>() : Depo.SiniflarinOgrencileri(ProgramNo, sinifNolar);
    }

    /// <summary>
    /// Sınavın katılımcılarını, sınıf-ders kayıtlarından ve mevcut katılımcılardan
    /// <see cref="KatilimciTuretici.Turet"/> ile yeniden türetir, kaydeder ve döner.
    /// </summary>
    public static List<OrtakSinav.SinavKatilimci> KatilimcilariTazele(long sinavNo)
    {
        // Record number 0 is treated as an exam not yet saved: it returns an empty list and writes
        // nothing.
        if (!Hazir || sinavNo == 0) return new List<OrtakSinav.SinavKatilimci>();
        var sinifDersleri = SinifDersleri(sinavNo);
        // Distinct keeps each class's students from being fetched more than once when a class has
        // several courses in the exam.
        var sinifNolar = sinifDersleri.Select(x => x.SinifNo).Distinct().ToList();
        // The current participants are read here, before the write below replaces them, so the
        // derivation still sees the old list.
        var turetilen = KatilimciTuretici.Turet(sinavNo, sinifDersleri, SiniflarinOgrencileri(sinifNolar),
            Katilimcilar(sinavNo));
        Depo.KatilimcilariYaz(sinavNo, turetilen);
        return turetilen;
    }

    /// <summary>
    /// Sınava girecek olup çakışan başka sınavlara da girecek öğrenciler; her öğrenci
    /// numarası için çakışan sınavların adları döner.
    /// </summary>
    public static Dictionary<long, List<string>> CakisanKatilimcilar(OrtakSinav.Sinav s)
    {
        var cakisan = new Dictionary<long, List<string>>();
        if (!Hazir || s.No == 0) return cakisan;
        // An exam with no students due to sit it returns at once, skipping the query for
        // overlapping exams.
        var girenNolar = Depo.GirecekOgrenciNolari(s.No);
        if (girenNolar.Count == 0) return cakisan;
        foreach (var digerSinav in CakisanSinavlar(s))
            foreach (var no in Depo.GirecekOgrenciNolari(digerSinav.No))
                if (girenNolar.Contains(no))
                {
                    // The name list is created on first use. A student who also sits overlapping
                    // exams "Mat" and "Fiz" ends up with ["Mat", "Fiz"].
                    if (!cakisan.TryGetValue(no, out var liste)) cakisan[no] = liste = new List<string>();
                    liste.Add(digerSinav.Adi);
                }
        return cakisan;
    }

    /// <summary>Sınavın kullandığı salonlar.</summary>
    public static IReadOnlyList<OrtakSinav.SinavSalon> SinavSalonlari(long sinavNo)
    {
        return !Hazir ? Array.Empty<OrtakSinav.SinavSalon>() : Depo.SalonlariGetir(sinavNo);
    }

    public static void SinavSalonlariYaz(long sinavNo, IEnumerable<OrtakSinav.SinavSalon> kayitlar)
    {
        if (Hazir) Depo.SalonlariYaz(sinavNo, kayitlar);
    }

    public static IReadOnlyList<OrtakSinav.SinavYerlesim> Yerlesimler(long sinavNo, long salonNo = 0)
    {
        return !Hazir ? Array.Empty<OrtakSinav.SinavYerlesim>() : Depo.YerlesimleriGetir(sinavNo, salonNo);
    }

    /// <summary>
    /// Callers in SinavDagitimIslemleri pass the complete set of placements for the exam. Temizle
    /// passes an empty one to clear the distribution.
    /// </summary>
    public static void YerlesimleriYaz(long sinavNo, IEnumerable<OrtakSinav.SinavYerlesim> kayitlar)
    {
        if (Hazir) Depo.YerlesimleriYaz(sinavNo, kayitlar);
    }
}
