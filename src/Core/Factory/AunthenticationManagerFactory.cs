using System;
using PelvaTec.Core.Interfaces;

namespace PelvaTec.Core.Factory
{
    public class AunthenticationManagerFactory : IFactory
    {
        /// <summary>
        /// The OAuth2 client id under which the sign-in service knows this app.
        /// </summary>
        public const string ClientId = "quatevik-windows";

        private readonly Lazy<AuthenticationManager> manager = new Lazy<AuthenticationManager>(() => new AuthenticationManager(ClientId));

        public AuthenticationManager GetAuthenticationManager()
        {
            return manager.Value;
        }
    }
}
