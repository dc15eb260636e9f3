using PelvaTec.App.Models;

namespace PelvaTec.App.Interface
{
    /// <summary>
    /// Shows the three-button account-expired prompt (MessageBoxViewModel).
    /// </summary>
    public interface IMessageBoxViewer
    {
        /// <summary>
        /// Shows the prompt with the given text and waits for the answer.
        /// </summary>
        /// <param name="message">The text shown; the prompt's default expired text when empty.</param>
        /// <returns>Primary (Renew now), Secondary (Switch account) or Tertiary (Not now, also
        /// when the prompt is closed without a choice).</returns>
        MessageBoxResponse ShowAccountExpiredMessage(string message);
    }
}
