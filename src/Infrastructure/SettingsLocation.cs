using System;
using System.IO;

namespace PelvaTec.Infrastructure
{
    /// <summary>
    /// The folder of the user's settings, logs and cached files: the same folder as
    /// App.SettingsDirectory, reachable without loading the WPF application class.
    /// </summary>
    public static class SettingsLocation
    {
        public static string Directory { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuateVik");
    }
}
