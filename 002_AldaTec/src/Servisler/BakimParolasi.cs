/*
 * Guards irreversible operations such as reset by checking an entered maintenance password against
 * a constant.
 */
using System.Security.Cryptography;
using System.Text;

namespace AldaTec.Servisler;

/// <summary>
/// Sifirlama gibi geri donusu olmayan islemlerin korumasi.
/// </summary>
public static class BakimParolasi
{
    private const string Parola = "<BAKIM_PAROLASI>";

    /// <summary>Sabit zamanli karsilastirma.</summary>
    public static bool Dogru(string? girilen)
    {
        // Null or empty input is rejected before any comparison.
        if (string.IsNullOrEmpty(girilen))
        {
            return false;
        }

        var girilenBayt = Encoding.UTF8.GetBytes(girilen);
        var beklenenBayt = Encoding.UTF8.GetBytes(Parola);
        // Compares the UTF-8 bytes; inputs of a different byte length return false.
        return CryptographicOperations.FixedTimeEquals(girilenBayt, beklenenBayt);
    }
}
