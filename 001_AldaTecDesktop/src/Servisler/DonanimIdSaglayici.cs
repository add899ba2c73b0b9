/*
 * Produces a per-machine identifier string. It reads the Windows MachineGuid or /etc/machine-id
 * once, and always returns it prefixed with "AldaTec|".
 */
using AldaTec.Lisans;

namespace AldaTec.Desktop.Servisler
{
    /// <summary>
    /// Makinenin kalıcı kimliği: Windows'ta kayıt defterindeki MachineGuid, diğer sistemlerde
    /// /etc/machine-id; ikisi de okunamazsa bilgisayar adı.
    /// </summary>
    public sealed class DonanimIdSaglayici : IDonanimIdProvider
    {
        /// <summary>
        /// Lazy defers the read to the first call and caches it; later calls return the same
        /// string.
        /// </summary>
        private readonly Lazy<string> _kimlik = new(Oku);

        public string DonanimIdGetir() => _kimlik.Value;

        private static string Oku()
        {
            string? kimlik = null;
            try
            {
                // Any read failure is swallowed, leaving kimlik null.
                kimlik = OperatingSystem.IsWindows()
                    ? Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", null) as string
                    : File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : null;
            }
            catch (Exception) { }
            // A blank or missing value falls back to the machine name, e.g. "AldaTec|" plus
            // Environment.MachineName.
            return "AldaTec|" + (string.IsNullOrWhiteSpace(kimlik) ? Environment.MachineName : kimlik);
        }
    }
}
