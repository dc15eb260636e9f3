using System;

namespace PelvaTec.App.UserControls
{
    public class MessageBoxExtended
    {
        public static void closebox()
        {
            throw new NotImplementedException(); // GEN
        }

        public static Caliburn.Micro.IEventAggregator EventAggregator { get; set; }

        public static System.Windows.MessageBoxResult Show(string message, string caption = null, System.Windows.MessageBoxButton button = System.Windows.MessageBoxButton.OK, string image = null, bool p4 = false, string buttonOkayText = null, string buttonCancelText = null, bool isRetryable = false, bool isCustomTitle = false, bool isDelay = false, bool isShowUIButtonAsMessage = false, bool isUTB = false, bool p12 = false, bool p13 = false)
        {
            throw new NotImplementedException(); // GEN
        }

        public static void StopTimer()
        {
            throw new NotImplementedException(); // GEN
        }
    }
}
