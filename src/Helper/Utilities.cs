using System;

namespace PelvaTec.App.Helper
{
    public static class Utilities
    {
        public static string GetLastAppVersion(string p0)
        {
            throw new NotImplementedException(); // GEN
        }

        public static void RegisterProgram(string p0, string p1)
        {
            throw new NotImplementedException(); // GEN
        }

        public static void RemoveProgram(string p0)
        {
            throw new NotImplementedException(); // GEN
        }
    }
}
