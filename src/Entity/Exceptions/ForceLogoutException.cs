namespace PelvaTec.Entity.Exceptions
{
    /// <summary>
    /// The back end refused the session (its token is missing, expired beyond refresh or
    /// revoked): the user must sign in again.
    /// </summary>
    public class ForceLogoutException : System.Exception
    {
        public ForceLogoutException(string message) : base(message)
        {
        }
    }
}
