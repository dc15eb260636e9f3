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
        private readonly ISymmetricManager symmetricManager;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public SettingsProvider(ISymmetricManager symmetricManager)
        {
            this.symmetricManager = symmetricManager;
            FilePath = Path.Combine(SettingsLocation.Directory, "user.settings");
            if (File.Exists(FilePath))
            {
                var saved = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath));
                foreach (var pair in saved ?? new Dictionary<string, string>())
                    values[pair.Key] = symmetricManager.Decrypt(pair.Value);
            }
        }

        public string FilePath { get; }

        public string Username { get => Get(nameof(Username)); set => values[nameof(Username)] = value; }

        public string Password { get => Get(nameof(Password)); set => values[nameof(Password)] = value; }

        public string AuthenticationJson { get => Get(nameof(AuthenticationJson)); set => values[nameof(AuthenticationJson)] = value; }

        public string LoginMethod { get => Get(nameof(LoginMethod)); set => values[nameof(LoginMethod)] = value; }

        public bool IsUserloginWithFusionAuthAfterUpdate
        {
            get => Get(nameof(IsUserloginWithFusionAuthAfterUpdate)) == bool.TrueString;
            set => values[nameof(IsUserloginWithFusionAuthAfterUpdate)] = value.ToString();
        }

        public void SaveSettings()
        {
            var saved = new Dictionary<string, string>();
            foreach (var pair in values)
                saved[pair.Key] = symmetricManager.Encrypt(pair.Value);
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(saved));
        }

        private string Get(string name) => values.TryGetValue(name, out var value) ? value : null;
    }
}
