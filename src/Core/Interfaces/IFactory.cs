namespace PelvaTec.Core.Interfaces
{
    /// <summary>
    /// Makes the authentication manager that holds the signed-in session's token.
    /// </summary>
    public interface IFactory
    {
        /// <summary>
        /// The one manager of this factory; made on first use.
        /// </summary>
        AuthenticationManager GetAuthenticationManager();
    }
}
