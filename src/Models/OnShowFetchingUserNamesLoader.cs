/*
 * One bool, ShowFetchingUserNamesLoader, which is false unless set.
 */
namespace PelvaTec.App.Models
{
    public class OnShowFetchingUserNamesLoader
    {
        public bool ShowFetchingUserNamesLoader { get; set; }
    }
}
