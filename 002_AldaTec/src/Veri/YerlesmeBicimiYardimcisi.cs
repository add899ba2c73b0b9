namespace AldaTec.Veri
{
    using AldaTec.Veri.OrtakSinav;
    /// <summary>
    /// Yerleşme şekli ortak derslerin kendi alanında tutuluyor. Ortak dersin biçimi
    /// haftalık saatle tutmuyorsa dersin kendi biçimi okunur.
    /// </summary>
    public static class YerlesmeBicimiYardimcisi
    {
        /// <summary>
        /// Shared instance returned for "no valid pattern"; callers must not write into it, or
        /// every later empty result changes.
        /// </summary>
        private static readonly int[] BosBicim = new int[8];

        /// <summary>
        /// Bir ortak dersin geçerli yerleşme biçimi. Haftalık saati yoksa boş biçim döner;
        /// ortak dersin biçimi saatle tutmuyorsa dersin biçimine düşülür, o da tutmazsa boş biçim döner.
        /// </summary>
        public static int[] EtkinBicim(OrtakDers c)
        {
            if (c == null || c.HaftalikDersSaati <= 0) return BosBicim;
            // A course's own pattern wins only when its day hours add up exactly to the weekly
            // hours; a stale split falls through.
            if (ToplamSaat(c.YerlesmeBicimi) == c.HaftalikDersSaati) return c.YerlesmeBicimi;
            Ders ders = VeriDeposu.Aktif.DersIle(c.DersNo);
            if (ders != null && ToplamSaat(ders.YerlesmeBicimi) == c.HaftalikDersSaati) return ders.YerlesmeBicimi;
            return BosBicim;
        }

        public static string EtkinBicimMetni(OrtakDers c) => MetneCevir(EtkinBicim(c));

        public static int[] ParseEt(string metin)
        {
            // Index 0 is unused; slots 1..7 hold the hours for each split, so the array is 8 long.
            int[] bicim = new int[8];
            if (string.IsNullOrWhiteSpace(metin)) return bicim;

            int i = 1;
            foreach (string parca in metin.Split('+', StringSplitOptions.RemoveEmptyEntries))
            {
                // Parts past the seventh are dropped; a non-numeric part leaves its slot at 0 but
                // still uses it up, so "2+x+1" gives 2, 0, 1.
                if (i > 7) break;
                if (int.TryParse(parca.Trim(), out int saat)) bicim[i] = saat;
                i++;
            }
            return bicim;
        }

        public static string MetneCevir(int[] bicim)
        {
            if (bicim == null || bicim.Length == 0) return "";
            var parcalar = new List<string>();
            // Zero slots are skipped, so formatting then parsing compacts gaps: {_,2,0,1} becomes
            // "2+1".
            for (int i = 1; i <= 7 && i < bicim.Length; i++)
                if (bicim[i] > 0) parcalar.Add(bicim[i].ToString());
            return string.Join("+", parcalar);
        }

        public static int ToplamSaat(int[] bicim)
        {
            if (bicim == null) return 0;
            int t = 0;
            for (int i = 1; i <= 7 && i < bicim.Length; i++) t += bicim[i];
            return t;
        }
    }
}
