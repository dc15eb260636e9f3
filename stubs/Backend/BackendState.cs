// Stand-in for the back-end servers' data: the account database (web and guest accounts, VPN
// usernames, subscriptions, add-ons, dedicated IPs), the OAuth2 sign-in service's codes and
// tokens, the notification store, the help-desk tickets, the update feed's releases, the
// analytics intake's events and the events Sentry received. Everything is held in memory for one
// run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Stubs.Backend
{
    public class VpnUser
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public DateTime? Expiry { get; set; }
        public bool Disabled { get; set; }
        public bool Inactive { get; set; }
        public string ExpiryReason { get; set; }
        public bool IsSelected { get; set; }

        /// <summary>
        /// "DISABLED", "INACTIVE", "EXPIRED" (expiry passed) or "active"; a disabled, inactive or
        /// expired account gives its own status.
        /// </summary>
        public string Status(Account account, DateTime now)
        {
            var accountStatus = account.Status(now);
            if (accountStatus != "active")
            {
                return accountStatus;
            }
            if (Disabled)
            {
                return "DISABLED";
            }
            if (Inactive)
            {
                return "INACTIVE";
            }
            if (Expiry.HasValue && Expiry.Value <= now)
            {
                return "EXPIRED";
            }
            return "active";
        }
    }

    public class Addon
    {
        public string Slug { get; set; }
        public string Title { get; set; }
        public DateTime Expiry { get; set; }
    }

    public class DedicatedIp
    {
        public string Ip { get; set; }
        public string Host { get; set; }
        public string CountryIso { get; set; }
    }

    public class Notification
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string PrimaryAction { get; set; }
        public string PrimaryDestination { get; set; }
        public string PrimaryTitle { get; set; }
        public bool IsRead { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    public class Account
    {
        public int Number { get; set; }
        public string UserId { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public bool IsGuest { get; set; }
        /// <summary>OAuth2 subject of the anonymous session a guest account was made for.</summary>
        public string DeviceSubject { get; set; }
        /// <summary>"free", "guest" or a paid plan such as "premium".</summary>
        public string Plan { get; set; }
        public string BillingCycle { get; set; }
        public string BillingPlan { get; set; }
        public DateTime? SubscriptionExpiry { get; set; }
        public bool Disabled { get; set; }
        public bool Inactive { get; set; }
        public bool PaymentFailed { get; set; }
        public string PaymentGateway { get; set; }
        public bool IsMigrated { get; set; } = true;
        public bool PasswordManager { get; set; }
        public int? DesiredOutcome { get; set; }
        public string ReferralCode { get; set; }
        public List<Addon> Addons { get; } = new List<Addon>();
        public List<VpnUser> VpnUsers { get; } = new List<VpnUser>();
        public DedicatedIp DedicatedIp { get; set; }
        /// <summary>The ports the port_forwarding add-on forwards.</summary>
        public List<int> ForwardedPorts { get; } = new List<int>();
        public List<Notification> Notifications { get; } = new List<Notification>();

        public bool IsFreemium => Plan == "free" || Plan == "guest";

        public bool IsExpired(DateTime now) => SubscriptionExpiry.HasValue && SubscriptionExpiry.Value <= now;

        /// <summary>
        /// "DISABLED", "INACTIVE", "EXPIRED" or "active".
        /// </summary>
        public string Status(DateTime now)
        {
            if (Disabled)
            {
                return "DISABLED";
            }
            if (Inactive)
            {
                return "INACTIVE";
            }
            return IsExpired(now) ? "EXPIRED" : "active";
        }

        public bool HasActiveAddon(string slug, DateTime now) => Addons.Any(x => x.Slug == slug && x.Expiry > now);
    }

    /// <summary>
    /// An authorisation code, access token or refresh token the sign-in service issued.
    /// </summary>
    public class Grant
    {
        public string Value { get; set; }
        public string Subject { get; set; }
        public string ClientId { get; set; }
        public string RedirectUri { get; set; }
        public DateTime Expires { get; set; }
        public bool Revoked { get; set; }
    }

    public class Ticket
    {
        public string Id { get; set; }
        public string AccountUserId { get; set; }
        public string Email { get; set; }
        public string Message { get; set; }
        public string VpnUsername { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    public class TrackedEvent
    {
        public string Event { get; set; }
        public string DistinctId { get; set; }
        public Dictionary<string, object> Properties { get; set; }
        public DateTime ReceivedAt { get; set; }
    }

    public class SentryEvent
    {
        public string Type { get; set; }
        public string Message { get; set; }
    }

    public class Release
    {
        public string Channel { get; set; }
        public Version Version { get; set; }
        public string Url { get; set; }
    }

    public class DislikeReason
    {
        public string Title { get; set; }
        public string Placeholder { get; set; }
        public bool IsReasonRequired { get; set; }
    }

    public class TroubleshootError
    {
        public int Code { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string Cta { get; set; }
        public string Action { get; set; }
        public string Url { get; set; }
    }

    public class FreemiumCountry
    {
        public string Iso2 { get; set; }
        public bool IsRecommended { get; set; }
    }

    public class SetupDevice
    {
        public string Title { get; set; }
        public string Url { get; set; }
        public string Icon { get; set; }
    }

    /// <summary>
    /// The stand-in's whole state. Lock <see cref="Sync"/> while reading or changing it from
    /// outside the server.
    /// </summary>
    public class BackendState
    {
        public object Sync { get; } = new object();

        public int AccessTokenLifetimeSeconds { get; set; } = 3600;
        public int RefreshTokenLifetimeSeconds { get; set; } = 30 * 24 * 3600;
        private int CodeLifetimeSeconds { get; set; } = 300;

        public List<Account> Accounts { get; } = new List<Account>();
        public Dictionary<string, Grant> Codes { get; } = new Dictionary<string, Grant>();
        private Dictionary<string, Grant> AccessTokens { get; } = new Dictionary<string, Grant>();
        public Dictionary<string, Grant> RefreshTokens { get; } = new Dictionary<string, Grant>();
        public List<Ticket> Tickets { get; } = new List<Ticket>();
        public List<TrackedEvent> Events { get; } = new List<TrackedEvent>();
        public List<SentryEvent> SentryEvents { get; } = new List<SentryEvent>();
        public List<Release> Releases { get; } = new List<Release>();
        public List<DislikeReason> DislikeReasons { get; } = new List<DislikeReason>();
        public List<TroubleshootError> TroubleshootErrors { get; } = new List<TroubleshootError>();
        public List<FreemiumCountry> FreemiumCountries { get; } = new List<FreemiumCountry>();
        public List<SetupDevice> SetupDevices { get; } = new List<SetupDevice>();
        /// <summary>Remote files by name, served at /files/{name}.</summary>
        public Dictionary<string, string> Files { get; } = new Dictionary<string, string>();

        private int nextAccountNumber = 1000;
        private int nextTicketNumber = 5000;
        private int nextNotificationNumber = 1;

        /// <summary>
        /// The data a fresh server starts with: one free web account, the catalogues the app
        /// reads and the current release.
        /// </summary>
        public static BackendState CreateSeeded()
        {
            var state = new BackendState();
            state.AddWebAccount("demo@quatevik.test", "quatevik-demo");
            state.FreemiumCountries.Add(new FreemiumCountry { Iso2 = "US", IsRecommended = true });
            state.FreemiumCountries.Add(new FreemiumCountry { Iso2 = "NL" });
            state.FreemiumCountries.Add(new FreemiumCountry { Iso2 = "DE" });
            state.SetupDevices.Add(new SetupDevice { Title = "iOS", Url = "https://www.softvendor.example/download/ios", Icon = "ic_ios" });
            state.SetupDevices.Add(new SetupDevice { Title = "Android", Url = "https://www.softvendor.example/download/android", Icon = "ic_android" });
            state.SetupDevices.Add(new SetupDevice { Title = "macOS", Url = "https://www.softvendor.example/download/mac", Icon = "ic_mac" });
            state.Files["dedicated-ip-addon-details_en.html"] = "<h1>Dedicated IP</h1><p>An IP address of your own, in the country you choose.</p>";
            state.Files["password-manager-addon-details_en.html"] = "<h1>Password Manager</h1><p>Keep your passwords safe on every device.</p>";
            state.DislikeReasons.Add(new DislikeReason { Title = "Slow speed" });
            state.DislikeReasons.Add(new DislikeReason { Title = "Connection dropped" });
            state.DislikeReasons.Add(new DislikeReason { Title = "Other", IsReasonRequired = true, Placeholder = "Tell us what went wrong" });
            state.TroubleshootErrors.Add(new TroubleshootError { Code = 5001, Title = "Connection failed", Message = "The VPN server did not answer. Error code:", Action = "None" });
            state.TroubleshootErrors.Add(new TroubleshootError { Code = 5059, Title = "Session limit reached", Message = "Your dedicated IP is in use on another device.", Cta = "Contact support", Action = "Link", Url = "https://www.softvendor.example/support/" });
            state.Releases.Add(new Release { Channel = "PRODUCTION", Version = new Version(1, 0, 0), Url = "https://www.softvendor.example/download/windows/QuateVik-1.0.0.exe" });
            return state;
        }

        #region Accounts

        /// <summary>
        /// A free web account with one VPN username and a welcome notification.
        /// </summary>
        public Account AddWebAccount(string email, string password)
        {
            lock (Sync)
            {
                var account = NewAccount("free");
                account.Email = email;
                account.Password = password;
                account.PaymentGateway = "none";
                account.VpnUsers.Add(NewVpnUser("qv" + account.Number));
                AddNotification(account, "Welcome to QuateVik", "Connect with one click from the home screen.", "quick-connect", null, "Connect now");
                return account;
            }
        }

        /// <summary>
        /// A guest account for the anonymous session <paramref name="subject"/>.
        /// </summary>
        public Account AddGuestAccount(string subject)
        {
            lock (Sync)
            {
                var account = NewAccount("guest");
                account.IsGuest = true;
                account.DeviceSubject = subject;
                account.PaymentGateway = "none";
                account.VpnUsers.Add(NewVpnUser("guest" + account.Number));
                AddNotification(account, "You are browsing as a guest", "Create an account to unlock every location.", "open-url", "https://www.softvendor.example/vpn/", "Create account");
                return account;
            }
        }

        public VpnUser NewVpnUser(string username)
        {
            return new VpnUser { Username = username, Password = RandomToken(12) };
        }

        public Notification AddNotification(Account account, string title, string description, string action, string destination, string actionTitle)
        {
            lock (Sync)
            {
                var notification = new Notification
                {
                    Id = "n" + nextNotificationNumber++,
                    Title = title,
                    Description = description,
                    PrimaryAction = action,
                    PrimaryDestination = destination,
                    PrimaryTitle = actionTitle,
                    CreatedAt = DateTime.UtcNow
                };
                account.Notifications.Add(notification);
                return notification;
            }
        }

        private Account NewAccount(string plan)
        {
            var account = new Account
            {
                Number = nextAccountNumber++,
                UserId = Guid.NewGuid().ToString(),
                Plan = plan,
                ReferralCode = RandomToken(6).ToLowerInvariant()
            };
            Accounts.Add(account);
            return account;
        }

        public Account FindBySubject(string subject)
        {
            return Accounts.FirstOrDefault(x => x.UserId == subject || x.DeviceSubject == subject);
        }

        #endregion

        #region Sign-in service

        /// <summary>
        /// Issues a single-use authorisation code for <paramref name="subject"/>, bound to the
        /// client and, when given, to the redirect address.
        /// </summary>
        public string IssueCode(string subject, string clientId, string redirectUri)
        {
            lock (Sync)
            {
                var code = RandomToken(24);
                Codes[code] = new Grant { Value = code, Subject = subject, ClientId = clientId, RedirectUri = redirectUri, Expires = DateTime.UtcNow.AddSeconds(CodeLifetimeSeconds) };
                return code;
            }
        }

        /// <summary>
        /// A new access and refresh token pair for <paramref name="subject"/>.
        /// </summary>
        public (Grant access, Grant refresh) IssueTokens(string subject, string clientId)
        {
            lock (Sync)
            {
                var now = DateTime.UtcNow;
                var access = new Grant { Value = RandomToken(32), Subject = subject, ClientId = clientId, Expires = now.AddSeconds(AccessTokenLifetimeSeconds) };
                var refresh = new Grant { Value = RandomToken(32), Subject = subject, ClientId = clientId, Expires = now.AddSeconds(RefreshTokenLifetimeSeconds) };
                AccessTokens[access.Value] = access;
                RefreshTokens[refresh.Value] = refresh;
                return (access, refresh);
            }
        }

        /// <summary>
        /// The subject of a valid access token, or null when it is unknown, revoked or expired.
        /// </summary>
        public string CheckAccessToken(string token)
        {
            lock (Sync)
            {
                if (token == null || !AccessTokens.TryGetValue(token, out var grant))
                {
                    return null;
                }
                return !grant.Revoked && grant.Expires > DateTime.UtcNow ? grant.Subject : null;
            }
        }

        /// <summary>
        /// Refuses every token and refresh token issued for the account, as a sign-out on the
        /// server or a password change does.
        /// </summary>
        public void RevokeSessions(Account account)
        {
            lock (Sync)
            {
                foreach (var grant in AccessTokens.Values.Concat(RefreshTokens.Values))
                {
                    if (grant.Subject == account.UserId || grant.Subject == account.DeviceSubject)
                    {
                        grant.Revoked = true;
                    }
                }
            }
        }

        #endregion

        #region Help desk

        public Ticket AddTicket(Account account, string message, string vpnUsername)
        {
            lock (Sync)
            {
                var ticket = new Ticket
                {
                    Id = "QV-" + nextTicketNumber++,
                    AccountUserId = account.UserId,
                    Email = account.Email,
                    Message = message,
                    VpnUsername = vpnUsername,
                    CreatedAt = DateTime.UtcNow
                };
                Tickets.Add(ticket);
                return ticket;
            }
        }

        #endregion

        public static string RandomToken(int bytes)
        {
            var data = new byte[bytes];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(data);
            }
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', 'A').Replace('/', 'B');
        }
    }
}
