using System;
using System.Threading.Tasks;

namespace PelvaTec.ThirdPartyInstallerLauncher
{
    public class DependenciesInstaller
    {
        public Task<int> InstallDependencies()
        {
            throw new NotImplementedException(); // GEN
        }
    }
}
