/*
 * Packs a LisansBilgisi into a license string and unpacks it again. The JSON is encrypted with
 * AES-256-CBC and signed with HMAC-SHA256. Both keys come from one PBKDF2 derivation over the
 * LisansSabitler constants. Uret and Coz share the byte layout and offsets, so a change in one
 * must be made in the other. KarsilikKoduUret separately hashes a hardware ID into a short grouped
 * code, which is stored in the license and compared later.
 */
using System.Security.Cryptography;
using System.Text.Json;

namespace AldaTec.Lisans;

/// <summary>
/// Şifreleme algoritması: [IV 16 byte] + [HMAC-SHA256 32 byte] + [AES-256-CBC şifreli JSON]
/// Lisans bilgisi JSON olarak AES ile şifrelenip Base64 stringe çevrilir.
/// </summary>
public static class AesLisansSifreleyici
{
    /// <summary>
    /// Lisans bilgisini şifreleyip Base64 string olarak döner.
    /// </summary>
    public static string Uret(LisansBilgisi bilgi)
    {
        var json = JsonSerializer.Serialize(bilgi);
        var veri = System.Text.Encoding.UTF8.GetBytes(json);

        // Both keys are derived again on every call with 100000 PBKDF2 iterations, so each Uret or
        // Coz pays that cost.
        var (anahtar, hmacAnahtar) = AnahtarTuret();

        using var aes = Aes.Create();
        aes.Key = anahtar;
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
        // A fresh random IV on each call means encrypting the same LisansBilgisi twice gives
        // different strings; Coz reads the IV back from the envelope.
        aes.GenerateIV();

        var iv = aes.IV;

        using var transform = aes.CreateEncryptor();
        var encrypted = transform.TransformFinalBlock(veri, 0, veri.Length);

        // HMAC ile bütünlük doğrulama
        byte[] hmac;
        using (var hmacAlgo = new HMACSHA256(hmacAnahtar))
        {
            // The MAC covers the IV and the ciphertext together, so changing either one makes Coz
            // reject the key. Coz must build exactly this buffer.
            var ivEncrypted = new byte[iv.Length + encrypted.Length];
            Buffer.BlockCopy(iv, 0, ivEncrypted, 0, iv.Length);
            Buffer.BlockCopy(encrypted, 0, ivEncrypted, iv.Length, encrypted.Length);
            hmac = hmacAlgo.ComputeHash(ivEncrypted);
        }

        // Zarf: [IV][HMAC][ŞİFRELİ]
        var zarf = new byte[iv.Length + hmac.Length + encrypted.Length];
        // The IV is 16 bytes (one AES block) and the HMAC is 32, so the ciphertext starts at
        // offset 48. Coz relies on these offsets.
        Buffer.BlockCopy(iv, 0, zarf, 0, iv.Length);
        Buffer.BlockCopy(hmac, 0, zarf, iv.Length, hmac.Length);
        Buffer.BlockCopy(encrypted, 0, zarf, iv.Length + hmac.Length, encrypted.Length);

        return Convert.ToBase64String(zarf);
    }

    /// <summary>
    /// Şifrelenmiş stringi çözüp LisansBilgisi döner.
    /// </summary>
    public static LisansBilgisi Coz(string anahtar)
    {
        if (string.IsNullOrWhiteSpace(anahtar))
            throw new ArgumentException("Lisans anahtarı boş.", nameof(anahtar));

        // Spaces and line breaks are removed first, so a key pasted across several lines still
        // decodes.
        var zarfTemiz = new string(anahtar.Where(c => !char.IsWhiteSpace(c)).ToArray());
        byte[] zarf;
        try
        {
            zarf = Convert.FromBase64String(zarfTemiz);
        }
        catch (FormatException)
        {
            throw new InvalidOperationException("Lisans anahtarı geçersiz format (Base64 değil).");
        }

        // 64 = 16 IV + 32 HMAC + 16 for one AES block, which is the smallest ciphertext PKCS7 can
        // produce, since even empty input pads to a full block.
        if (zarf.Length < 64)
            throw new InvalidOperationException("Lisans anahtarı çok kısa, bozuk olabilir.");

        var iv = new byte[16];
        var hmacGelen = new byte[32];
        var encrypted = new byte[zarf.Length - 16 - 32];

        Buffer.BlockCopy(zarf, 0, iv, 0, 16);
        Buffer.BlockCopy(zarf, 16, hmacGelen, 0, 32);
        Buffer.BlockCopy(zarf, 48, encrypted, 0, encrypted.Length);

        var (key, hmacKey) = AnahtarTuret();

        byte[] hesaplanan;
        using (var hmacAlgo = new HMACSHA256(hmacKey))
        {
            var ieData = new byte[16 + encrypted.Length];
            Buffer.BlockCopy(iv, 0, ieData, 0, 16);
            Buffer.BlockCopy(encrypted, 0, ieData, 16, encrypted.Length);
            hesaplanan = hmacAlgo.ComputeHash(ieData);
        }

        // The MAC is checked before any decryption, with a constant-time comparison; a mismatch
        // stops here and leaves the ciphertext untouched.
        if (!CryptographicOperations.FixedTimeEquals(hmacGelen, hesaplanan))
            throw new InvalidOperationException("Lisans anahtarı bütünlük doğrulamasını geçemedi.");

        using var aes = Aes.Create();
        aes.Key = key;
        aes.IV = iv;
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;

        using var transform = aes.CreateDecryptor();
        byte[] decrypted;
        try
        {
            // Padding failures are reported as InvalidOperationException, like the other format
            // errors above.
            decrypted = transform.TransformFinalBlock(encrypted, 0, encrypted.Length);
        }
        catch (CryptographicException)
        {
            throw new InvalidOperationException("Lisans anahtarı çözülemedi.");
        }

        // A JSON body of the literal null deserializes to null and is rejected here.
        return JsonSerializer.Deserialize<LisansBilgisi>(System.Text.Encoding.UTF8.GetString(decrypted))
            ?? throw new InvalidOperationException("Lisans içeriği okunamadı.");
    }

    /// <summary>
    /// Donanım kimliğinden 16 karakterli "KarsilikKodu" üretir (XXXX-XXXX-XXXX-XXXX).
    /// Müşteriye gösterilecek kod budur.
    /// </summary>
    public static string KarsilikKoduUret(string donanimId)
    {
        // A blank hardware ID gives an empty code instead of an exception; LisansServisi never
        // treats an empty code as a match.
        if (string.IsNullOrWhiteSpace(donanimId))
            return string.Empty;

        using var sha = SHA256.Create();
        var hash = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(donanimId));

        const string alfabe = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        var sb = new System.Text.StringBuilder(16);
        // Only the first 16 of the 32 hash bytes are used. The alphabet has 32 symbols (no I, O, 0
        // or 1), and 256 is a multiple of 32, so every symbol is equally likely. For example, byte
        // 200 gives 200 % 32 = 8, which is 'J'.
        for (int i = 0; i < 16; i++)
            sb.Append(alfabe[hash[i] % alfabe.Length]);

        // The 16 symbols are split into four hyphen-separated groups, giving a 19-character
        // string.
        return $"{sb.ToString()[..4]}-{sb.ToString()[4..8]}-{sb.ToString()[8..12]}-{sb.ToString()[12..16]}";
    }

    private static (byte[] anahtar, byte[] hmacAnahtar) AnahtarTuret()
    {
        // Changing the password, salt or iteration count changes both keys and makes every issued
        // license string invalid.
        using var pbkdf2 = new Rfc2898DeriveBytes(
            LisansSabitler.MasterParola,
            LisansSabitler.Salt,
            LisansSabitler.Iterasyon,
            HashAlgorithmName.SHA256);

        // Successive GetBytes calls continue the same PBKDF2 output, so the first 32 bytes are the
        // AES key and the next 32 are the HMAC key. Swapping the two calls breaks existing keys.
        var anahtar = pbkdf2.GetBytes(32);
        var hmacAnahtar = pbkdf2.GetBytes(32);
        return (anahtar, hmacAnahtar);
    }
}
