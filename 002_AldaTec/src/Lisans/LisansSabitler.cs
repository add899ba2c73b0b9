namespace AldaTec.Lisans;

/// <summary>
/// Lisans şifreleme algoritmalarında kullanılan sabit değerler.
/// Salt değiştirilirse eski anahtarlar geçersiz olur.
/// </summary>
internal static class LisansSabitler
{
    public const string MasterParola = "<LISANS_MASTER_PAROLA>";
    /// <summary>
    /// Changing the iteration count, like the salt or password, makes every issued key fail to
    /// decrypt.
    /// </summary>
    public const int Iterasyon = 100000;
    public static readonly byte[] Salt = System.Text.Encoding.UTF8.GetBytes("<LISANS_SALT>");
}
