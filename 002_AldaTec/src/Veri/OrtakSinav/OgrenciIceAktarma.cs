namespace AldaTec.Veri.OrtakSinav;

/// <summary>Excel'den öğrenci aktarımının yardımcıları.</summary>
public static class OgrenciIceAktarma
{
    /// <summary>En az bir satırda dolu hücresi olan sütun sayısı.</summary>
    public static int SutunSayisi(List<string[]> satirlar)
    {
        var enGenis = satirlar.Count == 0 ? 0 : satirlar.Max(s => s.Length);
        var sayi = 0;
        for (var i = 0; i < enGenis; i++)
            if (satirlar.Any(s => i < s.Length && !string.IsNullOrWhiteSpace(s[i])))
                sayi++;
        return sayi;
    }
}
