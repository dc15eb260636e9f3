using System;

namespace PelvaTec.App.Helper
{
    public static class BrowserHelper
    {
        public static void OpenBrowser(string title = null, string url = null, bool p2 = false)
        {
            throw new NotImplementedException(); // GEN
        }
    }
}
