using System;
using System.IO;
using System.Net.Http;
using PelvaTec.Service.Contracts;

namespace PelvaTec.Service
{
    /// <summary>
    /// Keeps the remote files the screens show (remote configuration, device set-up, add-on
    /// details…) on disk. Initialize refreshes every cached file from {base address}files/{name};
    /// GetContent reads the cached copy and fetches a file that is not cached yet.
    /// </summary>
    public class CachingService : ICachingService
    {
        private static readonly HttpClient client = new HttpClient();

        public CachingService(string directory)
        {
            Directory = directory;
        }

        public string Directory { get; }

        public void Initialize()
        {
            System.IO.Directory.CreateDirectory(Directory);
            foreach (var file in System.IO.Directory.GetFiles(Directory))
                Fetch(Path.GetFileName(file));
        }

        public string GetContent(string name)
        {
            var path = Path.Combine(Directory, name);
            if (!File.Exists(path))
                Fetch(name);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        private void Fetch(string name)
        {
            try
            {
                var url = new Uri(new Uri(App.Properties.Settings.Default.BackendBaseUrl), "files/" + Uri.EscapeDataString(name));
                var response = client.GetAsync(url).GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                    return;
                var content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                System.IO.Directory.CreateDirectory(Directory);
                File.WriteAllText(Path.Combine(Directory, name), content);
            }
            catch (HttpRequestException)
            {
                // Offline: the cached copy, if any, stays in use.
            }
        }
    }
}
