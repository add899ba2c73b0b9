namespace AldaTec.Servisler;

/// <summary>
/// Veritabanı dosyasının durumu ile veri ve yedek klasörlerinin konumu.
/// </summary>
public sealed record VeriKonumu(string Veritabani, bool Acik, bool DosyaVar, long Boyut,
    string VeriKlasoru, string YedekKlasoru);
