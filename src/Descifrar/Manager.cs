using PelvaTec.Descifrar.Infrastructure;

namespace PelvaTec.Descifrar
{
    /// <summary>
    /// Decrypts the VPN password that the account back end sends. The back end encrypts it with
    /// the scheme of <see cref="SymmetricManager"/> under the shared passphrase below.
    /// </summary>
    public static class Manager
    {
        private const string SharedPassphrase = "QuateVik.VpnPassword";

        private static readonly SymmetricManager vpnPasswordCipher = new SymmetricManager(SharedPassphrase);

        /// <summary>
        /// Returns the plain password. When <paramref name="isEncrypted"/> is false the value is
        /// already plain and comes back as it is.
        /// </summary>
        public static string Decrypt(string value, bool isEncrypted)
        {
            return isEncrypted ? vpnPasswordCipher.Decrypt(value) : value;
        }
    }
}
