using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PelvaTec.Entity.Exceptions;
using PelvaTec.Entity.Models;
using PelvaTec.Service.Contracts;

namespace PelvaTec.App.Helper
{
    /// <summary>
    /// Keeps the signed-in account current while the program runs: every
    /// <see cref="RefreshInterval"/> it fetches the profile, so a subscription that expires or an
    /// account that gets disabled is gated without a new sign-in, and a session the back end no
    /// longer accepts ends in a forced logout.
    /// </summary>
    public class BackgroundWorker
    {
        private static readonly TimeSpan RefreshInterval = TimeSpan.FromMinutes(15);

        private static readonly object TimerLock = new object();
        private static Timer _timer;
        private static int _isRefreshing;

        private readonly IDialerToServerService _dialerToServerService;

        public BackgroundWorker(IDialerToServerService dialerToServerService)
        {
            _dialerToServerService = dialerToServerService;
        }

        /// <summary>
        /// Starts the periodic refresh. It runs once per process: later calls (every launch of the
        /// sign-in screen) keep the running one.
        /// </summary>
        public void Initialize()
        {
            lock (TimerLock)
            {
                if (_timer == null)
                {
                    _timer = new Timer(async state => await RefreshAccount(), null, RefreshInterval, RefreshInterval);
                }
            }
        }

        /// <summary>
        /// One refresh, skipped while signed out or while another is running: the profile replaces
        /// the stored one (keeping the VPN password secret it does not carry) and the account flags
        /// are set again from the selected VPN username's status. A session the back end refuses ends
        /// in the forced logout that the back-end client requests.
        /// </summary>
        private async Task RefreshAccount()
        {
            if (!AtomModel.IsLoggedIn || Interlocked.Exchange(ref _isRefreshing, 1) == 1)
            {
                return;
            }
            try
            {
                var reply = await _dialerToServerService.GetUserProfile();
                if (reply?.body == null)
                {
                    return;
                }
                if (string.IsNullOrEmpty(reply.body.Secret))
                {
                    reply.body.Secret = Common.loginReply?.body?.Secret;
                }
                Common.loginReply = reply;
                AtomModel.Profile = reply;
                Common.VpnUsernames = reply.body.VPNUsers;

                string username = Common.SelectedVpnUsername?.username;
                if (username != null)
                {
                    Common.SelectedVpnUsername = reply.body.VPNUsers?.FirstOrDefault(x => string.Equals(x?.username, username, StringComparison.OrdinalIgnoreCase));
                    Common.SetDefaultUserValues(Common.SelectedVpnUsername);
                }
            }
            catch (ForceLogoutException)
            {
                // The back-end client has already asked the shell to log out.
            }
            catch (Exception ex)
            {
                PelvaTec.Service.Helper.Sentry.LoggingException(ex);
            }
            finally
            {
                Interlocked.Exchange(ref _isRefreshing, 0);
            }
        }
    }
}
