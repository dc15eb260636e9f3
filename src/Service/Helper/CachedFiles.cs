using System;

namespace PelvaTec.Service.Helper
{
    public class CachedFiles
    {
        public string GetLocalizedFilename(string p0, object p1)
        {
            throw new NotImplementedException(); // GEN
        }

        public string RemoteConfig { get; set; }
    }
}
