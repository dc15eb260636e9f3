/*
 * Nine bool flags (success, centring, menu and six Show screens) and a UserName string; every flag
 * starts false and UserName null until set.
 */
namespace PelvaTec.App.Models
{
    public class OnLoginAttemptMessage
    {
        public bool IsCenter { get; set; }

        public bool IsLoginSuccessful { get; set; }

        public bool OpenMenu { get; set; }

        public bool ShowCodeScreen { get; set; }

        public bool ShowDashboard { get; set; }

        public bool ShowLogin { get; set; }

        public bool ShowProtocol { get; set; }

        public bool ShowSettings { get; set; }

        public bool ShowSplitTunneling { get; set; }

        public string UserName { get; set; }
    }
}
