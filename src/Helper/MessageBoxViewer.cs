using Caliburn.Micro;
using PelvaTec.App.Interface;
using PelvaTec.App.Models;
using PelvaTec.App.ViewModels;
using System.Windows;

namespace PelvaTec.App.Helper
{
    /// <summary>
    /// Shows MessageBoxViewModel as a dialog through the window manager.
    /// </summary>
    public class MessageBoxViewer : IMessageBoxViewer
    {
        public MessageBoxResponse ShowAccountExpiredMessage(string message)
        {
            // The dialog is a window, so it is shown on the UI thread.
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                return dispatcher.Invoke(() => ShowAccountExpiredMessage(message));
            }

            var messageBox = IoC.Get<MessageBoxViewModel>();
            if (!string.IsNullOrEmpty(message))
            {
                messageBox.Message = message;
            }
            IoC.Get<IWindowManager>().ShowDialog(messageBox);

            // MessageBoxResponse stays null when the window is closed another way: that is Not now.
            return messageBox.MessageBoxResponse ?? MessageBoxResponse.Tertiary;
        }
    }
}
