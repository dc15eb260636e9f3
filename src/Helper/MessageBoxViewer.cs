using Caliburn.Micro;
using PelvaTec.App.Interface;
using PelvaTec.App.Models;
using PelvaTec.App.ViewModels;

namespace PelvaTec.App.Helper
{
    /// <summary>
    /// Shows MessageBoxViewModel as a dialog through the window manager.
    /// </summary>
    public class MessageBoxViewer : IMessageBoxViewer
    {
        public MessageBoxResponse ShowAccountExpiredMessage(string message)
        {
            var messageBox = IoC.Get<MessageBoxViewModel>();
            if (!string.IsNullOrEmpty(message))
            {
                messageBox.Message = message;
            }
            // The dialog is a window, so it is shown on the UI thread.
            Execute.OnUIThread(() => IoC.Get<IWindowManager>().ShowDialog(messageBox));

            // Renew now opens the renewal page (the news service's for its accounts).
            if (messageBox.MessageBoxResponse == MessageBoxResponse.Primary)
            {
                BrowserHelper.OpenBrowser(string.Empty, Common.IsElteNia ? "https://www.newsservice.example/" : Common.GenerateLink("https://www.vpnplatform.example/applinks/home?_username__uuid__token_"));
            }

            // MessageBoxResponse stays null when the window is closed another way: that is Not now.
            return messageBox.MessageBoxResponse ?? MessageBoxResponse.Tertiary;
        }
    }
}
