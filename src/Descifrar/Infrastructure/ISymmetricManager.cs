namespace PelvaTec.Descifrar.Infrastructure
{
    /// <summary>
    /// Encrypts and decrypts text with the program's symmetric key.
    /// </summary>
    public interface ISymmetricManager
    {
        string Encrypt(string plainText);

        string Decrypt(string cipherText);
    }
}
