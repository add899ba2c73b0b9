/*
 * Describes a teacher: contact details, per-day hour ranges, per-day-and-hour matrices and duty
 * settings. Special options are kept as a bitmask in element 20 of OzelOpsiyonlari, and
 * OzelOpsiyonMaskesi, OzelOpsiyonVarMi and OzelOpsiyonAyarla read and change it. NobetGunuAcikMi
 * and NobetYeriAcikMi combine the exemption flag with the closed-day array or the closed-place
 * list to decide whether a duty is allowed.
 */
namespace AldaTec.Veri;

public sealed class Ogretmen
{
    public int ProgramNo { get; set; }
    public int No { get; set; }
    public int KayitNo { get; set; }
    public string Id { get; set; } = "";
    public string AdiSoyadi { get; set; } = "";
    public string KisaAdi { get; set; } = "";
    public string Bransi { get; set; } = "";
    public string Gorevi { get; set; } = "";
    public string Eposta { get; set; } = "";
    public string Telefon { get; set; } = "";
    public byte[] GunlukYerlesen { get; set; } = new byte[8];
    public int[] GunlukIlkSaat { get; set; } = new int[8];
    public int[] GunlukSonSaat { get; set; } = new int[8];
    public int[] GunlukOncelikliIlkSaat { get; set; } = new int[8];
    public int[] GunlukOncelikliSonSaat { get; set; } = new int[8];
    public bool[,] HareketliMatrisi { get; set; } = new bool[8, 19];
    public bool[,] KapaliMatrisi { get; set; } = new bool[8, 19];
    public int[,] OrtakDersNoMatrisi { get; set; } = new int[8, 19];
    public int[,] DersDisiMatrisi { get; set; } = new int[8, 19];
    public int[,] EkGorevPlanMatrisi { get; set; } = new int[8, 19];
    public int[] EtkinOpsiyonlari { get; set; } = new int[21];
    public int[] OzelOpsiyonlari { get; set; } = new int[21];
    public int OzelOpsiyonMaskesi
    {
        // If the array has been replaced with one shorter than 21 elements, reads give 0 and
        // writes are ignored.
        get => OzelOpsiyonlari.Length > 20 ? OzelOpsiyonlari[20] : 0;
        set { if (OzelOpsiyonlari.Length > 20) OzelOpsiyonlari[20] = value; }
    }
    /// <summary>
    /// Items 1–19 map to bits 0–18, so item 3 tests 1&lt;&lt;2 = 4. Any other item number returns
    /// false.
    /// </summary>
    public bool OzelOpsiyonVarMi(int madde) =>
        madde is >= 1 and <= 19 &&
        (OzelOpsiyonMaskesi & (1 << (madde - 1))) != 0;

    public void OzelOpsiyonAyarla(int madde, bool ozel)
    {
        if (madde is < 1 or > 19)
            return;

        // Setting ORs the bit in and clearing ANDs with its complement, so the bits of other items
        // are left as they were.
        var bit = 1 << (madde - 1);
        OzelOpsiyonMaskesi = ozel
            ? OzelOpsiyonMaskesi | bit
            : OzelOpsiyonMaskesi & ~bit;
    }
    public string EgitselKol { get; set; } = "";
    public string EgitimDurumu { get; set; } = "";
    public int DersSayisi { get; set; }
    public byte ToplamDersSaati { get; set; }
    public byte AlinanDersSaati { get; set; }
    public int OncelikPuani { get; set; }
    public int OtomatikIzinGunu { get; set; }
    public int OtomatikIzinSaatleri { get; set; }
    public byte YerlesmisHucreSayisi { get; set; }
    /// <summary>Sınıf öğretmeni olarak atanıldığı sınıf no (0=yok).</summary>
    public int SinifOgretmeniSinifNo { get; set; }
    public bool NobetMuaf { get; set; }
    public bool[] NobetKapaliGunler { get; set; } = new bool[8];
    /// <summary>
    /// Nöbeti tutulmayacak yerlerin numarası (indeks değil).
    /// </summary>
    public List<int> NobetKapaliYerler { get; set; } = new();
    public int[,] NobetGunleri1 { get; set; } = new int[3, 8];
    public int[,] NobetGunleri2 { get; set; } = new int[3, 8];
    public int[,] NobetDersListesi { get; set; } = new int[3, 61];
    public int[,] NobetTarihleri { get; set; } = new int[3, 421];
    public bool[,] NobetTarihKilitleri { get; set; } = new bool[3, 421];

    /// <summary>
    /// An exempt teacher is never open. Otherwise a day outside NobetKapaliGunler counts as open;
    /// for example, day 9 with the default 8-slot array returns true.
    /// </summary>
    public bool NobetGunuAcikMi(int gun) =>
        !NobetMuaf && (gun < 0 || gun >= NobetKapaliGunler.Length || !NobetKapaliGunler[gun]);

    /// <summary>
    /// Bu öğretmen bu nöbet yerinde nöbet tutabilir mi? Muaf değilse ve yer
    /// kapalı yerler listesinde yoksa evet.
    /// </summary>
    public bool NobetYeriAcikMi(int yerNo) => !NobetMuaf && !NobetKapaliYerler.Contains(yerNo);
}
