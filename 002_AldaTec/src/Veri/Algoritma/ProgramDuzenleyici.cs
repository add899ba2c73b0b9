using System;
using System.Collections.Generic;
using System.Linq;

namespace AldaTec.Veri.Algoritma
{
    /// <summary>
    /// Kurulmuş bir programı onaran düzenleyici: fazla boş saati olan ya da bir gününü tek ders saatiyle geçiren
    /// öğretmenlerin kusurlarını, dersleri taşıyarak ya da takas ederek azaltır. Her hamle, etkilediği öğretmen ve
    /// sınıfların toplam maliyetine göre seçilir. İşlem sonunda yerleşim sayaçları yeniden kurulur.
    /// </summary>
    public static partial class ProgramDuzenleyici
    {
        /// <summary>Bir programı üzerinden geçirme (tur) sayısının üst sınırı.</summary>
        private const int EnCokTur = 30;

        /// <summary>Uygulanan hamle sayısının üst sınırı.</summary>
        private const int EnCokHamle = 5000;

        /// <summary>
        /// Bir öğretmenin ölçütü iyileşmeden üst üste en çok kaç hamle yapılacağı; bloktan bloğa sonsuz zıplamayı önler.
        /// </summary>
        private const int BosaHamleSiniri = 3;

        /// <summary>
        /// Bir öğretmenin o anki programındaki boş saat sayısı; yalnızca kapalı olmayan ve hareketli sayılan saatler boşluk sayılır.
        /// </summary>
        public static int BoslukSaati(Ogretmen t)
        {
            // Day and period indexes start at 1, so matrices are read at [1..gunSayisi,
            // 1..saatSayisi] and index 0 is never used.
            int gunSayisi = AktifGun();
            int saatSayisi = AktifSaat();
            int toplam = 0;
            for (int gun = 1; gun <= gunSayisi; gun++)
            {
                // Gaps count only between two busy periods: free periods before the first lesson
                // or after the last never reach the total. Busy at 1, 4 and 6 with 2, 3 and 5
                // countable gives 2 + 1 = 3.
                int aci = 0;
                bool dersVar = false;
                for (int saat = 1; saat <= saatSayisi; saat++)
                {
                    bool dolu = DoluMu(t, gun, saat);
                    if (dolu)
                    {
                        // The run of countable free periods is added only when a later busy period
                        // closes it, so a trailing run is dropped.
                        if (dersVar) toplam += aci;
                        dersVar = true;
                        aci = 0;
                    }
                    else if (dersVar && BosSayilirMi(t, gun, saat)) aci++;
                }
            }
            return toplam;
        }

        /// <summary>Bir öğretmenin yalnızca tek ders saati olan gün sayısı.</summary>
        public static int TekDersGunuSayisi(Ogretmen t)
        {
            // Unlike the gap count, only lessons are counted here, so a day with one lesson and
            // other non-lesson activities still counts as a single-lesson day.
            int gunSayisi = AktifGun();
            int saatSayisi = AktifSaat();
            int sayi = 0;
            for (int gun = 1; gun <= gunSayisi; gun++)
            {
                int ders = 0;
                for (int saat = 1; saat <= saatSayisi; saat++)
                    if (t.OrtakDersNoMatrisi[gun, saat] != 0) ders++;
                if (ders == 1) sayi++;
            }
            return sayi;
        }

        /// <summary>
        /// Bir sınıfın o anki programındaki boş saat sayısı; yalnızca kapalı olmayan ve hareketli sayılan saatler boşluk sayılır.
        /// </summary>
        public static int BoslukSaati(Sinif sf)
        {
            int gunSayisi = AktifGun();
            int saatSayisi = AktifSaat();
            int toplam = 0;
            for (int gun = 1; gun <= gunSayisi; gun++)
            {
                int aci = 0;
                bool dersVar = false;
                for (int saat = 1; saat <= saatSayisi; saat++)
                {
                    // A class is busy with a lesson or a non-lesson activity, the same rule DoluMu
                    // applies to teachers.
                    bool dolu = sf.OrtakDersNoMatrisi[gun, saat] != 0 || sf.DersDisiMatrisi[gun, saat] > 0;
                    if (dolu)
                    {
                        if (dersVar) toplam += aci;
                        dersVar = true;
                        aci = 0;
                    }
                    else if (dersVar && !sf.KapaliMatrisi[gun, saat] && sf.HareketliMatrisi[gun, saat]) aci++;
                }
            }
            return toplam;
        }

        /// <summary>Bir öğretmenin bu saatte dolu sayılıp sayılmadığı (ders ya da ders dışı etkinlik).</summary>
        private static bool DoluMu(Ogretmen t, int gun, int saat)
            => t.OrtakDersNoMatrisi[gun, saat] != 0 || t.DersDisiMatrisi[gun, saat] > 0;

        /// <summary>Bu saatin öğretmen için boşluk sayılıp sayılmadığı: kapalı değil ve hareketli.</summary>
        private static bool BosSayilirMi(Ogretmen t, int gun, int saat)
            => !t.KapaliMatrisi[gun, saat] && t.HareketliMatrisi[gun, saat];

        /// <summary>Öğretmenlerin o anki boş saat ve tek ders günü sayıları.</summary>
        public static List<(Ogretmen Ogretmen, int BosSaat, int TekDersGunu)> Durum(int ogretmenNo = 0)
            => Ogretmenler(ogretmenNo)
                .Select(t => (t, BoslukSaati(t), TekDersGunuSayisi(t)))
                .ToList();

        /// <summary>
        /// Her öğretmenin boş saat sayısını hedefMaksBosluk'un üstüne çıkmayacak şekilde azaltmaya çalışır.
        /// ogretmenNo &gt; 0 ise yalnızca o öğretmen ele alınır; ogretmenNo = 0 ise yerleşmiş dersi olan
        /// tüm öğretmenler.
        /// </summary>
        public static Sonuc BosluklariAzalt(int hedefMaksBosluk, int ogretmenNo = 0, IProgress<string> ilerleme = null, System.Threading.CancellationToken iptal = default)
        {
            // A negative target is clamped to 0, which then means any gap at all marks the teacher
            // as defective.
            int hedef = Math.Max(0, hedefMaksBosluk);
            return Calistir(Agirlik.BoslukOnarimi, t => BoslukSaati(t) > hedef, BoslukSaati, ogretmenNo, ilerleme, iptal);
        }

        /// <summary>
        /// Her öğretmenin yalnızca tek ders saati olan gün sayısını azaltmaya çalışır.
        /// ogretmenNo &gt; 0 ise yalnızca o öğretmen ele alınır; ogretmenNo = 0 ise yerleşmiş dersi olan
        /// tüm öğretmenler.
        /// </summary>
        public static Sonuc TekDersleriDuzelt(int ogretmenNo = 0, IProgress<string> ilerleme = null, System.Threading.CancellationToken iptal = default)
            => Calistir(Agirlik.TekDersOnarimi, t => TekDersGunuSayisi(t) > 0, TekDersGunuSayisi, ogretmenNo, ilerleme, iptal);

        /// <summary>
        /// Yukarıdaki iki girişin ikisinin de paylaştığı kusur hesabı ve iyileştirme döngüsü.
        /// </summary>
        /// <param name="kusurluMu">Bu öğretmenin o yöndeki sorunu var mı.</param>
        /// <param name="olcut">Kusurlu öğretmenleri sıralamaya ve ilerlemeyi ölçmeye yarayan puan.</param>
        private static Sonuc Calistir(Agirlik ag, Func<Ogretmen, bool> kusurluMu, Func<Ogretmen, int> olcut, int ogretmenNo, IProgress<string> ilerleme, System.Threading.CancellationToken iptal)
        {
            // Pre-placement state is rebuilt before any cost or move is measured, so each run
            // starts from current data.
            HucreIslemleri.DagitimOncesiHesapla();

            var ogretmenler = Ogretmenler(ogretmenNo);
            var sonuc = new Sonuc
            {
                OncekiBosluk = ogretmenler.Sum(BoslukSaati),
                OncekiTekDersGunu = ogretmenler.Sum(TekDersGunuSayisi)
            };

            var onarici = new Onarici(ag, iptal);
            for (int tur = 1; tur <= EnCokTur; tur++)
            {
                sonuc.Tur = tur;
                bool hareketVar = false;

                // Each round re-selects defective teachers and puts the worst first, because moves
                // made for one teacher can change another's score.
                var kusurlular = ogretmenler.Where(kusurluMu)
                    .OrderByDescending(olcut)
                    .ToList();
                if (kusurlular.Count == 0) break;

                foreach (var t in kusurlular)
                {
                    // Cancellation and the move cap are checked in both loops so neither a long
                    // teacher list nor one teacher's inner loop can overrun them.
                    if (iptal.IsCancellationRequested) { sonuc.Iptal = true; break; }
                    if (sonuc.Tasima >= EnCokHamle) break;

                    int aciklama = 0;
                    // A teacher gets at most BosaHamleSiniri + 1 moves in a row without
                    // improvement; with the limit of 3 the fourth such move ends that teacher's
                    // turn.
                    while (kusurluMu(t) && aciklama <= BosaHamleSiniri)
                    {
                        if (iptal.IsCancellationRequested) { sonuc.Iptal = true; break; }
                        if (sonuc.Tasima >= EnCokHamle) break;

                        int oncekiKusur = olcut(t);
                        var h = onarici.EnIyiHamleyiUygula(t);
                        // A null result means nothing was applied: either no move had a positive
                        // gain or the chosen move failed when applied.
                        if (h == null) break;

                        sonuc.Tasima++;
                        string satir = t.AdiSoyadi + " — " + h;
                        sonuc.Gunluk.Add(satir);
                        ilerleme?.Report(satir);
                        hareketVar = true;

                        // Ölçüt iyileştiyse sayaç sıfırlanır; iyileşmeden üst üste yapılan hamleler sınırlanır.
                        aciklama = olcut(t) < oncekiKusur ? 0 : aciklama + 1;
                    }
                    if (sonuc.Iptal) break;
                }

                // Rounds stop once a full pass changes nothing, because a further pass would see
                // the same state.
                if (!hareketVar || sonuc.Iptal || sonuc.Tasima >= EnCokHamle) break;
            }

            sonuc.SonrakiBosluk = ogretmenler.Sum(BoslukSaati);
            sonuc.SonrakiTekDersGunu = ogretmenler.Sum(TekDersGunuSayisi);
            // KalanKusurlu counts by the criterion of this run only, so HedefeUlasildi reports
            // only that criterion.
            sonuc.KalanKusurlu = ogretmenler.Count(kusurluMu);

            // Tüm hamleler matrisler üzerinde yapıldı; sayaçları tek seferde yeniden kur.
            HucreIslemleri.YerlesimSayaclariniYenidenHesapla();
            return sonuc;
        }

        private static List<Ogretmen> Ogretmenler(int ogretmenNo)
        {
            // One teacher is taken even with no placed cells; an unknown number gives an empty
            // list and the run changes nothing.
            if (ogretmenNo > 0)
            {
                var t = VeriDeposu.Aktif.OgretmenIle(ogretmenNo);
                return t != null ? new List<Ogretmen> { t } : new List<Ogretmen>();
            }

            // With no number, teachers with no placed cells are left out, as they have nothing to
            // move.
            return VeriDeposu.Aktif.OgretmenListesi.Where(t => t.YerlesmisHucreSayisi > 0).ToList();
        }

        private static int AktifGun()
        {
            // Days are capped at 7 and a zero or negative setting falls back to 5.
            int n = Math.Min(VeriDeposu.Aktif.Ayarlar.GunSayisi, Sabitler.GunSayisi);
            return n <= 0 ? 5 : n;
        }

        private static int AktifSaat()
        {
            // Periods are capped at 18 and a zero or negative setting falls back to 8.
            int n = Math.Min(VeriDeposu.Aktif.Ayarlar.SaatSayisi, Sabitler.SaatSayisi);
            return n <= 0 ? 8 : n;
        }

        private static string DersAdi(int ortakDersNo)
        {
            var od = VeriDeposu.Aktif.OrtakDersIle(ortakDersNo);
            return od != null ? YerlesimKurtarma.Ad(od) : "?";
        }

        public static string GunAdi(int gun)
        {
            var adlar = VeriDeposu.Aktif.Ayarlar.GunAdlari;
            // A configured name wins; a missing or empty entry falls back to the built-in name,
            // and days past 7 get a numbered label.
            if (gun < adlar.Length && !string.IsNullOrEmpty(adlar[gun])) return adlar[gun];
            return gun switch { 1 => "Pazartesi", 2 => "Salı", 3 => "Çarşamba",
                4 => "Perşembe", 5 => "Cuma", 6 => "Cumartesi", 7 => "Pazar", _ => $"{gun}. gün" };
        }

        /// <summary>Bir hamlenin maliyet hesabındaki göreli katsayılar.</summary>
        public sealed class Agirlik
        {
            public int OgretmenBosluk { get; init; } = 10;
            public int SinifBosluk { get; init; } = 30;
            public int TekDersGunu { get; init; } = 5;
            /// <summary>
            /// Both presets weigh a class gap three times a teacher gap, so a move that leaves a
            /// class gap only pays off by removing several teacher gaps.
            /// </summary>
            public static readonly Agirlik BoslukOnarimi = new() { OgretmenBosluk = 10, SinifBosluk = 30, TekDersGunu = 40 };
            public static readonly Agirlik TekDersOnarimi = new() { OgretmenBosluk = 15, SinifBosluk = 30, TekDersGunu = 45 };
        }

        public sealed class Sonuc
        {
            public List<string> Gunluk { get; } = new();
            public int Tasima { get; set; }
            public int Tur { get; set; }
            public int OncekiBosluk { get; set; }
            public int SonrakiBosluk { get; set; }
            public int OncekiTekDersGunu { get; set; }
            public int SonrakiTekDersGunu { get; set; }
            public int KalanKusurlu { get; set; }
            public bool Iptal { get; set; }
            public bool HedefeUlasildi => KalanKusurlu == 0;
        }
    }
}
