/*
 * Carries a single GrantCode string, which is null until assigned.
 */
namespace PelvaTec.App.Models
{
    public class OnLoginWithGrantCodeRequest
    {
        public string GrantCode { get; set; }
    }
}
