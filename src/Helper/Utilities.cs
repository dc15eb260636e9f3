using System;
using System.IO;
using Microsoft.Win32;

namespace PelvaTec.App.Helper
{
    /// <summary>
    /// The program's registration with Windows: the quatevik:// URI scheme (sign-in callback and
    /// app links) under HKCU\Software\Classes, with the version that registered it.
    /// </summary>
    public static class Utilities
    {
        private const string UriScheme = "quatevik";
        private const string SchemeKeyPath = @"Software\Classes\" + UriScheme;
        private const string ExeNameValue = "ExeName";
        private const string VersionValue = "Version";

        /// <summary>
        /// The version that last registered this program; null when it is not registered (or the
        /// scheme belongs to another program).
        /// </summary>
        public static string GetLastAppVersion(string exeName)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(SchemeKeyPath))
            {
                if (key == null || !IsRegisteredBy(key, exeName))
                {
                    return null;
                }
                return key.GetValue(VersionValue) as string;
            }
        }

        /// <summary>
        /// Registers quatevik:// to start this program with the link as its argument, and records
        /// the version.
        /// </summary>
        public static void RegisterProgram(string exeName, string version)
        {
            string exePath = Path.Combine(Common.ApplicationRootPath ?? AppDomain.CurrentDomain.BaseDirectory, exeName + ".exe");
            using (var key = Registry.CurrentUser.CreateSubKey(SchemeKeyPath))
            {
                key.SetValue(string.Empty, "URL:" + exeName + " Protocol");
                key.SetValue("URL Protocol", string.Empty);
                key.SetValue(ExeNameValue, exeName);
                key.SetValue(VersionValue, version ?? string.Empty);
                using (var icon = key.CreateSubKey("DefaultIcon"))
                {
                    icon.SetValue(string.Empty, "\"" + exePath + "\",0");
                }
                using (var command = key.CreateSubKey(@"shell\open\command"))
                {
                    command.SetValue(string.Empty, "\"" + exePath + "\" \"%1\"");
                }
            }
        }

        /// <summary>
        /// Removes this program's quatevik:// registration (another program's is left alone).
        /// </summary>
        public static void RemoveProgram(string exeName)
        {
            bool isOurs;
            using (var key = Registry.CurrentUser.OpenSubKey(SchemeKeyPath))
            {
                isOurs = key != null && IsRegisteredBy(key, exeName);
            }
            if (isOurs)
            {
                Registry.CurrentUser.DeleteSubKeyTree(SchemeKeyPath, false);
            }
        }

        private static bool IsRegisteredBy(RegistryKey key, string exeName)
        {
            string registered = key.GetValue(ExeNameValue) as string;
            return string.IsNullOrEmpty(exeName) || string.Equals(registered, exeName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
