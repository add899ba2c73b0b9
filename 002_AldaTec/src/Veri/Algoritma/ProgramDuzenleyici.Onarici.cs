/*
 * Searches for one timetable move that lowers a weighted cost for a single teacher, then applies
 * it. Runs of consecutive hours holding the same joint lesson are read from a day/hour matrix and
 * filtered to movable blocks. Each block is tried as a direct move to every start hour, then as a
 * swap with an equal-length block from its classes' or teachers' timetables. Only if neither gives
 * a positive gain is a chained move tried, which may shift other lessons. Every trial deletes
 * through the shared journal, places via an engine, measures cost and rolls the journal back to
 * its saved position; only the best move is replayed by Uygula.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace AldaTec.Veri.Algoritma
{
    public static partial class ProgramDuzenleyici
    {
        /// <summary>Bir matristeki, ardışık saatlerde süren aynı ortak derslerden oluşan blokları (gün/saat/uzunluk) bulur.</summary>
        private static List<Blok> Bloklar(int[,] ortakDersNoMatrisi, int gunSayisi, int saatSayisi)
        {
            // Days and hours are scanned from 1, and a cell value of 0 means no lesson.
            var donen = new List<Blok>();
            for (int gun = 1; gun <= gunSayisi; gun++)
            {
                int saat = 1;
                while (saat <= saatSayisi)
                {
                    int ortakDersNo = ortakDersNoMatrisi[gun, saat];
                    if (ortakDersNo == 0) { saat++; continue; }

                    // The run grows while the next hour holds the same lesson number; e.g. lesson
                    // 7 at hours 3, 4 and 5 with hour 6 empty yields (7, gun, 3, 3).
                    int uzunluk = 1;
                    while (saat + uzunluk <= saatSayisi && ortakDersNoMatrisi[gun, saat + uzunluk] == ortakDersNo) uzunluk++;
                    donen.Add(new Blok(ortakDersNo, gun, saat, uzunluk));
                    // Jumping past the run puts each filled cell in exactly one block, and the
                    // same lesson after a gap starts a new block.
                    saat += uzunluk;
                }
            }
            return donen;
        }

        /// <summary>Bir programda ardışık saatlerde süren tek bir ders bloğu.</summary>
        private readonly record struct Blok(int OrtakDersNo, int Gun, int Saat, int Uzunluk);

        /// <summary>Bir bloğun hedef gün/saate taşınması; Takas doluysa o blok da eski yere konur, Zincirli ise başka dersler kaydırılabilir.</summary>
        private readonly record struct Hamle(Blok Blok, Blok? Takas, int Gun, int Saat, bool Zincirli = false);

        /// <summary>Bir hamleden etkilenen öğretmen ve sınıflar.</summary>
        private sealed class EtkiKumesi
        {
            /// <summary>
            /// Contains keeps both lists free of duplicates, so a teacher or class shared by
            /// several lessons is costed once in Maliyet.
            /// </summary>
            public List<Ogretmen> Ogretmenler { get; } = new();
            public List<Sinif> Siniflar { get; } = new();

            public void Ekle(OrtakDers c)
            {
                // Teacher and class numbers are read from index 1 up to the count; numbers that do
                // not resolve are skipped.
                for (int i = 1; i <= c.OgretmenSayisi; i++)
                {
                    var t = VeriDeposu.Aktif.OgretmenIle(c.OgretmenNolari[i]);
                    if (t != null && !Ogretmenler.Contains(t)) Ogretmenler.Add(t);
                }
                for (int i = 1; i <= c.SinifSayisi; i++)
                {
                    var sf = VeriDeposu.Aktif.SinifIle(c.SinifNolari[i]);
                    if (sf != null && !Siniflar.Contains(sf)) Siniflar.Add(sf);
                }
            }
        }

        /// <summary>Tek bir öğretmen için en iyi hamleyi arayıp uygulayan yardımcı; denemeler günlük üzerinden geri alınır.</summary>
        private sealed class Onarici
        {
            private readonly Agirlik _ag;
            private readonly CancellationToken _iptal;
            /// <summary>
            /// Active day and hour counts are read once at construction and reused for every
            /// search.
            /// </summary>
            private readonly int _aktifGun;
            private readonly int _aktifSaat;
            private readonly KaydirmaliYerlestirici _motor;
            /// <summary>
            /// Depth and trial budget are handed to each chained engine that ZincirMotoru creates.
            /// </summary>
            private const int ZincirDerinligi = 3;
            private const int ZincirButcesi = 400;
            /// <summary>
            /// One journal is shared by _motor and every chained engine, so rolling back to a saved
            /// Konum undoes placements made by either.
            /// </summary>
            private readonly YerlesimGunlugu _gunluk = new();

            public Onarici(Agirlik ag, CancellationToken iptal)
            {
                _ag = ag;
                _iptal = iptal;
                _aktifGun = AktifGun();
                _aktifSaat = AktifSaat();
                // Doğrudan taşıma ve takas denemeleri için zincirsiz motor.
                _motor = new KaydirmaliYerlestirici(_gunluk, _aktifGun, _aktifSaat, iptal) { Tur = 1, ZincirDerinligi = 1 };
            }

            /// <summary>
            /// Öğretmenin taşınabilir blokları için en çok kazanç getiren hamleyi bulup uygular; uygulanan hamlenin
            /// metnini, uygun hamle yoksa null döner.
            /// </summary>
            public string EnIyiHamleyiUygula(Ogretmen t)
            {
                // Starting the best gain at 0 means only strictly cost-reducing moves are kept; a
                // move that leaves cost unchanged is never applied.
                Hamle? enIyi = null;
                int enIyiKazanc = 0;

                var bloklar = new List<Blok>();
                // Immovable blocks are dropped up front, so direct, swap and chained searches all
                // work from the same list.
                foreach (var b in Bloklar(t.OrtakDersNoMatrisi, _aktifGun, _aktifSaat))
                {
                    var od = VeriDeposu.Aktif.OrtakDersIle(b.OrtakDersNo);
                    if (od != null && HucreIslemleri.Hareketli(b.Gun, b.Saat, b.Uzunluk, od))
                        bloklar.Add(b);
                }

                foreach (var b in bloklar)
                {
                    // Cancellation only stops the scan; a move already found is still applied
                    // below.
                    if (_iptal.IsCancellationRequested) break;
                    var od = VeriDeposu.Aktif.OrtakDersIle(b.OrtakDersNo);
                    if (od == null) continue;

                    // Both searches update the same best pair, so a swap replaces a direct move
                    // only with a strictly larger gain.
                    DogrudanTasimalariDene(b, od, ref enIyi, ref enIyiKazanc);
                    TakaslariDene(b, od, ref enIyi, ref enIyiKazanc);
                }

                // Kazançlı bir doğrudan taşıma ya da takas yoksa diğer dersleri kaydıran zincirli hamleler denenir.
                if (enIyi == null)
                    ZincirliHamleleriDene(t, bloklar, ref enIyi, ref enIyiKazanc);

                return enIyi != null ? Uygula(enIyi.Value) : null;
            }

            /// <summary>
            /// Cost covers only this lesson's teachers and classes and is measured once, because
            /// each trial is rolled back before the next.
            /// </summary>
            private void DogrudanTasimalariDene(Blok b, OrtakDers od, ref Hamle? enIyi, ref int enIyiKazanc)
            {
                var kume = new EtkiKumesi();
                kume.Ekle(od);
                int maliyetOnce = Maliyet(kume);

                for (int g = 1; g <= _aktifGun; g++)
                {
                    if (_iptal.IsCancellationRequested) return;
                    // The start hour keeps the block inside the day; with 8 hours and length 2, s
                    // runs 1 to 7.
                    for (int s = 1; s + b.Uzunluk - 1 <= _aktifSaat; s++)
                    {
                        // Only the block's own start is skipped; overlapping starts on the same
                        // day are still tried.
                        if (g == b.Gun && s == b.Saat) continue;
                        int noktaBaslangic = _gunluk.Konum;
                        _gunluk.Sil(b.OrtakDersNo, b.Uzunluk, b.Gun, b.Saat);
                        // A failed placement scores int.MinValue, so it can never beat a best gain
                        // of 0 or more; e.g. cost 120 before and 90 after gives gain 30.
                        int gain = _motor.HedefeYerlestir(b.OrtakDersNo, b.Uzunluk, g, s, zincirli: false)
                            ? maliyetOnce - Maliyet(kume)
                            : int.MinValue;
                        // Rolling back before the comparison makes every trial start from the
                        // original timetable.
                        _gunluk.GeriAl(noktaBaslangic);
                        if (gain > enIyiKazanc) { enIyiKazanc = gain; enIyi = new Hamle(b, null, g, s); }
                    }
                }
            }

            /// <summary>
            /// Bloğu, aynı sınıfların ya da öğretmenlerin programındaki eşit uzunlukta başka bir hareketli blokla yer
            /// değiştirmeyi dener ve en çok maliyet düşüren takası seçer.
            /// </summary>
            private void TakaslariDene(Blok a, OrtakDers ca, ref Hamle? enIyi, ref int enIyiKazanc)
            {
                foreach (var c in TakasAdaylari(ca, a))
                {
                    if (_iptal.IsCancellationRequested) return;
                    // Only equal lengths are swapped, so each block fits exactly into the slot the
                    // other frees.
                    if (c.Uzunluk != a.Uzunluk) continue;

                    var od = VeriDeposu.Aktif.OrtakDersIle(c.OrtakDersNo);
                    if (od == null || !HucreIslemleri.Hareketli(c.Gun, c.Saat, c.Uzunluk, od)) continue;

                    // Both lessons' teachers and classes enter the cost, since both blocks move.
                    var kume = new EtkiKumesi();
                    kume.Ekle(ca);
                    kume.Ekle(od);
                    int maliyetOnce = Maliyet(kume);

                    int noktaBaslangic = _gunluk.Konum;
                    // Both blocks are removed before either is placed, so each can land in the
                    // slot the other vacated.
                    _gunluk.Sil(a.OrtakDersNo, a.Uzunluk, a.Gun, a.Saat);
                    _gunluk.Sil(c.OrtakDersNo, c.Uzunluk, c.Gun, c.Saat);
                    // If the first placement fails, && skips the second and the swap scores
                    // int.MinValue.
                    int kazanc = _motor.HedefeYerlestir(a.OrtakDersNo, a.Uzunluk, c.Gun, c.Saat, zincirli: false) &&
                                                 _motor.HedefeYerlestir(c.OrtakDersNo, c.Uzunluk, a.Gun, a.Saat, zincirli: false)
                        ? maliyetOnce - Maliyet(kume)
                        : int.MinValue;
                    _gunluk.GeriAl(noktaBaslangic);

                    // The recorded target is the partner's start; Uygula sends the partner to a's
                    // old start.
                    if (kazanc > enIyiKazanc) { enIyiKazanc = kazanc; enIyi = new Hamle(a, c, c.Gun, c.Saat); }
                }
            }

            /// <summary>
            /// Bloğu öğretmenin boşluk bırakan saatlerine, gerekirse başka dersleri kaydırarak taşımayı dener; maliyet,
            /// zincirde etkilenen tüm derslerin öğretmen ve sınıfları üzerinden ölçülür.
            /// </summary>
            private void ZincirliHamleleriDene(Ogretmen t, List<Blok> bloklar, ref Hamle? enIyi, ref int enIyiKazanc)
            {
                // Targets are only empty gap hours next to the teacher's lessons; with none, no
                // chained move is tried.
                var hedefler = IlgincHedefler(t);
                if (hedefler.Count == 0) return;

                foreach (var a in bloklar)
                {
                    if (_iptal.IsCancellationRequested) return;
                    foreach (var (g, s) in hedefler)
                    {
                        // Same-day starts whose hours overlap the block are skipped; a block at 3
                        // with length 2 covers 3–4, so s = 2 is skipped and s = 5 is tried.
                        if (g == a.Gun && s < a.Saat + a.Uzunluk && a.Saat < s + a.Uzunluk) continue; // kendi saatleriyle çakışan
                        if (s + a.Uzunluk - 1 > _aktifSaat) continue;

                        // Öğretmenin kendi puanını düşürmeyecek hedefler pahalı zincir denemesinden önce elenir.
                        if (!OgretmenIcinUmutVarMi(t, a, g, s)) continue;

                        // The first run only finds which lessons the chain touches, and is then
                        // rolled back so the before-cost can be measured on the original
                        // timetable.
                        int noktaBaslangic = _gunluk.Konum;
                        _gunluk.Sil(a.OrtakDersNo, a.Uzunluk, a.Gun, a.Saat);
                        bool basarili = ZincirMotoru().HedefeYerlestir(a.OrtakDersNo, a.Uzunluk, g, s, true);
                        var etkilenenler = basarili
                            ? _gunluk.EtkilenenDersler(noktaBaslangic).Distinct().ToList()
                            : new List<int>();
                        _gunluk.GeriAl(noktaBaslangic);

                        if (!basarili) continue;

                        var kume = new EtkiKumesi();
                        foreach (var n in etkilenenler)
                        {
                            var od = VeriDeposu.Aktif.OrtakDersIle(n);
                            if (od != null) kume.Ekle(od);
                        }
                        int maliyetOnce = Maliyet(kume);

                        // The same chained placement is repeated on a fresh engine, and its own
                        // success flag decides the gain.
                        _gunluk.Sil(a.OrtakDersNo, a.Uzunluk, a.Gun, a.Saat);
                        bool basarili2 = ZincirMotoru().HedefeYerlestir(a.OrtakDersNo, a.Uzunluk, g, s, true);
                        int kazanc = basarili2
                            ? maliyetOnce - Maliyet(kume)
                            : int.MinValue;
                        _gunluk.GeriAl(noktaBaslangic);

                        // Zincirli is set so Uygula replays this move with a chained engine.
                        if (kazanc > enIyiKazanc) { enIyiKazanc = kazanc; enIyi = new Hamle(a, null, g, s, true); }
                    }
                }
            }

            /// <summary>
            /// Blok yalnızca öğretmenin matrisinde hedef saate geçici olarak konduğunda öğretmenin puanının düşüp
            /// düşmediği; matris denemeden sonra eski haline getirilir.
            /// </summary>
            private bool OgretmenIcinUmutVarMi(Ogretmen t, Blok a, int gun, int saat)
            {
                // Uses the same teacher terms as Maliyet, without classes or other lessons, as a
                // cheap filter.
                int Puan() => _ag.OgretmenBosluk * BoslukSaati(t) + _ag.TekDersGunu * TekDersGunuSayisi(t);
                int oncesi = Puan();

                // Source cells are saved and cleared before the target cells are written, and the
                // target's prior values are kept for restoring.
                var oluyor = new int[a.Uzunluk];
                var hedefi = new int[a.Uzunluk];
                for (int i = 0; i < a.Uzunluk; i++)
                {
                    oluyor[i] = t.OrtakDersNoMatrisi[a.Gun, a.Saat + i];
                    t.OrtakDersNoMatrisi[a.Gun, a.Saat + i] = 0;
                }
                for (int i = 0; i < a.Uzunluk; i++)
                {
                    hedefi[i] = t.OrtakDersNoMatrisi[gun, saat + i];
                    t.OrtakDersNoMatrisi[gun, saat + i] = a.OrtakDersNo;
                }

                int sonrasi = Puan();

                // Cells are restored in reverse order of writing, leaving the matrix exactly as it
                // was.
                for (int i = 0; i < a.Uzunluk; i++) t.OrtakDersNoMatrisi[gun, saat + i] = hedefi[i];
                for (int i = 0; i < a.Uzunluk; i++) t.OrtakDersNoMatrisi[a.Gun, a.Saat + i] = oluyor[i];

                // The score must strictly fall; an unchanged score is not worth a chained attempt.
                return sonrasi < oncesi;
            }

            /// <summary>Öğretmenin ders olan günlerinde, bir dersin hemen önünde ya da ardında kalan boş saatleri toplar.</summary>
            private List<(int Gun, int Saat)> IlgincHedefler(Ogretmen t)
            {
                var donen = new List<(int, int)>();
                for (int g = 1; g <= _aktifGun; g++)
                {
                    bool zatenDersVar = false;
                    // The scan stops at the first lesson; days with no lessons give no targets.
                    for (int s = 1; s <= _aktifSaat && !zatenDersVar; s++) zatenDersVar = t.OrtakDersNoMatrisi[g, s] != 0;
                    if (!zatenDersVar) continue;

                    for (int s = 1; s <= _aktifSaat; s++)
                    {
                        // A target must be empty, count as a gap for this teacher and hold no
                        // non-lesson activity.
                        if (t.OrtakDersNoMatrisi[g, s] != 0) continue;
                        if (!BosSayilirMi(t, g, s)) continue;
                        if (t.DersDisiMatrisi[g, s] > 0) continue;

                        // An hour qualifies only beside a lesson; with lessons at 2 and 3, an
                        // empty hour 4 qualifies but an isolated empty hour 6 does not.
                        bool oncekiDolu = s > 1 && t.OrtakDersNoMatrisi[g, s - 1] != 0;
                        bool sonrakiDolu = s < _aktifSaat && t.OrtakDersNoMatrisi[g, s + 1] != 0;
                        if (oncekiDolu || sonrakiDolu) donen.Add((g, s));
                    }
                }
                return donen;
            }

            /// <summary>
            /// A new engine is built per call, with the chain depth and trial budget, on the shared
            /// journal.
            /// </summary>
            private KaydirmaliYerlestirici ZincirMotoru() =>
                new KaydirmaliYerlestirici(_gunluk, _aktifGun, _aktifSaat, _iptal) { Tur = 1, ZincirDerinligi = ZincirDerinligi, DenemeButcesi = ZincirButcesi };

            /// <summary>Dersin sınıflarının ve öğretmenlerinin programlarındaki, bloğun kendisi dışındaki farklı blokları takas adayı olarak toplar.</summary>
            private List<Blok> TakasAdaylari(OrtakDers ca, Blok a)
            {
                var adaylar = new List<Blok>();
                void Topla(int[,] matris)
                {
                    foreach (var b in Bloklar(matris, _aktifGun, _aktifSaat))
                    {
                        // The block itself is excluded, identified by lesson number, day and start
                        // hour.
                        if (b.OrtakDersNo == a.OrtakDersNo && b.Gun == a.Gun && b.Saat == a.Saat) continue;
                        // One block can appear in several timetables, for example a class's and a
                        // teacher's, so it is added only once.
                        if (!adaylar.Any(x => x.OrtakDersNo == b.OrtakDersNo && x.Gun == b.Gun && x.Saat == b.Saat)) adaylar.Add(b);
                    }
                }

                for (int i = 1; i <= ca.SinifSayisi; i++)
                {
                    var sf = VeriDeposu.Aktif.SinifIle(ca.SinifNolari[i]);
                    if (sf != null) Topla(sf.OrtakDersNoMatrisi);
                }
                for (int i = 1; i <= ca.OgretmenSayisi; i++)
                {
                    var t = VeriDeposu.Aktif.OgretmenIle(ca.OgretmenNolari[i]);
                    if (t != null) Topla(t.OrtakDersNoMatrisi);
                }
                return adaylar;
            }

            /// <summary>
            /// Repeats the chosen trial without a rollback, so on success the change remains in the
            /// timetable.
            /// </summary>
            private string Uygula(Hamle h)
            {
                var a = h.Blok;
                int noktaBaslangic = _gunluk.Konum;
                _gunluk.Sil(a.OrtakDersNo, a.Uzunluk, a.Gun, a.Saat);
                // The partner is removed too before placing, as in the swap trial.
                if (h.Takas.HasValue)
                {
                    var c = h.Takas.Value;
                    _gunluk.Sil(c.OrtakDersNo, c.Uzunluk, c.Gun, c.Saat);
                }

                bool basarili = h.Zincirli
                    ? ZincirMotoru().HedefeYerlestir(a.OrtakDersNo, a.Uzunluk, h.Gun, h.Saat, true)
                    : _motor.HedefeYerlestir(a.OrtakDersNo, a.Uzunluk, h.Gun, h.Saat, false);
                if (basarili && h.Takas.HasValue)
                {
                    var c = h.Takas.Value;
                    // The partner goes to a's old start, and only if a's own placement succeeded.
                    basarili = _motor.HedefeYerlestir(c.OrtakDersNo, c.Uzunluk, a.Gun, a.Saat, false);
                }

                if (!basarili)
                {
                    // On any failure the journal is rolled back to its saved position, leaving the
                    // timetable unchanged, and null is returned.
                    _gunluk.GeriAl(noktaBaslangic);
                    return null;
                }

                return HamleMetni(h);
            }

            private string HamleMetni(Hamle h)
            {
                var a = h.Blok;
                string dersAdi = DersAdi(a.OrtakDersNo);
                string eski = $"{GunAdi(a.Gun)} {a.Saat}. saat";
                string yeni = $"{GunAdi(h.Gun)} {h.Saat}. saat";
                // A direct move reads like "Lesson: day 3. saat → day 2. saat"; chained moves add
                // a note that other lessons were shifted.
                if (!h.Takas.HasValue) return h.Zincirli ? $"{dersAdi}: {eski} → {yeni} (diğer dersler kaydırıldı)" : $"{dersAdi}: {eski} → {yeni}";
                var c = h.Takas.Value;
                return $"{dersAdi} ({eski}) ↔ {DersAdi(c.OrtakDersNo)} ({GunAdi(c.Gun)} {c.Saat}. saat)";
            }

            /// <summary>
            /// Weighted sum over the set; with weights 10, 30, 40, a teacher with 2 gaps and 1
            /// single-lesson day plus a class with 1 gap costs 10·2 + 40·1 + 30·1 = 90.
            /// </summary>
            private int Maliyet(EtkiKumesi kume)
            {
                int toplam = 0;
                foreach (var t in kume.Ogretmenler)
                    toplam += _ag.OgretmenBosluk * BoslukSaati(t) + _ag.TekDersGunu * TekDersGunuSayisi(t);
                foreach (var sf in kume.Siniflar)
                    toplam += _ag.SinifBosluk * BoslukSaati(sf);
                return toplam;
            }
        }
    }
}
