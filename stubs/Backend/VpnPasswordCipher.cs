// Stand-in for the account back end's encryption of the VPN password it sends to the app:
// AES-256-CBC with PKCS7 padding, the key from PBKDF2 (passphrase "QuateVik.VpnPassword", salt
// "PelvaTec.Descifrar", 10000 iterations, 32 bytes), sent as base64 of IV followed by cipher.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Stubs.Backend
{
    /// <summary>
    /// Encrypts a VPN password the way the app's Descifrar.Manager.Decrypt(value, true) reads it.
    /// </summary>
    public static class VpnPasswordCipher
    {
        private const string Passphrase = "QuateVik.VpnPassword";
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("PelvaTec.Descifrar");
        private static readonly Lazy<byte[]> Key = new Lazy<byte[]>(() =>
        {
            using (var derive = new Rfc2898DeriveBytes(Passphrase, Salt, 10000))
            {
                return derive.GetBytes(32);
            }
        });

        public static string Encrypt(string plainText)
        {
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = Key.Value;
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var bytes = Encoding.UTF8.GetBytes(plainText);
                        crypto.Write(bytes, 0, bytes.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }
    }
}
