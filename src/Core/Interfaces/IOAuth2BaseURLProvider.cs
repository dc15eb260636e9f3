using System.Threading.Tasks;

namespace PelvaTec.Core.Interfaces
{
    /// <summary>
    /// Where the OAuth2 sign-in service is and where it sends the browser back to.
    /// </summary>
    public interface IOAuth2BaseURLProvider
    {
        /// <summary>
        /// Base address of the sign-in service; its authorize and token endpoints lie under it.
        /// </summary>
        Task<string> GetOAuth2BaseURL();

        /// <summary>
        /// The redirect address the sign-in page sends the authorisation code to.
        /// </summary>
        Task<string> GetCallbackURL();
    }
}
