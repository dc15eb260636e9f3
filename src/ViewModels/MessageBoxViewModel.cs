/*
 * A three-button dialog whose texts default to the account-expired message, with renew,
 * switch-account and not-now buttons; callers may overwrite any of the texts before showing it.
 * Each button records which one was pressed in MessageBoxResponse and then closes the dialog.
 */
using Caliburn.Micro;
using PelvaTec.App.Models;
using PelvaTec.App.Properties;

namespace PelvaTec.App.ViewModels
{
    public class MessageBoxViewModel : Screen
    {
        #region Properties

        public string PrimaryButtonText { get; set; }
        public string SecondaryButtonText { get; set; }

        public string TertiaryButtonText { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Stays null until a button is pressed, so closing the window any other way leaves it
        /// null.
        /// </summary>
        public MessageBoxResponse? MessageBoxResponse { get; internal set; }

        #endregion Properties

        #region Constructors

        public MessageBoxViewModel()
        {
            Title = Resources.AccountExpired;
            Message = Resources.AccountExpiredMessage;

            PrimaryButtonText = Resources.RenewNow;
            SecondaryButtonText = Resources.SwitchAccount;
            TertiaryButtonText = Resources.NotNow;
        }

        #endregion Constructors

        #region Methods

        public void PrimaryButton()
        {
            MessageBoxResponse = Models.MessageBoxResponse.Primary;
            // Only the primary button closes with a true dialog result. The other two both give
            // false, so callers must read MessageBoxResponse to tell them apart.
            TryClose(true);
        }

        public void SecondaryButton()
        {
            MessageBoxResponse = Models.MessageBoxResponse.Secondary;
            TryClose(false);
        }

        public void TertiaryButton()
        {
            MessageBoxResponse = Models.MessageBoxResponse.Tertiary;
            TryClose(false);
        }

        #endregion Methods
    }
}
