namespace AldaTec.Veri
{
    /// <summary>
    /// Çalışma zamanında hangi okul veritabanı dosyasının açılacağını belirler:
    /// müşteri numarasına göre ya da tekil kurulumda klasördeki okul.db dosyası.
    /// </summary>
    public static class VeritabaniCozucu
    {
        /// <param name="kaynak">Müşteri numarasının nereden geldiği.</param>
        public static Secim MusteriIle(string klasor, int musteriId, string kaynak) =>
            new(OkulVeritabani.TamYol(klasor, musteriId), musteriId, kaynak);

        /// <summary>
        /// Single-install mode uses customer number 0 and a fixed okul.db in the folder, so 0 marks
        /// "no customer" in the resulting Secim.
        /// </summary>
        public static Secim TekilKurulum(string klasor) =>
            new(Path.Combine(klasor, "okul.db"), 0, "müşteri numarası tanımlı değil — tekil kurulum dosyası");

        /// <summary>
        /// Yol is the full file path to open; Kaynak is a human-readable note on where the choice
        /// came from.
        /// </summary>
        public readonly record struct Secim(string Yol, int MusteriId, string Kaynak);
    }
}
