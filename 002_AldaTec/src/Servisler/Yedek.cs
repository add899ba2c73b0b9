/*
 * Describes one backup file by its path, file name, time and size.
 */
namespace AldaTec.Servisler;

public sealed record Yedek(string Yol, string DosyaAdi, DateTime Zaman, long Boyut);
