namespace PelvaTec.Core.Models
{
    public class Authentication
    {
        public object ExpiresIn { get; set; }

        public object RefreshToken { get; set; }

        public object RefreshTokenExpiresIn { get; set; }

        public string Token { get; set; }

        public object TokenGenerationTime { get; set; }

        public object TokenType { get; set; }

        public string UserId { get; set; }

        public bool IsTokenExpired { get; set; }
    }
}
