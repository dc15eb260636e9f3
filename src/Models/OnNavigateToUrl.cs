/*
 * Holds one UrlName string, which is null unless assigned.
 */
namespace PelvaTec.App.Models
{
    public class OnNavigateToUrl
    {
        public string UrlName { get; set; }
    }
}
