/*
 * Turns multi-dimensional matrices and fixed-length arrays into byte blobs or JSON text and back.
 * Blobs store cells row by row with no size header, so each reader is given the row and column
 * counts. It builds a result of that shape filled with zeros, false values or empty strings, then
 * fills only as many cells as the input supplies. Short or missing input leaves the remaining
 * cells at their defaults, and input beyond the requested size is ignored.
 */
using System.Text.Json;

namespace AldaTec.Veri;

/// <summary>
/// Matris ↔ BLOB ve dizi ↔ JSON dönüşümleri.
/// BLOB'lar Little Endian int serisidir.
/// </summary>
internal static class MatrisCevirici
{
    public static byte[] IntMatrisToBlob(int[,] m)
    {
        var satir = m.GetLength(0); var kol = m.GetLength(1);
        var b = new byte[satir * kol * 4];
        var k = 0;
        for (var i = 0; i < satir; i++)
            for (var j = 0; j < kol; j++) { var v = m[i, j];
                // Each int is written as four bytes, least significant first. For example, -2
                // becomes FE FF FF FF, and BlobToIntMatris gets -2 back because the top byte
                // shifted by 24 restores the sign bit.
                b[k++]=(byte)(v&0xFF); b[k++]=(byte)((v>>8)&0xFF); b[k++]=(byte)((v>>16)&0xFF); b[k++]=(byte)((v>>24)&0xFF); }
        return b;
    }

    public static int[,] BlobToIntMatris(byte[] blob, int satirSayisi, int kolonSayisi)
    {
        var m = new int[satirSayisi, kolonSayisi];
        if (blob is null || blob.Length == 0) return m;
        var k = 0;
        for (var i = 0; i < satirSayisi; i++)
            for (var j = 0; j < kolonSayisi; j++)
            {
                // A trailing group of fewer than four bytes is dropped, and that cell and all
                // later ones stay 0.
                if (k + 4 > blob.Length) return m;
                m[i, j] = blob[k] | (blob[k+1]<<8) | (blob[k+2]<<16) | (blob[k+3]<<24);
                k += 4;
            }
        return m;
    }

    public static byte[] BoolMatrisToBlob(bool[,] m)
    {
        var satir = m.GetLength(0); var kol = m.GetLength(1);
        var b = new byte[satir * kol]; var k = 0;
        // Each cell takes one byte: 1 for true and 0 for false.
        for (var i = 0; i < satir; i++) for (var j = 0; j < kol; j++) b[k++] = (byte)(m[i,j] ? 1 : 0);
        return b;
    }

    public static bool[,] BlobToBoolMatris(byte[] blob, int satirSayisi, int kolonSayisi)
    {
        var m = new bool[satirSayisi, kolonSayisi];
        if (blob is null || blob.Length == 0) return m;
        var k = 0;
        // Any nonzero byte reads as true, not only 1.
        for (var i = 0; i < satirSayisi; i++) for (var j = 0; j < kolonSayisi; j++)
        { if (k >= blob.Length) return m; m[i,j] = blob[k++] != 0; }
        return m;
    }

    /// <summary>
    /// Clone gives the caller a separate array, so later changes to the source array do not reach
    /// the blob.
    /// </summary>
    public static byte[] ByteDiziToBlob(byte[] dizi) => (byte[])dizi.Clone();

    public static byte[] BlobToByteDizi(byte[] blob, int boyut)
    {
        var b = new byte[boyut];
        if (blob is null) return b;
        // At most boyut bytes are copied. A 3-byte blob with boyut 5 gives those 3 bytes followed
        // by two zeros.
        Array.Copy(blob, b, Math.Min(blob.Length, boyut));
        return b;
    }

    public static string IntDiziToJson(int[] dizi) => JsonSerializer.Serialize(dizi);

    public static int[] JsonToIntDizi(string json, int boyut)
    {
        var d = new int[boyut];
        if (string.IsNullOrEmpty(json)) return d;
        var kaynak = JsonSerializer.Deserialize<int[]>(json);
        if (kaynak is null) return d;
        Array.Copy(kaynak, d, Math.Min(kaynak.Length, boyut));
        return d;
    }

    public static string StringDiziToJson(string[] dizi) => JsonSerializer.Serialize(dizi);

    public static string[] JsonToStringDizi(string json, int boyut)
    {
        var d = new string[boyut];
        // Every slot starts as an empty string, and null JSON elements are replaced with one
        // during the copy, so callers get no null entries.
        for (var i = 0; i < boyut; i++) d[i] = "";
        if (string.IsNullOrEmpty(json)) return d;
        var kaynak = JsonSerializer.Deserialize<string[]>(json);
        if (kaynak is null) return d;
        for (var i = 0; i < Math.Min(kaynak.Length, boyut); i++) d[i] = kaynak[i] ?? "";
        return d;
    }

    public static string IntMatris2ToJson(int[,] m)
    {
        var satir = m.GetLength(0); var kol = m.GetLength(1);
        var dizi = new List<int[]>();
        // Each row is copied into its own array so the matrix serializes as a JSON array of
        // arrays; a 2×2 matrix gives [[1,2],[3,4]].
        for (var i = 0; i < satir; i++) { var row = new int[kol]; for (var j = 0; j < kol; j++) row[j] = m[i,j]; dizi.Add(row); }
        return JsonSerializer.Serialize(dizi);
    }

    public static int[,] JsonToIntMatris2(string json, int satirSayisi, int kolonSayisi)
    {
        var m = new int[satirSayisi, kolonSayisi];
        if (string.IsNullOrEmpty(json)) return m;
        var kaynak = JsonSerializer.Deserialize<List<int[]>>(json);
        if (kaynak is null) return m;
        // Rows beyond satirSayisi and values beyond kolonSayisi are dropped. A null row is skipped
        // and keeps its zeros, and a short row leaves its tail at 0.
        for (var i = 0; i < Math.Min(kaynak.Count, satirSayisi); i++)
        { var row = kaynak[i]; if (row is null) continue;
          for (var j = 0; j < Math.Min(row.Length, kolonSayisi); j++) m[i,j] = row[j]; }
        return m;
    }

    /// <summary>
    /// The "2" variants pass straight through to the single bool blob format.
    /// </summary>
    public static byte[] BoolMatris2ToBlob(bool[,] m) => BoolMatrisToBlob(m);

    public static bool[,] BlobToBoolMatris2(byte[] blob, int satirSayisi, int kolonSayisi)
        => BlobToBoolMatris(blob, satirSayisi, kolonSayisi);
}
