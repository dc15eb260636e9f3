/*
 * Two bool flags, ShowInitializingSdkLoader and IsSdkInitializationSuccessful, both false by
 * default.
 */
namespace PelvaTec.App.Models
{
    public class OnShowInitializingSdkLoader
    {
        public bool IsSdkInitializationSuccessful { get; set; }

        public bool ShowInitializingSdkLoader { get; set; }
    }
}
