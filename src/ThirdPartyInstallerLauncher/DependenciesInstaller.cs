using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using VpnSdk;

namespace PelvaTec.ThirdPartyInstallerLauncher
{
    /// <summary>
    /// Checks what the VPN SDK needs on this machine before it can start. The SDK brings no
    /// drivers or services to install; it needs its catalogue next to the program, which comes
    /// with the program and cannot be put back from here.
    /// </summary>
    public class DependenciesInstaller
    {
        /// <summary>
        /// Everything the SDK needs is in place.
        /// </summary>
        public const int Success = 0;

        /// <summary>
        /// The SDK's catalogue is missing (Win32 ERROR_FILE_NOT_FOUND).
        /// </summary>
        public const int CatalogueMissing = 2;

        /// <summary>
        /// The SDK's catalogue cannot be read (Win32 ERROR_INVALID_DATA).
        /// </summary>
        public const int CatalogueUnreadable = 13;

        /// <summary>
        /// Returns <see cref="Success"/> when the SDK can start, otherwise the code of what is
        /// missing.
        /// </summary>
        public Task<int> InstallDependencies()
        {
            return Task.Run(() =>
            {
                var path = Catalogue.DefaultPath;
                if (!File.Exists(path))
                {
                    return CatalogueMissing;
                }
                try
                {
                    Catalogue.Load(path);
                    return Success;
                }
                catch (Exception exception)
                {
                    Trace.TraceError("DependenciesInstaller: " + exception);
                    return CatalogueUnreadable;
                }
            });
        }
    }
}
