/*
 * Explains why a course group (OrtakDers) cannot be placed, by testing each day and hour cell
 * against an ordered series of checks and reporting the first one that fails. HucreyiDegerlendir
 * does the per-cell test and uses AyniGuneIkinciBlokMu for the same-day rule. DersRaporu runs it
 * over every active day and hour to build a text grid, a tally of reasons and, when no cell fits,
 * a list of the most frequent blocking groups. TumRapor selects every group with unplaced hours
 * and joins their reports under a summary header. Everything is read from VeriDeposu.Aktif and
 * nothing is modified; day, hour and member indices are 1-based.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AldaTec.Veri.Algoritma
{
    /// <summary>
    /// Bir dersin neden yerleşmediğini açıklar.
    /// </summary>
    public static class YerlesmeAnalizi
    {
        /// <summary>
        /// These values name the reasons HucreyiDegerlendir can return. When several reasons apply
        /// to one cell, the order of checks in that method decides which one is reported, not the
        /// order of this enum.
        /// </summary>
        public enum Sebep
        {
            /// <summary>Bu hücreye bu ders girebilirdi.</summary>
            Uygun,
            /// <summary>Dersin o gün için tanımlı bir saat aralığı yok.</summary>
            GunKapali,
            /// <summary>Dersin o günkü başlama/bitiş aralığının dışı.</summary>
            AralikDisi,
            /// <summary>Öğretmen o saatte kapalı işaretli.</summary>
            OgretmenKapali,
            /// <summary>Öğretmenin hücresi hareketli değil ve oraya bir ortak ders de yerleşmemiş.</summary>
            OgretmenKilitli,
            /// <summary>Öğretmende bir ders dışı görev var.</summary>
            OgretmenDersDisi,
            /// <summary>Sınıfın hücresi hareketli değil ve oraya bir ortak ders de yerleşmemiş.</summary>
            SinifKilitli,
            /// <summary>Derslik kilitli.</summary>
            DerslikKilitli,
            /// <summary>Öğretmen aynı saatte başka bir ortak dersin dersindedir.</summary>
            OgretmenDolu,
            /// <summary>Sınıf aynı saatte başka bir ortak dersin dersindedir.</summary>
            SinifDolu,
            /// <summary>Derslik aynı saatte dolu.</summary>
            DerslikDolu,
            /// <summary>Bu yerleştirme sınıfın günlük ders saati sınırını aşıyor.</summary>
            SinifGunlukMaks,
            /// <summary>Bu yerleştirme öğretmenin günlük ders saati sınırını aşıyor.</summary>
            OgretmenGunlukMaks,
            /// <summary>Aranan blok bu hücreden gün sonuna sığmıyor.</summary>
            BlokSigmiyor,
            /// <summary>Ders bu güne zaten yerleşti ve bloğu alabilecek başka bir gün var.</summary>
            AyniGunIkinciBlok,
        }

        /// <summary>
        /// EngelleyenOrtakDersNo is non-zero only for OgretmenDolu, SinifDolu and DerslikDolu,
        /// where it holds the number of the group occupying the cell. It is 0 for every other
        /// reason.
        /// </summary>
        public readonly record struct HucreSonucu(Sebep Sebep, int EngelleyenOrtakDersNo);

        /// <summary>Okur dostu sebep adı.</summary>
        public static string SebepMetni(Sebep s)
        {
            // Used for the summary lines in DersRaporu. Unknown values fall through to "?".
            switch (s)
            {
                case Sebep.Uygun: return "uygun";
                case Sebep.GunKapali: return "gün kapalı";
                case Sebep.AralikDisi: return "sınıfın ders aralığı dışında";
                case Sebep.OgretmenKapali: return "öğretmenin kapalı saati";
                case Sebep.OgretmenKilitli: return "öğretmenin hücresi kilitli";
                case Sebep.OgretmenDersDisi: return "öğretmende ders dışı görev";
                case Sebep.SinifKilitli: return "sınıfın hücresi kilitli";
                case Sebep.DerslikKilitli: return "derslik kilitli";
                case Sebep.OgretmenDolu: return "öğretmen başka derste";
                case Sebep.SinifDolu: return "sınıf başka derste";
                case Sebep.DerslikDolu: return "derslik dolu";
                case Sebep.SinifGunlukMaks: return "sınıfın günlük saat sınırı";
                case Sebep.OgretmenGunlukMaks: return "öğretmenin günlük saat sınırı";
                case Sebep.BlokSigmiyor: return "blok bu saate sığmıyor";
                case Sebep.AyniGunIkinciBlok: return "ders bu güne zaten yerleşti (yerleşme biçimi ayrı gün ister)";
                default: return "?";
            }
        }

        /// <summary>Bir hücreyi engelleyen ilk nedeni verir.</summary>
        public static HucreSonucu HucreyiDegerlendir(OrtakDers c, int gun, int saat, int blokUzunlugu)
        {
            // The active hour count is capped by the constant limit. For example, a setting of 10
            // with Sabitler.SaatSayisi at 8 gives 8, so the day's end hour is clamped to 8 below.
            int aktifSaat = Math.Min(VeriDeposu.Aktif.Ayarlar.SaatSayisi, Sabitler.SaatSayisi);

            // Gün kapalı mı — dersin o günkü aralığı üzerinden okunuyor
            int aralikBas = c.GunlukIlkSaat[gun];
            int aralikSon = Math.Min(c.GunlukSonSaat[gun], aktifSaat);
            // A non-positive start or end hour in the group's per-day arrays marks the whole day
            // as closed.
            if (aralikBas <= 0 || aralikSon <= 0)
                return new HucreSonucu(Sebep.GunKapali, 0);
            if (saat < aralikBas || saat > aralikSon)
                return new HucreSonucu(Sebep.AralikDisi, 0);

            // Blok bu saatten başlayıp sığar mı
            if (saat + blokUzunlugu - 1 > aralikSon)
                return new HucreSonucu(Sebep.BlokSigmiyor, 0);

            // This runs before any teacher, class or room check. On a day that already holds this
            // group, it therefore hides every other reason whenever another free day could take
            // the block.
            if (AyniGuneIkinciBlokMu(c, blokUzunlugu, gun, aktifSaat))
                return new HucreSonucu(Sebep.AyniGunIkinciBlok, 0);

            // 1) Kalıcı kısıtlar
            for (int i = 0; i < blokUzunlugu; i++)
            {
                // The static pass covers every hour of the block before the dynamic pass starts.
                // So a lock on a later hour of the block outranks a conflict on its first hour.
                int h = saat + i;

                // Member arrays are read from index 1 through the count. Numbers that resolve to
                // no teacher are skipped, not treated as blocking.
                for (int k = 1; k <= c.OgretmenSayisi; k++)
                {
                    Ogretmen ogt = VeriDeposu.Aktif.OgretmenIle(c.OgretmenNolari[k]);
                    if (ogt == null) continue;

                    if (ogt.KapaliMatrisi[gun, h])
                        return new HucreSonucu(Sebep.OgretmenKapali, 0);
                    // A non-movable cell counts as locked only while no group sits in it. A
                    // non-movable occupied cell falls through to the dynamic pass and is reported
                    // as OgretmenDolu along with the blocker's number.
                    if (!ogt.HareketliMatrisi[gun, h] && ogt.OrtakDersNoMatrisi[gun, h] == 0)
                        return new HucreSonucu(Sebep.OgretmenKilitli, 0);
                    if (ogt.DersDisiMatrisi[gun, h] > 0)
                        return new HucreSonucu(Sebep.OgretmenDersDisi, 0);
                }

                for (int k = 1; k <= c.SinifSayisi; k++)
                {
                    Sinif snf = VeriDeposu.Aktif.SinifIle(c.SinifNolari[k]);
                    if (snf != null && !snf.HareketliMatrisi[gun, h] && snf.OrtakDersNoMatrisi[gun, h] == 0)
                        return new HucreSonucu(Sebep.SinifKilitli, 0);
                }

                for (int k = 1; k <= c.DerslikSayisi; k++)
                {
                    Derslik dl = VeriDeposu.Aktif.DerslikIle(c.DerslikNolari[k]);
                    if (dl != null && !dl.HareketliMatrisi[gun, h] && dl.OrtakDersNoMatrisi[gun, h] == 0)
                        return new HucreSonucu(Sebep.DerslikKilitli, 0);
                }
            }

            // 2) Dinamik çakışma
            for (int i = 0; i < blokUzunlugu; i++)
            {
                // Any non-zero group number in a teacher, class or room matrix over the block's
                // hours counts as a conflict. Teachers are tested first, then classes, then rooms.
                int h = saat + i;

                for (int k = 1; k <= c.OgretmenSayisi; k++)
                {
                    Ogretmen ogt = VeriDeposu.Aktif.OgretmenIle(c.OgretmenNolari[k]);
                    if (ogt != null && ogt.OrtakDersNoMatrisi[gun, h] != 0)
                        return new HucreSonucu(Sebep.OgretmenDolu, ogt.OrtakDersNoMatrisi[gun, h]);
                }

                for (int k = 1; k <= c.SinifSayisi; k++)
                {
                    Sinif snf = VeriDeposu.Aktif.SinifIle(c.SinifNolari[k]);
                    if (snf != null && snf.OrtakDersNoMatrisi[gun, h] != 0)
                        return new HucreSonucu(Sebep.SinifDolu, snf.OrtakDersNoMatrisi[gun, h]);
                }

                for (int k = 1; k <= c.DerslikSayisi; k++)
                {
                    Derslik dl = VeriDeposu.Aktif.DerslikIle(c.DerslikNolari[k]);
                    if (dl != null && dl.OrtakDersNoMatrisi[gun, h] != 0)
                        return new HucreSonucu(Sebep.DerslikDolu, dl.OrtakDersNoMatrisi[gun, h]);
                }
            }

            // 3) Öğretmenin günlük ders saati sınırı
            for (int k = 1; k <= c.OgretmenSayisi; k++)
            {
                Ogretmen ogt = VeriDeposu.Aktif.OgretmenIle(c.OgretmenNolari[k]);
                if (ogt == null) continue;
                // A limit of 0 or less means no daily limit. With maks 6, 5 hours already placed
                // that day and a block of 2, 5+2 = 7 > 6 gives OgretmenGunlukMaks.
                int maks = HucreIslemleri.OgretmenGunlukMaks(ogt);
                if (maks > 0 && ogt.GunlukYerlesen[gun] + blokUzunlugu > maks)
                    return new HucreSonucu(Sebep.OgretmenGunlukMaks, 0);
            }

            // Reached only when every earlier check passed for all hours of the block.
            return new HucreSonucu(Sebep.Uygun, 0);
        }

        /// <summary>
        /// Ders bu güne zaten yerleşmiş mi ve bloğu alabilecek, henüz boş
        /// <b>başka bir gün</b> var mı — ikisi de doğruysa bu güne ikinci blok konmaz.
        /// </summary>
        internal static bool AyniGuneIkinciBlokMu(OrtakDers c, int blokUzunlugu, int gun, int aktifSaat)
        {
            // A day where this group has no placed hours is never blocked by this rule.
            if (c.GunlukYerlesen[gun] == 0) return false;   // bu gün henüz boşsa engel yok

            int gunSayisi = Math.Min(VeriDeposu.Aktif.Ayarlar.GunSayisi, Sabitler.GunSayisi);
            // Another day counts as an alternative only if the group has nothing there yet and the
            // day is open. Its span must also be at least the block length; for example, start 2
            // and end 5 gives 4 hours, enough for a block of 2. Teacher and room availability on
            // that day is not considered here.
            for (int diger = 1; diger <= gunSayisi; diger++)
            {
                if (diger == gun) continue;
                if (c.GunlukYerlesen[diger] > 0) continue;
                int bas = c.GunlukIlkSaat[diger];
                int bit = Math.Min(c.GunlukSonSaat[diger], aktifSaat);
                if (bas <= 0 || bit <= 0) continue;
                if (blokUzunlugu <= bit - bas + 1) return true;
            }
            return false;
        }

        /// <summary>
        /// Tek bir ortak dersin tüm hücreleri için nedenleri verir —
        /// &quot;hangi gün/saatlerde neden yok&quot; tek bakışta okunur.
        /// </summary>
        public static string DersRaporu(OrtakDers c)
        {
            var sb = new StringBuilder();
            int gunSayisi = Math.Min(VeriDeposu.Aktif.Ayarlar.GunSayisi, Sabitler.GunSayisi);
            int saatSayisi = Math.Min(VeriDeposu.Aktif.Ayarlar.SaatSayisi, Sabitler.SaatSayisi);
            Ders ders = VeriDeposu.Aktif.DersIle(c.DersNo);
            // Remaining hours are weekly hours minus placed hours, as shown in the DURUM line.
            int kalan = c.HaftalikDersSaati - c.YerlesmisSaat;

            sb.AppendLine($"DERS   : {ders?.Adi ?? "?"}");
            sb.AppendLine($"SINIF  : {Adlar(c.SinifNolari, c.SinifSayisi, n => VeriDeposu.Aktif.SinifIle(n)?.Adi)}");
            sb.AppendLine($"ÖĞRETMEN: {Adlar(c.OgretmenNolari, c.OgretmenSayisi, n => VeriDeposu.Aktif.OgretmenIle(n)?.AdiSoyadi)}");
            sb.AppendLine($"DURUM  : {c.YerlesmisSaat}/{c.HaftalikDersSaati} yerleşti, {kalan} saat eksik");

            // An empty format string is shown as "(tanımsız)".
            string bicim = YerlesmeBicimiYardimcisi.EtkinBicimMetni(c);
            sb.AppendLine($"YERLEŞME BİÇİMİ: {(bicim.Length > 0 ? bicim : "(tanımsız)")}");

            // One block length from OtoDagitim is used for every cell of the grid, so cells are
            // judged for the next block only.
            int blokUzunlugu = OtoDagitim.SonrakiBlokUzunlugu(c);
            sb.AppendLine($"ARANAN BLOK: {blokUzunlugu} saat");
            sb.AppendLine();

            // Hiç öğretmeni yoksa rapor ne olduğunu söyler, gizlemez.
            if (c.OgretmenSayisi == 0)
            {
                sb.AppendLine(">>> BU DERSE ÖĞRETMEN ATANMAMIŞ <<<");
                sb.AppendLine("Otomatik dağıtım dersleri öğretmen üzerinden gezer; öğretmeni");
                sb.AppendLine("olmayan bir ders dağıtıma hiç girmez. 'Öğretmenlere Ders Atanması'");
                sb.AppendLine("ekranından bu derse bir öğretmen atayın.");
                sb.AppendLine();
            }

            // sayac tallies each reason over all cells of the grid. The engelleyen dictionary
            // below counts the cells in which each blocking group number appears.
            var sayac = new Dictionary<Sebep, int>();
            // Engelleyen dersleri gruplamak için ek sayaç — hangi ders kaç hücrede engelliyor
            var engelleyen = new Dictionary<int, int>();
            int uygun = 0;

            string[] gunAdlari = VeriDeposu.Aktif.Ayarlar.GunAdlari;

            for (int gun = 1; gun <= gunSayisi; gun++)
            {
                // Day names are indexed by the 1-based day number. A "Gün n" label is used when
                // the array is too short or the entry is empty.
                string ad = gun < gunAdlari.Length && !string.IsNullOrEmpty(gunAdlari[gun])
                    ? gunAdlari[gun] : $"Gün {gun}";
                // Fixed, left-aligned widths (12 for the day name, 8 per cell) keep the grid
                // aligned in monospaced text.
                sb.Append($"{ad,-12}");

                for (int saat = 1; saat <= saatSayisi; saat++)
                {
                    HucreSonucu sonuc = HucreyiDegerlendir(c, gun, saat, blokUzunlugu);
                    sayac[sonuc.Sebep] = sayac.GetValueOrDefault(sonuc.Sebep) + 1;
                    if (sonuc.Sebep == Sebep.Uygun) uygun++;
                    if (sonuc.EngelleyenOrtakDersNo != 0)
                        engelleyen[sonuc.EngelleyenOrtakDersNo] =
                            engelleyen.GetValueOrDefault(sonuc.EngelleyenOrtakDersNo) + 1;

                    // Cell labels come from Kisaltma; full reason texts appear only in the
                    // summary.
                    sb.Append($"{Kisaltma(sonuc.Sebep),-8}");
                }
                sb.AppendLine();
            }

            sb.AppendLine();
            sb.AppendLine("ÖZET:");
            // Reasons are listed by cell count, most frequent first.
            foreach (var kv in sayac.OrderByDescending(x => x.Value))
                sb.AppendLine($"   {SebepMetni(kv.Key),-32} {kv.Value} hücre");

            sb.AppendLine();
            // A single suitable cell is enough for the "could have been placed" verdict. A group
            // with no teacher gets its own explanation instead.
            if (uygun > 0)
            {
                sb.AppendLine($"SONUÇ: {uygun} uygun hücre var — bu ders yerleşebilirdi.");
                if (c.OgretmenSayisi == 0)
                    sb.AppendLine("Sebep yukarıda: derse öğretmen atanmamış.");
                else
                {
                    sb.AppendLine("'Ders Dağıt' ile yeniden deneyin; hâlâ yerleşmiyorsa");
                    sb.AppendLine("bu bir dağıtım hatasıdır.");
                }
            }
            else
            {
                sb.AppendLine("SONUÇ: Tek bir uygun hücre bile yok. Ders ancak panoda hâlihazırda");
                sb.AppendLine("duran başka dersler kaydırılarak yerleşebilir.");

                // The blocker list appears only when no cell is suitable. It shows up to eight
                // groups by cell count, and skips numbers that no longer resolve to a group, so
                // fewer lines may be printed.
                if (engelleyen.Count > 0)
                {
                    sb.AppendLine();
                    sb.AppendLine("EN ÇOK ENGELLEYEN DERSLER:");
                    foreach (var kv in engelleyen.OrderByDescending(x => x.Value).Take(8))
                    {
                        OrtakDers eg = VeriDeposu.Aktif.OrtakDersIle(kv.Key);
                        if (eg == null) continue;
                        Ders egDers = VeriDeposu.Aktif.DersIle(eg.DersNo);
                        sb.AppendLine($"   {kv.Value,2} saat  {egDers?.Adi ?? "?"}  " +
                            $"[{Adlar(eg.SinifNolari, eg.SinifSayisi, n => VeriDeposu.Aktif.SinifIle(n)?.Adi)}]  " +
                            $"{Adlar(eg.OgretmenNolari, eg.OgretmenSayisi, n => VeriDeposu.Aktif.OgretmenIle(n)?.AdiSoyadi)}");
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Bütün yerleşmemiş dersler için tek seferlik, paylaşılabilir rapor.
        /// </summary>
        public static string TumRapor()
        {
            var sb = new StringBuilder();
            // Selects every group whose placed hours are below its weekly hours.
            var rapora = VeriDeposu.Aktif.OrtakDersListesi
                .Where(c => c.YerlesmisSaat < c.HaftalikDersSaati)
                .ToList();

            // Total missing hours across the selected groups, for example 3 + 2 for two groups
            // missing 3 and 2 hours.
            int topEksik = rapora.Sum(c => c.HaftalikDersSaati - c.YerlesmisSaat);

            sb.AppendLine("YERLEŞMEME NEDENLERİ — GENEL RAPOR");
            sb.AppendLine(new string('=', 70));
            sb.AppendLine($"Yerleşmeyen ders sayısı : {rapora.Count}");
            sb.AppendLine($"Yerleşmeyen toplam saat : {topEksik}");

            // Öğretmeni olmayan dersler dağıtıma hiç girmez; ayrıca listelenir.
            var og = rapora.Where(c => c.OgretmenSayisi == 0).ToList();
            // Groups without a teacher are listed here too, and they still get a full DersRaporu
            // section below.
            if (og.Count > 0)
            {
                sb.AppendLine();
                sb.AppendLine($"ÖĞRETMENİ ATANMAMIŞ DERSLER ({og.Count}) — dağıtıma hiç girmezler:");
                foreach (OrtakDers c in og)
                {
                    Ders d = VeriDeposu.Aktif.DersIle(c.DersNo);
                    sb.AppendLine($"   {d?.Adi ?? "?"}  " +
                        $"[{Adlar(c.SinifNolari, c.SinifSayisi, n => VeriDeposu.Aktif.SinifIle(n)?.Adi)}]  " +
                        $"{c.HaftalikDersSaati - c.YerlesmisSaat} saat");
                }
            }
            sb.AppendLine();
            sb.AppendLine(new string('=', 70));

            // Sections are ordered by the name of each group's first class (index 1). A class
            // number that does not resolve gives "" and sorts first.
            foreach (OrtakDers c in rapora.OrderBy(c =>
                VeriDeposu.Aktif.SinifIle(c.SinifNolari[1])?.Adi ?? ""))
            {
                sb.AppendLine();
                // Each section re-evaluates every cell of the grid, so the cost grows with days ×
                // hours × block length × members for each group.
                sb.AppendLine(DersRaporu(c));
                sb.AppendLine(new string('-', 70));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Labels are at most eight characters so they fit the 8-wide grid column. Only the
        /// suitable cell is in capitals.
        /// </summary>
        private static string Kisaltma(Sebep s)
        {
            switch (s)
            {
                case Sebep.Uygun: return "UYGUN";
                case Sebep.GunKapali: return "gün-kap";
                case Sebep.AralikDisi: return "aralık";
                case Sebep.OgretmenKapali: return "ög-kap";
                case Sebep.OgretmenKilitli: return "ög-kilit";
                case Sebep.OgretmenDersDisi: return "ög-dd";
                case Sebep.SinifKilitli: return "sn-kilit";
                case Sebep.DerslikKilitli: return "dl-kilit";
                case Sebep.OgretmenDolu: return "ög-dolu";
                case Sebep.SinifDolu: return "sn-dolu";
                case Sebep.DerslikDolu: return "dl-dolu";
                case Sebep.SinifGunlukMaks: return "sn-maks";
                case Sebep.OgretmenGunlukMaks: return "ög-maks";
                case Sebep.BlokSigmiyor: return "blok";
                case Sebep.AyniGunIkinciBlok: return "aynı-gün";
                default: return "?";
            }
        }

        /// <summary>
        /// Reads names from index 1 up to sayi, stopping early at the end of the array. Null or
        /// empty names are dropped, and "(yok)" is returned when none remain.
        /// </summary>
        private static string Adlar(int[] nolar, int sayi, Func<int, string> cozucu)
        {
            var liste = new List<string>();
            for (int i = 1; i <= sayi && i < nolar.Length; i++)
            {
                string s = cozucu(nolar[i]);
                if (!string.IsNullOrEmpty(s)) liste.Add(s);
            }
            return liste.Count > 0 ? string.Join(", ", liste) : "(yok)";
        }
    }
}
