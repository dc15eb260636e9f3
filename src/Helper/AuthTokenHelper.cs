using System;
using System.Threading.Tasks;
using PelvaTec.Core.Interfaces;
using PelvaTec.Core.Models;

namespace PelvaTec.App.Helper
{
    public static class AuthTokenHelper
    {
        public static Task GenerateAuthToken(string p0)
        {
            throw new NotImplementedException(); // GEN
        }

        public static Task GenerateTokenFromRefreshToken(object p0)
        {
            throw new NotImplementedException(); // GEN
        }

        public static Task<Authentication> GetAuthToken()
        {
            throw new NotImplementedException(); // GEN
        }

        public static void IntiateTokenRequest(bool p0)
        {
            throw new NotImplementedException(); // GEN
        }

        public static bool IsAuthTokenAvailableInCache()
        {
            throw new NotImplementedException(); // GEN
        }

        public static void Logout()
        {
            throw new NotImplementedException(); // GEN
        }

        public static Authentication RetrieveAuthTokenFromCache()
        {
            throw new NotImplementedException(); // GEN
        }

        public static Task SetAccessibleCallbackURL(IOAuth2BaseURLProvider p0)
        {
            throw new NotImplementedException(); // GEN
        }

        public static Task SetAccessibleOAuth2URL(IOAuth2BaseURLProvider p0)
        {
            throw new NotImplementedException(); // GEN
        }

        public static void SetRetrievedTokenToAuthenticationManager(Authentication p0)
        {
            throw new NotImplementedException(); // GEN
        }
    }
}
