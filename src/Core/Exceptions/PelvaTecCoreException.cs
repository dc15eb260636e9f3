using System;

namespace PelvaTec.Core.PelvaTec.Core.Exceptions
{
    public class PelvaTecCoreException : System.Exception
    {
        public int ErrorCode { get; set; }
    }
}
