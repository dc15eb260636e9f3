using System;
using Newtonsoft.Json;

namespace PelvaTec.Core.Models
{
    /// <summary>
    /// The OAuth2 tokens of the signed-in session, as the sign-in service issued them. Kept in
    /// the settings as JSON between launches.
    /// </summary>
    public class Authentication
    {
        /// <summary>
        /// Lifetime of <see cref="Token"/> in seconds, counted from <see cref="TokenGenerationTime"/>.
        /// </summary>
        public int ExpiresIn { get; set; }

        public string RefreshToken { get; set; }

        /// <summary>
        /// Lifetime of <see cref="RefreshToken"/> in seconds.
        /// </summary>
        public int RefreshTokenExpiresIn { get; set; }

        /// <summary>
        /// The access token sent as the bearer token to the back end.
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// When the token was received, in UTC.
        /// </summary>
        public DateTime TokenGenerationTime { get; set; }

        public string TokenType { get; set; }

        /// <summary>
        /// The account (or, before a guest account exists, the anonymous session) the token is for.
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// True once the access token's lifetime has run out; it must then be refreshed.
        /// </summary>
        [JsonIgnore]
        public bool IsTokenExpired => DateTime.UtcNow >= TokenGenerationTime.ToUniversalTime().AddSeconds(ExpiresIn);
    }
}
