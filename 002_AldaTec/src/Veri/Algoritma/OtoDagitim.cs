/*
 * Fills a weekly timetable automatically by driving a shifting placement engine over teachers and
 * shared courses that still lack placed hours. HepsiniDagit runs teacher-first rounds per block
 * length, longest first, then three course-focused recovery rounds, an untimed final pass, and a
 * recovery that empties a teacher's movable cells, places the target block and refills, restoring
 * a snapshot when refilling falls short. One engine instance serves every phase, and each phase
 * sets its Tur, ZincirDerinligi and attempt counter before placing. Instance fields carry the time
 * limit, silencing and frozen progress totals between these phases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace AldaTec.Veri.Algoritma;

/// <summary>
/// Kaydırmalı yerleştirme dağıtıcısı.
/// Eksik saati olan öğretmenleri blok uzunluğu turlarıyla (büyükten küçüğe) sırayla işler;
/// ardından ders odaklı kurtarma, sınırsız son tur ve öğretmen boşaltarak kurtarma çalışır.
/// </summary>
public sealed class OtoDagitim
{
  /// <summary>
  /// Progress snapshot: totals, the teacher being worked, and optionally the course just placed
  /// with its block length, a teacher whose time ran out, and whether a recovery phase has started.
  /// </summary>
  public sealed record DurumRaporu(
    int Toplam,
    int Yerlesen,
    int Kalan,
    int CalisanOgretmenNo,
    string AciklamaSatiri,
    int YerlesenOrtakDersNo = 0,
    int YerlesenBlokSaati = 0,
    int ZamanAsimiOgretmenNo = 0,
    bool SonAsama = false);

  private readonly IProgress<DurumRaporu>? _ilerleme;

  // ── İş zaman sınırı (öğretmen/ders başına) ──
  private CancellationTokenSource? _isSuresi;
  /// <summary>Bir öğretmen veya ders için azami çalışma süresi (100 ms).</summary>
  public TimeSpan IsZamanSiniri { get; set; } = TimeSpan.FromMilliseconds(100);
  /// <summary>
  /// Set to true once a recovery phase or a single-teacher leftover pass starts and never reset in
  /// this class, so every later report from the same instance carries SonAsama = true.
  /// </summary>
  private bool _sonAsama;

  /// <summary>Öğretmen boşaltarak kurtarmada toplam deneme sınırı.</summary>
  private const int MaksBosaltmaDenemesi = 300;
  /// <summary>Her blok için taranacak en çok öğretmen sayısı.</summary>
  private const int EnCokBosaltmaAdayi = 15;

  // İlerleme çubuğu kurtarma boyunca SABİT değerlerle beslenir
  private int _donukToplam;
  /// <summary>
  /// Frozen totals set when teacher-emptying recovery starts and after each successful attempt;
  /// BildirTarama reports them instead of live counts.
  /// </summary>
  private int _donukYerlesen;
  private bool _sessiz;  // BildirIlerleme'yi (ve gecikmeyi) susturur

  public OtoDagitim(IProgress<DurumRaporu>? ilerleme = null) => _ilerleme = ilerleme;

  /// <summary>
  /// Milliseconds to wait after each reported placement; zero or negative disables it, and the wait
  /// ends early if the token is cancelled.
  /// </summary>
  public int AdimGecikmesiMs { get; set; }

  public Istatistik HepsiniDagit(CancellationToken iptal)
  {
    HucreIslemleri.DagitimOncesiHesapla();
    IzinGunleriniVer();
    var motor = MotorOlustur(iptal);

    // Each round is a block length from Turlar, e.g. [3, 2, 1]; in round 3 only courses whose next
    // block is at least 3 hours are placed, so a 2+2 course waits for round 2.
    foreach (int tur in Turlar())
    {
      if (iptal.IsCancellationRequested) break;

      // Recomputed every round, because earlier rounds fill teachers; teachers with the most
      // assigned hours go first.
      var adaylar = VeriDeposu.Aktif.OgretmenListesi
            .Where(t => t.AlinanDersSaati > t.YerlesmisHucreSayisi)
            .OrderByDescending(t => t.AlinanDersSaati)
            .ToList();

      foreach (var hoca in adaylar)
      {
        if (iptal.IsCancellationRequested) break;
        int hocaNo = hoca.No;
        // Each teacher gets a fresh time budget; only a real timeout, not a user cancel, is
        // reported.
        if (SureliCalistir(motor, iptal, t => OgretmeniIsle(hocaNo, tur, motor, t)))
          BildirZamanAsimi(hocaNo);
      }
    }

    // Kalan hücreler öğretmen yerine DERS odaklı yeniden doldurulur; aynı motor
    // her ders için temiz bir deneme bütçesiyle kullanılır.
    KurtarmaTurlari(motor, iptal);
    SinirsizSonTur(motor, iptal);
    OgretmenBosaltarakKurtar(motor, iptal);

    var l = Istatistik.Hesapla();
    _ilerleme?.Report(new(l.Toplam, l.Yerlesen, l.Kalan, 0, "Bitti"));
    return l;
  }

  // ═══════════════════════════════════════════════════════════════
  //  SONSUZ SONRAKİ TUR
  // ═══════════════════════════════════════════════════════════════
  // Zincirin sonunda süre sınırı olmadan, yalnız iptalle durdurulabilen bir tur çalışır.
  private void SinirsizSonTur(KaydirmaliYerlestirici motor, CancellationToken iptal)
  {
    // Unlike the first pass, each teacher here runs through all block lengths before the next
    // teacher, with no time limit.
    var adaylar = VeriDeposu.Aktif.OgretmenListesi
      .Where(t => t.AlinanDersSaati > t.YerlesmisHucreSayisi)
      .OrderByDescending(t => t.AlinanDersSaati)
      .ToList();
    if (adaylar.Count == 0) return;

    // Points the engine at the user's token alone, so nothing but cancellation can stop this pass.
    motor.Iptal = iptal;   // sınırsız tur iptal düğmesiyle durdurulabilsin

    foreach (var hoca in adaylar)
    {
      if (iptal.IsCancellationRequested) return;
      // Fresh attempt count for each teacher, so one hard teacher does not use up the budget of
      // the next.
      motor.DenemeSayaciniSifirla();

      foreach (int tur in Turlar())
      {
        if (iptal.IsCancellationRequested) return;
        OgretmeniIsle(hoca.No, tur, motor, iptal);
      }
    }
  }

  /// <summary>
  /// Up to three course-focused rounds: largest block then most missing hours first, then the
  /// reverse, then by fullest class; stops early when no course remains or a whole round places
  /// nothing.
  /// </summary>
  private void KurtarmaTurlari(KaydirmaliYerlestirici motor, CancellationToken iptal)
  {
    for (int tur = 1; tur <= 3; tur++)
    {
      if (iptal.IsCancellationRequested) return;
      var dersler = VeriDeposu.Aktif.TumOrtakDersler.Values
            .Where(c => c.OgretmenSayisi > 0 && c.YerlesmisSaat < c.HaftalikDersSaati)
            .ToList();
      if (dersler.Count == 0) return;

      _sonAsama = true;
      dersler = tur switch
      {
        1 => dersler
            .OrderByDescending(EnBuyukBlok)
            .ThenByDescending(c => c.HaftalikDersSaati - c.YerlesmisSaat)
            .ToList(),
        2 => dersler
            .OrderBy(EnBuyukBlok)
            .ThenBy(c => c.HaftalikDersSaati - c.YerlesmisSaat)
            .ToList(),
        _ => dersler.OrderByDescending(SinifDolulukPayi).ToList(),
      };
      bool ilerleme = false;
      foreach (var c in dersler)
      {
        if (iptal.IsCancellationRequested) return;
        // Tur = 1 lets any block length through, and depth 20 equals the deepest chain
        // OgretmeniIsle ever asks for.
        motor.Tur = 1;
        motor.ZincirDerinligi = 20;
        BildirCalisilanDers(c);
        // The timeout result is ignored here; a timed-out course simply keeps its missing hours.
        SureliCalistir(motor, iptal, token =>
        {
          while (c.YerlesmisSaat < c.HaftalikDersSaati)
          {
            int blok = SonrakiBlokUzunlugu(c);
            if (blok <= 0) break;
            if (!motor.Yerlestir(c.No, blok)) break;
            ilerleme = true;
            BildirYerlesim(c, blok, token);
          }
        });
        // Arrays are 1-based, so index 1 is the first teacher; the filter above keeps only courses
        // with at least one teacher.
        BildirIlerleme(c.OgretmenNolari[1]);
      }
      if (!ilerleme) return;
    }
  }

  /// <summary>
  /// Last recovery: for each unfinished course, largest block first, tries emptying one busy
  /// teacher at a time until the block fits, within a global attempt budget.
  /// </summary>
  private void OgretmenBosaltarakKurtar(KaydirmaliYerlestirici motor, CancellationToken iptal)
  {
    var kalanlar = VeriDeposu.Aktif.TumOrtakDersler.Values
      .Where(c => c.OgretmenSayisi > 0 && c.YerlesmisSaat < c.HaftalikDersSaati)
      .OrderByDescending(EnBuyukBlok)
      .ToList();
    if (kalanlar.Count == 0) return;
    var istatistik = Istatistik.Hesapla();
    _donukToplam = istatistik.Toplam;
    _donukYerlesen = istatistik.Yerlesen;

    // Bu aşama çok öğretmenle ek saat denediği için toplam deneme sayısı küçük
    // tutulur. Bir öğretmenin hareketli saatleri boşaltılır, hedef ders yerleştirilir
    // ve öğretmen yeniden doldurulur; başarısız deneme geri alınır.
    int toplamBosaltmaDenemesi = MaksBosaltmaDenemesi;
    // The budget is shared across all courses: 300 attempts cover, for example, 20 blocks that
    // each scan all 15 candidates.
    foreach (var ders in kalanlar)
      while (!iptal.IsCancellationRequested && toplamBosaltmaDenemesi > 0 &&
             ders.YerlesmisSaat < ders.HaftalikDersSaati)
      {
        int blok = SonrakiBlokUzunlugu(ders);
        if (blok <= 0) break;
        // Rebuilt before each block because a successful attempt changes who is placed; only
        // teachers that already have placed cells can be emptied.
        var adaylar = VeriDeposu.Aktif.OgretmenListesi
          .Where(t => t.YerlesmisHucreSayisi > 0)
          .OrderByDescending(t => t.AlinanDersSaati)
          .Select(t => t.No)
          .Take(EnCokBosaltmaAdayi)
          .ToList();

        bool basarildi = false;
        foreach (int ogretmenNo in adaylar)
        {
          if (iptal.IsCancellationRequested) break;
          if (toplamBosaltmaDenemesi <= 0) break;
          toplamBosaltmaDenemesi--;
          // Taranan öğretmen ve hedef ders canlı gösterilir
          BildirTarama(ogretmenNo, ders.No);
          if (BosaltarakDene(ders, blok, ogretmenNo, motor, iptal))
          {
            basarildi = true;
            break;
          }
        }
        // When no candidate made room for this block, the remaining hours of this course are
        // abandoned and the next course is tried.
        if (!basarildi) break;
      }
  }

  // Kurtarma boyunca SABİT sayılar kullanılır: yerleşen sayaç düşmesin, çubuk
  // boşalıp doluyor gibi titremesin.
  private void BildirTarama(int ogretmenNo, int hedefOrtakDersNo)
  {
    // Uses the frozen totals so the bar stays still while attempts are placed and rolled back.
    _ilerleme?.Report(new(_donukToplam, _donukYerlesen, _donukToplam - _donukYerlesen, ogretmenNo, "", hedefOrtakDersNo, 0, 0, _sonAsama));
  }

  private void BildirCalisilanDers(OrtakDers c)
  {
    if (_ilerleme is null) return;
    var liste = Istatistik.Hesapla();
    _ilerleme.Report(new(liste.Toplam, liste.Yerlesen, liste.Kalan, c.OgretmenSayisi > 0 ? c.OgretmenNolari[1] : 0, "", c.No, 0, 0, _sonAsama));
  }

  /// <summary>
  /// One reversible attempt: empty the teacher, place block of c, then refill the teacher; returns
  /// true only if the teacher ends with no missing hours.
  /// </summary>
  private bool BosaltarakDene(
      OrtakDers c, int blok, int ogretmenNo,
      KaydirmaliYerlestirici motor, CancellationToken iptal)
  {
    var ogretmen = VeriDeposu.Aktif.OgretmenIle(ogretmenNo);
    if (ogretmen is null) return false;

    // Taken before emptying, so both a failed first placement and an incomplete refill restore the
    // previous timetable.
    var anlik = YerlesimAnligi.Al("oto-kurtarma");
    OgretmeniBosalt(ogretmen);
    motor.Iptal = iptal;
    motor.DenemeSayaciniSifirla();
    motor.Tur = 1;
    motor.ZincirDerinligi = 20;

    // Bu geri dönüşlü deneme sırasında ara hücre/saat ilerlemesi gösterilmez;
    // yalnız "Taranıyor" bildirimi gider. Başarılı sonuç sonda gerçek ilerleme
    // olarak bildirilir.
    bool oncekiSessiz = _sessiz;
    // Previous value is saved and restored in finally, so an enclosing silent phase stays silent
    // after this attempt.
    _sessiz = true;
    try
    {
      // Önce hedef ders yerleştirilir, sonra boşaltılan öğretmen yeniden doldurulur.
      if (!motor.Yerlestir(c.No, blok)) { YerlesimAnligi.GeriYukle(anlik); return false; }
      BildirTarama(ogretmen.No, c.No);

      foreach (int tur in Turlar())
      {
        if (iptal.IsCancellationRequested) break;
        OgretmeniIsle(ogretmen.No, tur, motor, iptal);
      }

      // Fallback when the block-length rounds leave gaps: place this teacher's remaining courses
      // with any block length.
      if (ogretmen.AlinanDersSaati > ogretmen.YerlesmisHucreSayisi)
        foreach (var kalan in OrtakDersIslemleri.OgretmeninDersleri(ogretmen.No)
                         .Where(k => k.YerlesmisSaat < k.HaftalikDersSaati)
                         .OrderByDescending(EnBuyukBlok))
        {
          if (iptal.IsCancellationRequested) break;
          BildirTarama(ogretmen.No, kalan.No);
          motor.Tur = 1;
          motor.ZincirDerinligi = 20;
          while (kalan.YerlesmisSaat < kalan.HaftalikDersSaati)
          {
            int parca = SonrakiBlokUzunlugu(kalan);
            if (parca <= 0) break;
            if (!motor.Yerlestir(kalan.No, parca)) break;
          }
        }

      // Öğretmenin tüm eksik saati getirilemediyse bu geçici deneme kabul
      // edilmez ve önceki yerleşim geri konur.
      if (ogretmen.AlinanDersSaati > ogretmen.YerlesmisHucreSayisi)
      {
        // Rolls back the emptying, the target block and any partial refill together.
        YerlesimAnligi.GeriYukle(anlik);
        return false;
      }
    }
    finally
    {
      _sessiz = oncekiSessiz;
    }

    // The frozen totals move forward only on success, so later scans show the accepted gain.
    var istatistik = Istatistik.Hesapla();
    _donukToplam = istatistik.Toplam;
    _donukYerlesen = istatistik.Yerlesen;
    _ilerleme?.Report(new(istatistik.Toplam, istatistik.Yerlesen, istatistik.Kalan, ogretmen.No, "", c.No, blok, 0, _sonAsama));
    return true;
  }

  /// <summary>
  /// Clears only cells marked movable, and skips elective-group courses and course numbers that
  /// cannot be resolved; fixed cells stay in place.
  /// </summary>
  private static void OgretmeniBosalt(Ogretmen t)
  {
    for (int g = 1; g <= Sabitler.GunSayisi; g++)
      for (int s = 1; s <= Sabitler.SaatSayisi; s++)
      {
        int kayit = t.OrtakDersNoMatrisi[g, s];
        if (kayit == 0 || !t.HareketliMatrisi[g, s]) continue;
        var ortak = VeriDeposu.Aktif.OrtakDersIle(kayit);
        if (ortak is not null && ortak.SecmeliGrupId == 0)
          HucreIslemleri.HucreyiTemizle(g, s, kayit);
      }
  }

  /// <summary>
  /// Grid size is capped by Sabitler and falls back to 5 days by 8 hours; the teacher number, or
  /// null, is passed on to IzinGunu.Uygula.
  /// </summary>
  private void IzinGunleriniVer(int? ogretmenNo = null)
  {
    int gun = Math.Min(VeriDeposu.Aktif.Ayarlar.GunSayisi, Sabitler.GunSayisi);
    int saat = Math.Min(VeriDeposu.Aktif.Ayarlar.SaatSayisi, Sabitler.SaatSayisi);
    if (gun <= 0) gun = 5;   // ayar okunmadıysa savunmacı ön değer
    if (saat <= 0) saat = 8;

    int toplam = IzinGunu.Uygula(gun, saat, ogretmenNo);
    // Reports only when at least one teacher received a leave day.
    if (toplam > 0)
      _ilerleme?.Report(new(0, 0, 0, 0, $"{toplam} öğretmene izin günü verildi"));
  }

  /// <summary>
  /// Highest fill ratio among the course's classes; e.g. a class open hours 1–8 on 5 days has
  /// capacity 40, and 30 placed cells give 0.75.
  /// </summary>
  private static double SinifDolulukPayi(OrtakDers c)
  {
    double en = 0;
    for (int i = 1; i <= c.SinifSayisi; i++)
    {
      var sinif = VeriDeposu.Aktif.SinifIle(c.SinifNolari[i]);
      if (sinif is null) continue;
      int kapasite = 0;
      for (int g = 1; g <= Sabitler.GunSayisi; g++)
      {
        int s0 = sinif.GunlukIlkSaat[g], s1 = sinif.GunlukSonSaat[g];
        if (s0 > 0 && s1 > 0) kapasite += s1 - s0 + 1;
      }
      // A class with no open hours is skipped, which also avoids division by zero.
      if (kapasite <= 0) continue;
      double pay = (double)sinif.YerlesmisHucreSayisi / kapasite;
      if (pay > en) en = pay;
    }
    return en;
  }

  /// <summary>
  /// Same teacher-first rounds for one teacher only, without a time limit, followed by a pass over
  /// that teacher's unfinished courses.
  /// </summary>
  public Istatistik TekOgretmenIcinDagit(int ogretmenNo, CancellationToken iptal)
  {
    HucreIslemleri.DagitimOncesiHesapla();
    IzinGunleriniVer(ogretmenNo);
    var motor = MotorOlustur(iptal);
    foreach (int tur in Turlar())
    {
      if (iptal.IsCancellationRequested) break;
      OgretmeniIsle(ogretmenNo, tur, motor, iptal);
    }
    // Bu öğretmene bağlı, kalan saatleri olan dersler son aşamada tek tek
    // yerleştirilmeye çalışılır.
    var kalanlar = OrtakDersIslemleri.OgretmeninDersleri(ogretmenNo)
                        .Where(c => c.YerlesmisSaat < c.HaftalikDersSaati)
                        .OrderByDescending(EnBuyukBlok)
                        .ToList();
    if (kalanlar.Count > 0) _sonAsama = true;
    foreach (var kalan in kalanlar)
    {
      if (iptal.IsCancellationRequested) break;
      motor.Tur = 1;
      motor.ZincirDerinligi = 20;
      BildirCalisilanDers(kalan);
      while (kalan.YerlesmisSaat < kalan.HaftalikDersSaati)
      {
        int blok = SonrakiBlokUzunlugu(kalan);
        if (blok <= 0) break;
        if (!motor.Yerlestir(kalan.No, blok)) break;
        BildirYerlesim(kalan, blok, iptal);
      }
    }
    var liste = Istatistik.Hesapla();
    _ilerleme?.Report(new(liste.Toplam, liste.Yerlesen, liste.Kalan, 0, "Bitti"));
    return liste;
  }

  /// <summary>
  /// İşi süre sınırıyla çalıştırır; süre aşıldıysa (kullanıcı iptali değilse) true döner.
  /// </summary>
  private bool SureliCalistir(
      KaydirmaliYerlestirici motor, CancellationToken iptal,
      Action<CancellationToken> is_)
  {
    // A zero or negative limit runs the job directly on the user's token, so it can never report a
    // timeout.
    if (IsZamanSiniri <= TimeSpan.Zero) { is_(iptal); return false; }

    // Linked source: fires on user cancellation or when the limit elapses.
    using var cts = CancellationTokenSource.CreateLinkedTokenSource(iptal);
    cts.CancelAfter(IsZamanSiniri);
    var oncekiIptal = motor.Iptal;
    motor.Iptal = cts.Token;
    // Exposed so BildirYerlesim can restart the timer after each placement; the limit thus bounds
    // time between placements, not the whole job.
    _isSuresi = cts;
    motor.DenemeSayaciniSifirla();
    try { is_(cts.Token); }
    finally { _isSuresi = null; motor.Iptal = oncekiIptal; }
    // Timeout means the linked source fired while the user token did not, e.g. 100 ms passed with
    // no new placement.
    return cts.IsCancellationRequested && !iptal.IsCancellationRequested;
  }

  private void BildirZamanAsimi(int ogretmenNo)
  {
    if (_ilerleme is null) return;
    var l = Istatistik.Hesapla();
    _ilerleme.Report(new(l.Toplam, l.Yerlesen, l.Kalan, ogretmenNo, "", 0, 0, ogretmenNo, _sonAsama));
  }

  /// <summary>
  /// Same grid sizing and 5 × 8 fallback as IzinGunleriniVer; the engine gets a new
  /// YerlesimGunlugu.
  /// </summary>
  private static KaydirmaliYerlestirici MotorOlustur(CancellationToken iptal)
  {
    int gun = Math.Min(VeriDeposu.Aktif.Ayarlar.GunSayisi, Sabitler.GunSayisi);
    int saat = Math.Min(VeriDeposu.Aktif.Ayarlar.SaatSayisi, Sabitler.SaatSayisi);
    if (gun <= 0) gun = 5;  // ayar okunmadıysa savunmacı ön değer
    if (saat <= 0) saat = 8;
    return new KaydirmaliYerlestirici(new YerlesimGunlugu(), gun, saat, iptal);
  }

  /// <summary>
  /// Kalan derslerin blok uzunlukları, büyükten küçüğe (1 dahil).
  /// </summary>
  private static List<int> Turlar()
  {
    // SortedSet removes duplicates: formats 2+2+1 and 3 give {1, 2, 3}, returned as [3, 2, 1]; 1
    // is always added, so there is at least one round.
    var set = new SortedSet<int>();
    foreach (var c in VeriDeposu.Aktif.TumOrtakDersler.Values)
    {
      if (c.OgretmenSayisi == 0) continue;
      if (c.YerlesmisSaat >= c.HaftalikDersSaati) continue;
      var bicim = YerlesmeBicimiYardimcisi.EtkinBicim(c);
      for (int i = 1; i < bicim.Length; i++)
        if (bicim[i] > 0) set.Add(bicim[i]);
    }
    set.Add(1);
    return set.Reverse().ToList();
  }

  /// <summary>
  /// Up to 20 passes with link rising from 1 to 20 as chain depth, so later passes allow deeper
  /// shifting chains; the course list is rebuilt each pass.
  /// </summary>
  private void OgretmeniIsle(int ogretmenNo, int tur,
      KaydirmaliYerlestirici motor, CancellationToken iptal)
  {
    var ogretmen = VeriDeposu.Aktif.OgretmenIle(ogretmenNo);
    if (ogretmen is null) return;

    // Öğretmenin eksik saati yoksa işlenecek bir şey yok.
    if (ogretmen.AlinanDersSaati <= ogretmen.YerlesmisHucreSayisi) return;

    for (int link = 1; link <= 20; link++)
    {
      if (iptal.IsCancellationRequested) return;

      var liste = OrtakDersIslemleri.OgretmeninDersleri(ogretmenNo)
        .Where(c => c.YerlesmisSaat < c.HaftalikDersSaati)
        .OrderByDescending(EnBuyukBlok)
        .ThenByDescending(c => c.HaftalikDersSaati - c.YerlesmisSaat)
        .ThenBy(DersKayitNo)
        .ToList();

      if (liste.Count == 0) return;

      foreach (var c in liste)
      {
        if (iptal.IsCancellationRequested) return;
        OrtakDersiIsle(c, tur, link, motor, iptal);
        BildirIlerleme(ogretmen.No);
      }

      // Stops as soon as the teacher's assigned hours are all placed.
      if (ogretmen.AlinanDersSaati <= ogretmen.YerlesmisHucreSayisi) return;
    }
  }

  private bool OrtakDersiIsle(OrtakDers c, int tur, int link,
      KaydirmaliYerlestirici motor, CancellationToken iptal)
  {
    bool ilerleme = false;
    while (c.YerlesmisSaat < c.HaftalikDersSaati)
    {
      if (iptal.IsCancellationRequested) break;
      int blokSaati = SonrakiBlokUzunlugu(c);
      // A block shorter than the current round is left for a later, smaller round.
      if (blokSaati <= 0 || blokSaati < tur) break;

      motor.Tur = tur;
      motor.ZincirDerinligi = link;
      if (!motor.Yerlestir(c.No, blokSaati)) break;
      ilerleme = true;
      BildirYerlesim(c, blokSaati, iptal);
    }
    return ilerleme;
  }

  /// <summary>
  /// Dersin yerleşme biçimindeki bloklardan, yerleşmiş olanlar düşüldükten sonra
  /// kalan saate sığan en büyüğünü seçer. Biçimin toplamı haftalık saate eşit
  /// değilse tekil (1 saatlik) yerleştirmeye düşer.
  /// </summary>
  internal static int SonrakiBlokUzunlugu(OrtakDers c)
  {
    // Example: 5 weekly hours, format 2+2+1, one 2-hour block placed: kalan = 3, sorted blocks [2,
    // 2, 1] lose one 2 to give [2, 1], and 2 is returned.
    int kalan = c.HaftalikDersSaati - c.YerlesmisSaat;
    if (kalan <= 0) return 0;

    var bicim = YerlesmeBicimiYardimcisi.EtkinBicim(c);
    var bloklar = new List<int>();
    int toplam = 0;
    for (int i = 1; i < bicim.Length; i++)
      if (bicim[i] > 0) { bloklar.Add(bicim[i]); toplam += bicim[i]; }
    // A missing format or one whose sum differs from the weekly hours places one hour at a time.
    if (bloklar.Count == 0 || toplam != c.HaftalikDersSaati) return 1;

    // Yerleşmiş bloklar biçimden düşülür
    bloklar.Sort((a, b) => b.CompareTo(a));
    foreach (var uzunluk in MevcutBloklar(c))
    {
      int k = bloklar.IndexOf(uzunluk);
      // A placed length not in the format removes the first, hence largest, block not longer than
      // it.
      if (k < 0) k = bloklar.FindIndex(p => p <= uzunluk);
      if (k >= 0) bloklar.RemoveAt(k);
    }

    foreach (int b in bloklar)
      if (b <= kalan) return b;
    // Reached when every remaining block is longer than kalan; the leftover hours are then asked
    // for as one block.
    return Math.Max(1, kalan);
  }

  private static IEnumerable<int> MevcutBloklar(OrtakDers c)
    => MevcutBlokKonumlari(c).Select(b => b.Uzunluk);

  /// <summary>
  /// A cell counts as a block start when its start-hour entry is 0 or equals its own hour; a
  /// missing length counts as 1.
  /// </summary>
  private static List<(int G, int S, int Uzunluk)> MevcutBlokKonumlari(OrtakDers c)
  {
    var sonuc = new List<(int G, int S, int Uzunluk)>();
    for (int g = 1; g <= Sabitler.GunSayisi; g++)
      for (int s = 1; s <= Sabitler.SaatSayisi; s++)
      {
        if (!HucreIslemleri.OrtakDersYerlesikMi(c, g, s)) continue;
        int baslangic = c.BlokBaslangicSaatMatrisi[g, s];
        if (baslangic != 0 && baslangic != s) continue;
        int uzunluk = c.BlokUzunlukMatrisi[g, s];
        sonuc.Add((g, s, uzunluk > 0 ? uzunluk : 1));
      }
    return sonuc;
  }

  /// <summary>
  /// Sort key: e.g. format 3+2 for 5 hours gives 3, while a format summing to 4 for 5 hours with 2
  /// placed gives 3 remaining hours.
  /// </summary>
  private static int EnBuyukBlok(OrtakDers c)
  {
    // Biçimin toplamı haftalık saate eşitse en büyük blok, değilse kalan saat
    var bicim = YerlesmeBicimiYardimcisi.EtkinBicim(c);
    int en = 0;
    int toplam = 0;
    for (int i = 1; i < bicim.Length; i++)
    {
      int uzunluk = bicim[i];
      if (uzunluk <= 0) continue;
      toplam += uzunluk;
      if (uzunluk > en) en = uzunluk;
    }
    return en > 0 && toplam == c.HaftalikDersSaati
        ? en : c.HaftalikDersSaati - c.YerlesmisSaat;
  }

  /// <summary>
  /// Courses whose lesson record cannot be found sort last.
  /// </summary>
  private static int DersKayitNo(OrtakDers c)
    => VeriDeposu.Aktif.DersIle(c.DersNo)?.KayitNo ?? int.MaxValue;

  /// <summary>
  /// Yerleşen bloğu bildirir, istenirse adım gecikmesi kadar bekler ve
  /// iş süre sınırını yeniden başlatır.
  /// </summary>
  private void BildirYerlesim(OrtakDers c, int blokSaati, CancellationToken iptal)
  {
    // Silent mode suppresses both this report and the step delay.
    if (_ilerleme is not null && !_sessiz)
    {
      var liste = Istatistik.Hesapla();
      _ilerleme.Report(new(liste.Toplam, liste.Yerlesen, liste.Kalan, c.OgretmenSayisi > 0 ? c.OgretmenNolari[1] : 0, "",
          c.No, blokSaati, 0, _sonAsama));
    }

    int gecikme = AdimGecikmesiMs;
    if (gecikme > 0 && !_sessiz) iptal.WaitHandle.WaitOne(gecikme);
    // Restarts the running time limit after each placement; the catch covers a source that has
    // already been disposed.
    try { _isSuresi?.CancelAfter(IsZamanSiniri); }
    catch (ObjectDisposedException) { }
  }

  /// <summary>
  /// Live counts, no course or block; skipped entirely during silent attempts.
  /// </summary>
  private void BildirIlerleme(int ogretmenNo)
  {
    if (_ilerleme is null || _sessiz) return;
    var liste = Istatistik.Hesapla();
    _ilerleme.Report(new(liste.Toplam, liste.Yerlesen, liste.Kalan, ogretmenNo, "",
        0, 0, 0, _sonAsama));
  }
}
