/*
 * Keeps the user's sign-in settings in memory as decrypted strings, loaded once from user.settings
 * in the constructor and written back only by SaveSettings. Setters change the dictionary alone,
 * so a change is lost unless SaveSettings runs afterwards. One lock guards the dictionary for
 * reads, writes and saving.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using PelvaTec.Descifrar.Infrastructure;
using PelvaTec.Service.Contracts;

namespace PelvaTec.Infrastructure
{
    /// <summary>
    /// The signed-in user's settings, kept in one file under the settings directory with every
    /// value encrypted by the symmetric manager.
    /// </summary>
    public class SettingsProvider : ISettingsProvider
    {
        private readonly object sync = new object();
        private readonly ISymmetricManager symmetricManager;
        /// <summary>
        /// Plain-text values keyed by property name; a name missing here reads as null.
        /// </summary>
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private readonly string filePath;

        public SettingsProvider(ISymmetricManager symmetricManager)
        {
            this.symmetricManager = symmetricManager;
            filePath = Path.Combine(SettingsLocation.Directory, "user.settings");
            if (File.Exists(filePath))
            {
                // A file holding JSON null gives null, which the loop treats as no values;
                // malformed JSON throws out of the constructor.
                var saved = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(filePath));
                foreach (var pair in saved ?? new Dictionary<string, string>())
                {
                    values[pair.Key] = symmetricManager.Decrypt(pair.Value);
                }
            }
        }

        public string Username { get => Get(nameof(Username)); set => Set(nameof(Username), value); }

        public string Password { get => Get(nameof(Password)); set => Set(nameof(Password), value); }

        public string AuthenticationJson { get => Get(nameof(AuthenticationJson)); set => Set(nameof(AuthenticationJson), value); }

        public string LoginMethod { get => Get(nameof(LoginMethod)); set => Set(nameof(LoginMethod), value); }

        public bool IsUserloginWithFusionAuthAfterUpdate
        {
            // Stored as bool.ToString(), "True" or "False"; a missing value reads as false, and
            // only an exact "True" counts as true.
            get => Get(nameof(IsUserloginWithFusionAuthAfterUpdate)) == bool.TrueString;
            set => Set(nameof(IsUserloginWithFusionAuthAfterUpdate), value.ToString());
        }

        public void SaveSettings()
        {
            lock (sync)
            {
                var saved = new Dictionary<string, string>();
                foreach (var pair in values)
                {
                    // Each value is encrypted again on every save, and the whole file is
                    // rewritten.
                    saved[pair.Key] = symmetricManager.Encrypt(pair.Value);
                }
                // Creates the settings folder when it is absent, so the first save does not fail.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                File.WriteAllText(filePath, JsonConvert.SerializeObject(saved));
            }
        }

        private string Get(string name)
        {
            lock (sync)
            {
                return values.TryGetValue(name, out var value) ? value : null;
            }
        }

        private void Set(string name, string value)
        {
            lock (sync)
            {
                values[name] = value;
            }
        }
    }
}
