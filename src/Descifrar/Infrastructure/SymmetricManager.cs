/*
 * Encrypts and decrypts strings with one AES key, which the constructor derives once and every
 * call reuses. Encrypt puts a random IV in front of the cipher bytes and base64-encodes both.
 * Decrypt takes that IV back off the front, so only text encrypted under the same passphrase will
 * decrypt.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PelvaTec.Descifrar.Infrastructure
{
    /// <summary>
    /// AES-256 in CBC mode with PKCS7 padding. The key is derived from a passphrase with
    /// PBKDF2; each cipher text is base64 of a fresh 16-byte IV followed by the encrypted bytes.
    /// </summary>
    public class SymmetricManager : ISymmetricManager
    {
        private const string DefaultPassphrase = "QuateVik.Settings";
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("PelvaTec.Descifrar");
        private readonly byte[] key;

        public SymmetricManager() : this(DefaultPassphrase)
        {
        }

        public SymmetricManager(string passphrase)
        {
            // PBKDF2 runs over the passphrase with the fixed salt and 10,000 iterations; its 32
            // bytes make an AES-256 key, so equal passphrases always give equal keys.
            using (var derive = new Rfc2898DeriveBytes(passphrase, Salt, 10000))
            {
                key = derive.GetBytes(32);
            }
        }

        public string Encrypt(string plainText)
        {
            if (plainText == null)
            {
                return null;
            }
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    // The CryptoStream must be disposed before ToArray so that its final padded
                    // block is flushed; a 5-byte text gives 16 IV bytes plus 16 cipher bytes,
                    // which is 44 base64 characters.
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var bytes = Encoding.UTF8.GetBytes(plainText);
                        crypto.Write(bytes, 0, bytes.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        public string Decrypt(string cipherText)
        {
            // Null and empty input come back unchanged, whereas Encrypt of an empty string yields
            // a 44-character value.
            if (string.IsNullOrEmpty(cipherText))
            {
                return cipherText;
            }
            var data = Convert.FromBase64String(cipherText);
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                var iv = new byte[16];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    var plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }
    }
}
