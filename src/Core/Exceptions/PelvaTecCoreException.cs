namespace PelvaTec.Core.PelvaTec.Core.Exceptions
{
    public class PelvaTecCoreException : System.Exception
    {
        /// <summary>
        /// A failure the back end reported, with the code it gave (an HTTP status code here).
        /// </summary>
        public PelvaTecCoreException(string message, int errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; set; }
    }
}
