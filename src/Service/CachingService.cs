using System;
using System.IO;
using System.Net.Http;
using PelvaTec.Service.Contracts;

namespace PelvaTec.Service
{
    /// <summary>
    /// Keeps the remote files the screens show (device set-up, add-on details…) on disk.
    /// Initialize refreshes every cached file from {base address}files/{name}; GetContent reads
    /// the cached copy and fetches a file that is not cached yet.
    /// </summary>
    public class CachingService : ICachingService
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly object sync = new object();
        private readonly string directory;

        public CachingService(string directory)
        {
            this.directory = directory;
        }

        public void Initialize()
        {
            Directory.CreateDirectory(directory);
            foreach (var file in Directory.GetFiles(directory))
            {
                Fetch(Path.GetFileName(file));
            }
        }

        public string GetContent(string name)
        {
            var path = Path.Combine(directory, name);
            if (!File.Exists(path))
            {
                Fetch(name);
            }
            lock (sync)
            {
                return File.Exists(path) ? File.ReadAllText(path) : null;
            }
        }

        private void Fetch(string name)
        {
            try
            {
                var url = new Uri(new Uri(App.Properties.Settings.Default.BackendBaseUrl), "files/" + Uri.EscapeDataString(name));
                using (var response = client.GetAsync(url).GetAwaiter().GetResult())
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        return;
                    }
                    var content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    lock (sync)
                    {
                        Directory.CreateDirectory(directory);
                        File.WriteAllText(Path.Combine(directory, name), content);
                    }
                }
            }
            catch (Exception)
            {
                // Offline or unreadable: the cached copy, if any, stays in use.
            }
        }
    }
}
