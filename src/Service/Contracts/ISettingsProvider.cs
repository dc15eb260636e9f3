
/*
 * Exposes sign-in values (username, password, login method, authentication JSON and one boolean
 * flag) as read-write properties beside a SaveSettings call.
 */
namespace PelvaTec.Service.Contracts
{
    public interface ISettingsProvider
    {
        string AuthenticationJson { get; set; }
        bool IsUserloginWithFusionAuthAfterUpdate { get; set; }
        string LoginMethod { get; set; }
        string Password { get; set; }
        void SaveSettings();
        string Username { get; set; }
    }
}
