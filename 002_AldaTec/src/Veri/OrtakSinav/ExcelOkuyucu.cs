/*
 * Reads an Excel workbook from a byte array and returns the first sheet that has a non-empty row
 * and at least two columns by OgrenciIceAktarma.SutunSayisi, each row as an array of cell texts.
 * Oku walks the sheets through NextResult, SayfayiOku collects each sheet's rows, and HucreMetni
 * turns each cell value into text.
 */
using ExcelDataReader;
using System.Globalization;
using System.Text;


namespace AldaTec.Veri.OrtakSinav; /// <summary>
/// Excel dosyalarını satır/hücre metni dizisine çözer.
/// </summary>
public static class ExcelOkuyucu
{  static ExcelOkuyucu() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    /// <summary>Dolu satırı olan ve en az iki sütun içeren ilk sayfa; yoksa ya da okunamazsa boş liste.</summary>
    public static List<string[]> Oku(byte[] veri)
    {  try
        {  using MemoryStream akis = new(veri);
            using IExcelDataReader okuyucu  = ExcelReaderFactory.CreateReader(akis);

            // The do/while checks the current sheet before advancing, so the first sheet is read
            // without a prior NextResult call.
            do
            {  List<string[]>  sayfa  = SayfayiOku(okuyucu);
                if (sayfa.Count > 0 && OgrenciIceAktarma.SutunSayisi(sayfa) >= 2)  return sayfa;
            }
            while (okuyucu.NextResult());
        }
        catch (Exception)
        {
            return [];
        }

        return [];
    }

    private static List<string[]> SayfayiOku(IExcelDataReader okuyucu)
    {  List<string[]> satirlar = [];
        while (okuyucu.Read())
        {  string[]  hucreler  = new string[okuyucu.FieldCount];
            bool    dolu    = false;
            for (int i = 0; i < okuyucu.FieldCount; i++)
            {  hucreler[i] = HucreMetni(okuyucu.GetValue(i));
                if (hucreler[i].Length > 0)  dolu = true;
            }
            // Rows whose cells are all empty text are dropped, so blank spacer rows never count.
            if (dolu)  satirlar.Add(hucreler);
        }

        return satirlar;
    }

    /// <summary>
    /// Whole doubles below 1e15 print with no decimal part, e.g. 12345.0 becomes "12345".
    /// </summary>
    private static string HucreMetni(object? deger)  => deger switch
    {  null    => "",
        double s => Math.Abs(s % 1) < double.Epsilon && Math.Abs(s) < 1e15 ? ((long)s).ToString(CultureInfo.InvariantCulture) : s.ToString(CultureInfo.InvariantCulture),
        DateTime t => t.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture),
        bool   b => b ? "1" : "0",
        _     => deger.ToString()?.Trim() ?? "",
    };
}
