using Caliburn.Micro;
using PelvaTec.App.Models;

namespace PelvaTec.App.ViewModels
{
    /// <summary>
    /// Screen where the user types the sign-in code shown by the web sign-in page, for when the
    /// browser cannot hand the code back to the app. AuthenticationViewModel does the sign-in.
    /// </summary>
    public class AuthenticationCodeViewModel : Screen
    {
        #region Fields

        private readonly IEventAggregator _events;
        private string _authenticationCode;

        #endregion Fields

        #region Constructor

        public AuthenticationCodeViewModel(IEventAggregator events)
        {
            _events = events;
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// The code as typed. CanLogin follows it.
        /// </summary>
        public string AuthenticationCode
        {
            get { return _authenticationCode; }
            set
            {
                _authenticationCode = value;
                NotifyOfPropertyChange(() => AuthenticationCode);
                NotifyOfPropertyChange(() => CanLogin);
            }
        }

        /// <summary>
        /// Same rule as the sign-in screen's CanLogin: an empty field cannot be sent.
        /// </summary>
        public bool CanLogin => !string.IsNullOrEmpty(AuthenticationCode);

        #endregion Properties

        #region Methods

        /// <summary>
        /// Hands the code to AuthenticationViewModel, which exchanges it for a token and brings
        /// its own screen back while it signs in.
        /// </summary>
        public async void Login()
        {
            if (!CanLogin)
            {
                return;
            }

            await _events.PublishOnUIThreadAsync(new OnLoginWithGrantCodeRequest
            {
                GrantCode = AuthenticationCode.Trim()
            });
        }

        /// <summary>
        /// Back to the sign-in screen without signing in.
        /// </summary>
        public async void Cancel()
        {
            AuthenticationCode = string.Empty;
            await _events.PublishOnUIThreadAsync(new OnViewActivateLoginScreenOnCancelRequest());
        }

        #endregion Methods
    }
}
