using PelvaTec.Descifrar.Infrastructure;
using Xunit;

namespace PelvaTec.App.Tests
{
    public class SymmetricManagerTests
    {
        [Fact]
        public void SettingsRoundTripAndWrongKeyFails()
        {
            var manager = new SymmetricManager();
            var cipher = manager.Encrypt("secret");
            Assert.NotEqual("secret", cipher);
            Assert.Equal("secret", manager.Decrypt(cipher));
            Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() => new SymmetricManager("other").Decrypt(cipher));
        }
    }
}
