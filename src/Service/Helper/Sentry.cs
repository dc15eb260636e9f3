using System;

namespace PelvaTec.Service.Helper
{
    public static class Sentry
    {
        public static void LoggingException(System.Exception p0)
        {
            throw new NotImplementedException(); // GEN
        }
    }
}
