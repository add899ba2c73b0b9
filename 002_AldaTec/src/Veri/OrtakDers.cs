/*
 * OrtakDers models one course shared by several classes, holding its class, teacher and room
 * numbers in arrays read from index 1, each with a count field. OrtakDersIslemleri builds and
 * edits these groups inside the store reached through VeriDeposu.Aktif. When it takes a teacher,
 * room or class off a group, it first clears that group's number from the other record's
 * day-by-hour matrix and lowers that record's placement counters. Only then does it replace the
 * group's number array with a compacted copy. Entries 1..count are the valid ones, and index 0 of
 * each number array is left unused.
 */
namespace AldaTec.Veri;

/// <summary>Bir dersi birden fazla sınıfa bağlayan ortak ders grubu.</summary>
public sealed class OrtakDers
{
    public int ProgramNo { get; set; }
    /// <summary>
    /// This is the key under which the group is stored in TumOrtakDersler and the value that
    /// SinifDersOrtakNo returns.
    /// </summary>
    public int No { get; set; }
    /// <summary>
    /// Set at creation to the store's OrtakDersSayisi plus one.
    /// </summary>
    public int KayitNo { get; set; }
    public int DersNo { get; set; }
    public int HaftalikDersSaati { get; set; }
    public bool DevamliMi { get; set; }
    public bool KesinlikleBolunmesin { get; set; }
    public int YerlesmisSaat { get; set; }

    /// <summary>
    /// SinifaDersAta fills this with a clone of the course's array, so editing one does not change
    /// the other.
    /// </summary>
    public int[] YerlesmeBicimi { get; set; } = new int[8];

    /// <summary>
    /// Counts the filled entries of SinifNolari from index 1; the 51-slot array therefore holds at
    /// most 50 classes, matching the cap in SinifeOrtakEkle.
    /// </summary>
    public int SinifSayisi { get; set; }
    public int[] SinifNolari { get; set; } = new int[51];

    /// <summary>
    /// Counts the filled entries of OgretmenNolari from index 1, capped at 50 by OgretmeneAta.
    /// </summary>
    public int OgretmenSayisi { get; set; }
    public int[] OgretmenNolari { get; set; } = new int[51];

    public int[] BagliDersNolari { get; set; } = new int[51];
    public bool SiraliDerslikMi { get; set; }
    /// <summary>
    /// Counts the filled entries of DerslikNolari from index 1, capped at 50 by DersligeAta.
    /// </summary>
    public int DerslikSayisi { get; set; }
    public int[] DerslikNolari { get; set; } = new int[51];
    public int SerbestSayisi { get; set; }
    public bool BirlesikSinifKullan { get; set; }
    public bool BirlesikOgretmenKullan { get; set; }
    public int SinifKisiti { get; set; }
    public int SecmeliGrupId { get; set; }
    public int SecmeliGun { get; set; }
    public int SecmeliSaat { get; set; }

    public int[] GunlukIlkSaat { get; set; } = new int[8];
    public int[] GunlukSonSaat { get; set; } = new int[8];
    public int[,] BlokGunMatrisi { get; set; } = new int[8, 19];
    public int[,] BlokBaslangicSaatMatrisi { get; set; } = new int[8, 19];
    public int[,] BlokUzunlukMatrisi { get; set; } = new int[8, 19];
    public int[] GunlukYerlesen { get; set; } = new int[8];
    /// <summary>
    /// SinifaDersAta sets every cell inside the Sabitler day and hour bounds to true when the group
    /// is created.
    /// </summary>
    public bool[,] HareketliMatrisi { get; set; } = new bool[8, 19];
    public bool[,] KapaliMatrisi { get; set; } = new bool[8, 19];

    public string BirlesikSinifAdi { get; set; } = "";
    public string BirlesikOgretmenAdi { get; set; } = "";
}

/// <summary>Ortak ders grupları üzerinde sınıf/öğretmen/derslik atama işlemleri.</summary>
public static class OrtakDersIslemleri
{
    /// <summary>
    /// Returns the No of the first group for this course whose class list contains the class, or 0
    /// if there is none. Example: a group No 7 with DersNo 4 and classes 3 and 5 gives 7 for (5,
    /// 4). When several groups match, the dictionary's enumeration order decides which one is
    /// returned.
    /// </summary>
    public static int SinifDersOrtakNo(int sinifNo, int dersNo)
    {
        foreach (OrtakDers od in VeriDeposu.Aktif.TumOrtakDersler.Values)
        {
            if (od.DersNo != dersNo)
                continue;

            for (int i = 1; i <= od.SinifSayisi; i++)
            {
                if (od.SinifNolari[i] == sinifNo)
                    return od.No;
            }
        }

        return 0;
    }

    public static OrtakDers SinifaDersAta(int sinifNo, int dersNo)
    {
        // A missing course throws rather than creating a group with no course data behind it.
        Ders? ders = VeriDeposu.Aktif.DersIle(dersNo)
            ?? throw new InvalidOperationException($"Ders bulunamadı (No={dersNo}).");

        int no = KayitYardimcisi.YeniOrtakDersNo();
        // Computed before the insert below, so the first group in an empty store gets KayitNo 1.
        int kayitNo = VeriDeposu.Aktif.OrtakDersSayisi + 1;

        var od = new OrtakDers
        {
            ProgramNo = Uygulama.AktifProgramNo,
            No = no,
            KayitNo = kayitNo,
            DersNo = dersNo,
            HaftalikDersSaati = ders.HaftalikDersSaati,
            YerlesmeBicimi = (int[])ders.YerlesmeBicimi.Clone(),
            SinifKisiti = ders.SinifKisiti,
            SecmeliGrupId = ders.SecmeliGrupId,
            DevamliMi = ders.DevamliMi,
            KesinlikleBolunmesin = ders.KesinlikleBolunmesin,
            SinifSayisi = 1
        };
        // Index 1 is the first valid slot; slot 0 stays empty.
        od.SinifNolari[1] = sinifNo;

        for (int gun = 1; gun <= Sabitler.GunSayisi; gun++)
            for (int s = 1; s <= Sabitler.SaatSayisi; s++)
                od.HareketliMatrisi[gun, s] = true;

        // Assigning through the indexer replaces any group already stored under the same number.
        VeriDeposu.Aktif.TumOrtakDersler[no] = od;
        return od;
    }

    public static void OrtakDersSil(int ortakDersNo)
    {
        // Placements must be cleared while the group is still in the store: YerlesimleriTemizle
        // looks the group up and does nothing once it has been removed.
        YerlesimleriTemizle(ortakDersNo);
        VeriDeposu.Aktif.TumOrtakDersler.Remove(ortakDersNo);
    }

    /// <summary>
    /// Walks every day and hour cell and clears only those that HucreIslemleri reports as holding
    /// this group; an unknown number does nothing.
    /// </summary>
    public static void YerlesimleriTemizle(int ortakDersNo)
    {
        OrtakDers? od = VeriDeposu.Aktif.OrtakDersIle(ortakDersNo);
        if (od is null)
            return;

        for (int gun = 1; gun <= Sabitler.GunSayisi; gun++)
            for (int s = 1; s <= Sabitler.SaatSayisi; s++)
            {
                if (Algoritma.HucreIslemleri.OrtakDersYerlesikMi(od, gun, s))
                    Algoritma.HucreIslemleri.HucreyiTemizle(gun, s, ortakDersNo);
            }
    }

    /// <summary>
    /// Returns 1 if the teacher is on the group, 2 if other teachers are listed but not this one,
    /// and 0 if no teachers are listed or the group is missing. Example: teachers [_, 4, 9] give 1
    /// for 9, 2 for 5, and 0 once the list is empty.
    /// </summary>
    public static int OgretmenAtanmaDurumu(int ortakDersNo, int ogretmenNo)
    {
        OrtakDers? od = VeriDeposu.Aktif.OrtakDersIle(ortakDersNo);
        if (od is null)
            return 0;

        for (int i = 1; i <= od.OgretmenSayisi; i++)
        {
            if (od.OgretmenNolari[i] == ogretmenNo)
                return 1;
        }

        return od.OgretmenSayisi > 0 ? 2 : 0;
    }

    public static void OgretmeneAta(int ortakDersNo, int ogretmenNo)
    {
        OrtakDers? od = VeriDeposu.Aktif.OrtakDersIle(ortakDersNo);
        if (od is null)
            return;

        // Reaching the cap throws, whereas DersligeAta silently ignores the same case.
        if (od.OgretmenSayisi >= 50)
            throw new InvalidOperationException("Bu derse atanabilecek öğretmen sayısı sınırına ulaşıldı.");

        // The count is raised first so the new number lands at the new count: a count of 2 becomes
        // 3 and the number goes into slot 3.
        od.OgretmenSayisi++;
        od.OgretmenNolari[od.OgretmenSayisi] = ogretmenNo;
    }

    public static void OgretmeniCikar(int ortakDersNo, int ogretmenNo)
    {
        OrtakDers? od = VeriDeposu.Aktif.OrtakDersIle(ortakDersNo);
        if (od is null)
            return;

        // With one teacher or none left, every placement of the group is cleared; otherwise only
        // the cells in this teacher's own matrix are freed.
        if (od.OgretmenSayisi <= 1)
            YerlesimleriTemizle(ortakDersNo);
        else
            OgretmeninHucreleriniBosalt(ortakDersNo, ogretmenNo);

        // Dizi mutasyonu kuralı: yeni dizi üret, sonra ata.
        int[] yeni = new int[51];
        int yeniSayisi = 0;
        // Copies every entry except the removed number, closing the gaps. Example: [_, 4, 9, 4]
        // without 4 becomes [_, 9] with a count of 1, so all copies of the number are removed.
        for (int i = 1; i <= od.OgretmenSayisi; i++)
        {
            if (od.OgretmenNolari[i] != ogretmenNo)
                yeni[++yeniSayisi] = od.OgretmenNolari[i];
        }

        // The array and the count are assigned together after the copy, so the old array is never
        // left half shifted.
        od.OgretmenNolari = yeni;
        od.OgretmenSayisi = yeniSayisi;
    }

    /// <summary>
    /// Zeroes each cell of the teacher's matrix that holds this group and lowers the daily and
    /// total counters, neither of which goes below zero.
    /// </summary>
    private static void OgretmeninHucreleriniBosalt(int ortakDersNo, int ogretmenNo)
    {
        Ogretmen? o = VeriDeposu.Aktif.OgretmenIle(ogretmenNo);
        if (o is null)
            return;

        for (int gun = 1; gun <= Sabitler.GunSayisi; gun++)
        {
            for (int s = 1; s <= Sabitler.SaatSayisi; s++)
            {
                if (o.OrtakDersNoMatrisi[gun, s] == ortakDersNo)
                {
                    o.OrtakDersNoMatrisi[gun, s] = 0;
                    if (o.GunlukYerlesen[gun] > 0) o.GunlukYerlesen[gun]--;
                    if (o.YerlesmisHucreSayisi > 0) o.YerlesmisHucreSayisi--;
                }
            }
        }
    }

    public static void OgretmenDegistir(int ortakDersNo, int eskiOgretmenNo, int yeniOgretmenNo)
    {
        OrtakDers? od = VeriDeposu.Aktif.OrtakDersIle(ortakDersNo);
        if (od is null)
            return;

        int index = -1;
        // Finds the first slot holding the old teacher; if the old teacher is absent, or either
        // teacher record is missing, the method returns without any change.
        for (int i = 1; i <= od.OgretmenSayisi; i++)
        {
            if (od.OgretmenNolari[i] == eskiOgretmenNo)
            {
                index = i;
                break;
            }
        }

        if (index < 0)
            return;

        Ogretmen? eski = VeriDeposu.Aktif.OgretmenIle(eskiOgretmenNo);
        Ogretmen? yeni = VeriDeposu.Aktif.OgretmenIle(yeniOgretmenNo);
        if (eski is null || yeni is null)
            return;

        for (int gun = 1; gun <= Sabitler.GunSayisi; gun++)
        {
            for (int s = 1; s <= Sabitler.SaatSayisi; s++)
            {
                // Each placed cell moves from the old teacher to the new one: it is cleared and
                // decremented on the old teacher, then set, marked movable and counted on the new
                // teacher.
                if (eski.OrtakDersNoMatrisi[gun, s] == ortakDersNo)
                {
                    eski.OrtakDersNoMatrisi[gun, s] = 0;
                    if (eski.GunlukYerlesen[gun] > 0) eski.GunlukYerlesen[gun]--;
                    if (eski.YerlesmisHucreSayisi > 0) eski.YerlesmisHucreSayisi--;

                    yeni.OrtakDersNoMatrisi[gun, s] = ortakDersNo;
                    yeni.HareketliMatrisi[gun, s] = true;
                    yeni.GunlukYerlesen[gun]++;
                    yeni.YerlesmisHucreSayisi++;
                }
            }
        }

        // The new teacher replaces the old one in the same slot, so the order of the list is kept.
        od.OgretmenNolari[index] = yeniOgretmenNo;
    }

    /// <summary>
    /// Uses the same 0, 1, 2 codes as OgretmenAtanmaDurumu, applied to rooms.
    /// </summary>
    public static int DerslikAtanmaDurumu(int ortakDersNo, int derslikNo)
    {
        OrtakDers? od = VeriDeposu.Aktif.OrtakDersIle(ortakDersNo);
        if (od is null)
            return 0;

        for (int i = 1; i <= od.DerslikSayisi; i++)
        {
            if (od.DerslikNolari[i] == derslikNo)
                return 1;
        }

        return od.DerslikSayisi > 0 ? 2 : 0;
    }

    public static void DersligeAta(int ortakDersNo, int derslikNo)
    {
        OrtakDers? od = VeriDeposu.Aktif.OrtakDersIle(ortakDersNo);
        // A missing group or a full list of 50 rooms is ignored without any error.
        if (od is null || od.DerslikSayisi >= 50)
            return;

        od.DerslikSayisi++;
        od.DerslikNolari[od.DerslikSayisi] = derslikNo;
    }

    public static void DersliktenCikar(int ortakDersNo, int derslikNo)
    {
        OrtakDers? od = VeriDeposu.Aktif.OrtakDersIle(ortakDersNo);
        if (od is null)
            return;

        Derslik? derslik = VeriDeposu.Aktif.DerslikIle(derslikNo);
        if (derslik is not null)
        {
            for (int gun = 1; gun <= Sabitler.GunSayisi; gun++)
            {
                for (int s = 1; s <= Sabitler.SaatSayisi; s++)
                {
                    if (derslik.OrtakDersNoMatrisi[gun, s] == ortakDersNo)
                    {
                        derslik.OrtakDersNoMatrisi[gun, s] = 0;
                        // Math.Max keeps the room's placed-cell count from falling below zero.
                        derslik.YerlesmisHucreSayisi = Math.Max(0, derslik.YerlesmisHucreSayisi - 1);
                    }
                }
            }
        }

        // Dizi mutasyonu kuralı: yeni dizi, sonra ata.
        int[] yeni = new int[51];
        int yeniSayisi = 0;
        // Uses the same compaction as for teachers, removing every entry equal to the room number.
        for (int i = 1; i <= od.DerslikSayisi; i++)
        {
            if (od.DerslikNolari[i] != derslikNo)
                yeni[++yeniSayisi] = od.DerslikNolari[i];
        }

        od.DerslikNolari = yeni;
        od.DerslikSayisi = yeniSayisi;
    }

    public static void SinifeOrtakEkle(int ortakDersNo, int sinifNo)
    {
        OrtakDers? od = VeriDeposu.Aktif.OrtakDersIle(ortakDersNo);
        if (od is null)
            return;

        // A class that is already listed is ignored, so calling this twice does not add a
        // duplicate.
        for (int i = 1; i <= od.SinifSayisi; i++)
        {
            if (od.SinifNolari[i] == sinifNo)
                return;
        }

        if (od.SinifSayisi >= 50)
            throw new InvalidOperationException("Bu derse bağlanabilecek sınıf sayısı sınırına ulaşıldı.");

        od.SinifSayisi++;
        od.SinifNolari[od.SinifSayisi] = sinifNo;
    }

    public static void SinifiOrtakCikar(int ortakDersNo, int sinifNo)
    {
        OrtakDers? od = VeriDeposu.Aktif.OrtakDersIle(ortakDersNo);
        // A group is never left without a class: when only one class remains, the request is
        // ignored.
        if (od is null || od.SinifSayisi <= 1)
            return;

        Sinif? sinif = VeriDeposu.Aktif.SinifIle(sinifNo);
        if (sinif is not null)
        {
            for (int gun = 1; gun <= Sabitler.GunSayisi; gun++)
            {
                for (int s = 1; s <= Sabitler.SaatSayisi; s++)
                {
                    if (sinif.OrtakDersNoMatrisi[gun, s] == ortakDersNo)
                    {
                        sinif.OrtakDersNoMatrisi[gun, s] = 0;
                        if (sinif.GunlukYerlesen[gun] > 0) sinif.GunlukYerlesen[gun]--;
                        // Clamped at zero in the same way as the daily counter above.
                        sinif.YerlesmisHucreSayisi = Math.Max(0, sinif.YerlesmisHucreSayisi - 1);
                    }
                }
            }
        }

        // Dizi mutasyonu kuralı: önce yeni dizi üret, sonra ata.
        int[] yeni = new int[51];
        int yeniSayisi = 0;
        // Uses the same compaction, with the array and count assigned after the copy.
        for (int i = 1; i <= od.SinifSayisi; i++)
        {
            if (od.SinifNolari[i] != sinifNo)
                yeni[++yeniSayisi] = od.SinifNolari[i];
        }

        od.SinifNolari = yeni;
        od.SinifSayisi = yeniSayisi;
    }

    /// <summary>
    /// This is a lazy iterator over OrtakDersListesi; the break yields each group once even if the
    /// class number appears in it twice.
    /// </summary>
    public static IEnumerable<OrtakDers> SinifinDersleri(int sinifNo)
    {
        foreach (OrtakDers od in VeriDeposu.Aktif.OrtakDersListesi)
        {
            for (int i = 1; i <= od.SinifSayisi; i++)
            {
                if (od.SinifNolari[i] == sinifNo)
                {
                    yield return od;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Uses the same lazy scan with break as SinifinDersleri, matching on teacher numbers.
    /// </summary>
    public static IEnumerable<OrtakDers> OgretmeninDersleri(int ogretmenNo)
    {
        foreach (OrtakDers od in VeriDeposu.Aktif.OrtakDersListesi)
        {
            for (int i = 1; i <= od.OgretmenSayisi; i++)
            {
                if (od.OgretmenNolari[i] == ogretmenNo)
                {
                    yield return od;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Uses the same lazy scan with break, matching on room numbers.
    /// </summary>
    public static IEnumerable<OrtakDers> DerslikDersleri(int derslikNo)
    {
        foreach (OrtakDers od in VeriDeposu.Aktif.OrtakDersListesi)
        {
            for (int i = 1; i <= od.DerslikSayisi; i++)
            {
                if (od.DerslikNolari[i] == derslikNo)
                {
                    yield return od;
                    break;
                }
            }
        }
    }

    public static IEnumerable<OrtakDers> DerseAitOrtakDersler(int dersNo)
    {
        foreach (OrtakDers od in VeriDeposu.Aktif.OrtakDersListesi)
        {
            // Groups with no classes are skipped even when their DersNo matches.
            if (od.DersNo == dersNo && od.SinifSayisi > 0)
                yield return od;
        }
    }
}
