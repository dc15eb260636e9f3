// Stand-in for the back-end servers the app talks to: the account API (/api/...), the OAuth2
// sign-in service (/oauth2/authorize, /oauth2/token), the notification store, the help desk,
// the update feed (/update/latest), the analytics intake (POST /track) and Sentry's event upload
// (POST /api/{project}/envelope/). One HttpListener on 127.0.0.1; every answer is computed from
// BackendState and the request.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Backend
{
    public class BackendServer
    {
        private HttpListener listener;

        public BackendServer() : this(BackendState.CreateSeeded())
        {
        }

        public BackendServer(BackendState state)
        {
            State = state;
        }

        public BackendState State { get; }

        public int Port { get; private set; }

        /// <summary>
        /// The address to put in the app's BackendBaseUrl setting, e.g. http://127.0.0.1:5080/.
        /// </summary>
        public string BaseUrl => $"http://127.0.0.1:{Port}/";

        /// <summary>
        /// Starts listening on 127.0.0.1. Port 0 takes a free port.
        /// </summary>
        public void Start(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            Task.Run(AcceptLoop);
        }

        public void Stop()
        {
            var current = listener;
            listener = null;
            if (current != null && current.IsListening)
            {
                current.Stop();
                current.Close();
            }
        }

        private async Task AcceptLoop()
        {
            var current = listener;
            while (current != null && current.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await current.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }
                var _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = new Request(context);
            try
            {
                Route(request);
            }
            catch (Exception ex)
            {
                request.Json(500, new { header = new { response_code = 500, message = ex.Message } });
            }
        }

        private void Route(Request request)
        {
            var path = request.Path;
            var method = request.Method;

            if (path == "/oauth2/authorize" && method == "GET")
            {
                AuthorizePage(request);
            }
            else if (path == "/oauth2/authorize" && method == "POST")
            {
                AuthorizeSubmit(request);
            }
            else if (path == "/oauth2/token" && method == "POST")
            {
                Token(request);
            }
            else if (path == "/api/token-login" && method == "POST")
            {
                TokenLogin(request);
            }
            else if (path == "/api/migration/token" && method == "POST")
            {
                MigrationToken(request);
            }
            else if (path == "/update/latest" && method == "GET")
            {
                UpdateFeed(request);
            }
            else if (path == "/track" && method == "POST")
            {
                Track(request);
            }
            else if (path.StartsWith("/files/") && method == "GET")
            {
                RemoteFile(request);
            }
            else if (path.StartsWith("/api/") && path.EndsWith("/envelope") && method == "POST")
            {
                SentryEnvelope(request);
            }
            else if (path.StartsWith("/api/"))
            {
                Api(request);
            }
            else
            {
                request.Json(404, Header(404, "no such endpoint: " + method + " " + path));
            }
        }

        #region OAuth2 sign-in service

        private void AuthorizePage(Request request)
        {
            var query = request.Query;
            // Under OAuth 2.0, a bad response_type that comes with a usable redirect_uri is
            // reported by redirecting back with error=unsupported_response_type. This stub shows a
            // 400 page instead and never redirects.
            if (query.Get("response_type") != "code" || string.IsNullOrEmpty(query.Get("client_id")) || string.IsNullOrEmpty(query.Get("redirect_uri")))
            {
                request.Html(400, "<p>The sign-in request needs response_type=code, client_id and redirect_uri.</p>");
                return;
            }
            request.Html(200, SignInForm(query, null));
        }

        private void AuthorizeSubmit(Request request)
        {
            var form = request.Form();
            var email = form.Get("username")?.Trim();
            var password = form.Get("password");
            var clientId = form.Get("client_id");
            var redirectUri = form.Get("redirect_uri");
            if (string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(redirectUri))
            {
                request.Html(400, "<p>The sign-in request needs client_id and redirect_uri.</p>");
                return;
            }
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                request.Html(400, SignInForm(form, "Enter your e-mail and password."));
                return;
            }

            Account account;
            lock (State.Sync)
            {
                var existing = State.Accounts.FirstOrDefault(x => !x.IsGuest && string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase));
                if (form.Get("screen") == "signup")
                {
                    if (existing != null)
                    {
                        request.Html(409, SignInForm(form, "An account with this e-mail already exists."));
                        return;
                    }
                    account = State.AddWebAccount(email, password);
                }
                else
                {
                    if (existing == null || existing.Password != password)
                    {
                        request.Html(401, SignInForm(form, "Wrong e-mail or password."));
                        return;
                    }
                    account = existing;
                }
            }

            var code = State.IssueCode(account.UserId, clientId, redirectUri);
            var location = redirectUri + (redirectUri.Contains("?") ? "&" : "?") + "code=" + Uri.EscapeDataString(code);
            if (!string.IsNullOrEmpty(form.Get("state")))
            {
                location += "&state=" + Uri.EscapeDataString(form.Get("state"));
            }
            request.Redirect(location);
        }

        private static string SignInForm(Dictionary<string, string> fields, string error)
        {
            string Value(string name) => WebUtility.HtmlEncode(fields.Get(name) ?? string.Empty);
            var signup = fields.Get("screen") == "signup";
            var html = new StringBuilder();
            html.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>QuateVik</title></head><body>");
            html.Append(signup ? "<h1>Create your QuateVik account</h1>" : "<h1>Sign in to QuateVik</h1>");
            if (error != null)
            {
                html.Append("<p style=\"color:#b00\">").Append(WebUtility.HtmlEncode(error)).Append("</p>");
            }
            html.Append("<form method=\"post\" action=\"/oauth2/authorize\">");
            html.Append("<p><label>E-mail <input name=\"username\" type=\"email\" value=\"").Append(Value("username")).Append("\"></label></p>");
            html.Append("<p><label>Password <input name=\"password\" type=\"password\"></label></p>");
            foreach (var hidden in new[] { "client_id", "redirect_uri", "state", "screen" })
            {
                html.Append("<input type=\"hidden\" name=\"").Append(hidden).Append("\" value=\"").Append(Value(hidden)).Append("\">");
            }
            html.Append("<p><button type=\"submit\">").Append(signup ? "Create account" : "Sign in").Append("</button></p>");
            html.Append("</form></body></html>");
            return html.ToString();
        }

        private void Token(Request request)
        {
            var form = request.Form();
            var grantType = form.Get("grant_type");
            var clientId = form.Get("client_id");
            string subject;

            lock (State.Sync)
            {
                if (grantType == "authorization_code")
                {
                    var code = form.Get("code") ?? string.Empty;
                    // Under OAuth 2.0, a code used a second time is refused and the tokens already
                    // issued from it should be revoked. Here the code is removed on first use, so
                    // a reused code is simply unknown and earlier tokens stay valid.
                    if (!State.Codes.TryGetValue(code, out var grant))
                    {
                        TokenError(request, "invalid_grant", "unknown or already used code");
                        return;
                    }
                    State.Codes.Remove(code);
                    if (grant.Expires <= DateTime.UtcNow)
                    {
                        TokenError(request, "invalid_grant", "the code has expired");
                        return;
                    }
                    if (grant.ClientId != clientId || (grant.RedirectUri != null && grant.RedirectUri != form.Get("redirect_uri")))
                    {
                        TokenError(request, "invalid_grant", "the code was issued to another client or redirect address");
                        return;
                    }
                    subject = grant.Subject;
                }
                else if (grantType == "refresh_token")
                {
                    var value = form.Get("refresh_token") ?? string.Empty;
                    if (!State.RefreshTokens.TryGetValue(value, out var grant) || grant.Revoked || grant.Expires <= DateTime.UtcNow || grant.ClientId != clientId)
                    {
                        TokenError(request, "invalid_grant", "the refresh token is unknown, revoked or expired");
                        return;
                    }
                    // Refresh tokens are single use: the new pair replaces this one.
                    grant.Revoked = true;
                    subject = grant.Subject;
                }
                else
                {
                    TokenError(request, "unsupported_grant_type", "grant_type must be authorization_code or refresh_token");
                    return;
                }
            }

            var tokens = State.IssueTokens(subject, clientId);
            // OAuth 2.0 requires token responses to carry the header Cache-Control: no-store. This
            // stub sends no such header, with the token pair or with the errors.
            request.Json(200, new
            {
                access_token = tokens.access.Value,
                token_type = "Bearer",
                expires_in = State.AccessTokenLifetimeSeconds,
                refresh_token = tokens.refresh.Value,
                refresh_token_expires_in = State.RefreshTokenLifetimeSeconds,
                userId = subject
            });
        }

        private static void TokenError(Request request, string error, string description)
        {
            request.Json(400, new { error, error_description = description });
        }

        /// <summary>
        /// Starts an anonymous session (the device before any account exists) and hands back
        /// an authorisation code for it.
        /// </summary>
        private void TokenLogin(Request request)
        {
            var clientId = (string)request.JsonBody()["client_id"];
            if (string.IsNullOrEmpty(clientId))
            {
                request.Json(400, Header(400, "client_id is required"));
                return;
            }
            var subject = "device:" + BackendState.RandomToken(12);
            request.Json(200, new { body = new { code = State.IssueCode(subject, clientId, null) } });
        }

        /// <summary>
        /// Swaps the credentials of the old sign-in (e-mail and web password, or VPN username and
        /// VPN password) for a token pair.
        /// </summary>
        private void MigrationToken(Request request)
        {
            var body = request.JsonBody();
            var username = ((string)body["username"])?.Trim();
            var password = (string)body["password"];
            var clientId = (string)body["client_id"];
            Account account;
            lock (State.Sync)
            {
                account = State.Accounts.FirstOrDefault(x => !x.IsGuest && string.Equals(x.Email, username, StringComparison.OrdinalIgnoreCase) && x.Password == password)
                    ?? State.Accounts.FirstOrDefault(x => x.VpnUsers.Any(v => string.Equals(v.Username, username, StringComparison.OrdinalIgnoreCase) && v.Password == password));
            }
            if (account == null || string.IsNullOrEmpty(clientId))
            {
                request.Json(400, Header(400, "wrong username or password"));
                return;
            }
            var tokens = State.IssueTokens(account.UserId, clientId);
            request.Json(200, new { body = new { token = tokens.access.Value, refreshToken = tokens.refresh.Value } });
        }

        #endregion

        #region Update feed and analytics

        private void UpdateFeed(Request request)
        {
            var channel = request.Query.Get("channel") ?? "PRODUCTION";
            Release latest;
            lock (State.Sync)
            {
                latest = State.Releases
                    .Where(x => string.Equals(x.Channel, channel, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(x => x.Version)
                    .FirstOrDefault();
            }
            if (latest == null)
            {
                request.Json(404, Header(404, "no release on channel " + channel));
                return;
            }
            request.Json(200, new { version = latest.Version.ToString(), url = latest.Url, channel = latest.Channel });
        }

        /// <summary>
        /// The remote files the app caches: the device set-up list (from the same data as
        /// /api/setup-devices) and the pages held in State.Files.
        /// </summary>
        private void RemoteFile(Request request)
        {
            var name = Uri.UnescapeDataString(request.Path.Substring("/files/".Length));
            lock (State.Sync)
            {
                if (name == "setup-other-devices")
                {
                    request.Json(200, new { setup_devices = State.SetupDevices.Select(x => new { title = x.Title, url = x.Url, light_x1 = x.Icon }) });
                }
                else if (State.Files.TryGetValue(name, out var content))
                {
                    request.Html(200, content);
                }
                else
                {
                    request.Json(404, Header(404, "no such file: " + name));
                }
            }
        }

        private void Track(Request request)
        {
            var body = request.JsonBody();
            var name = (string)body["event"];
            if (string.IsNullOrEmpty(name))
            {
                request.Json(400, new { status = 0, error = "event is required" });
                return;
            }
            lock (State.Sync)
            {
                State.Events.Add(new TrackedEvent
                {
                    Event = name,
                    DistinctId = (string)body["distinct_id"],
                    Properties = (body["properties"] as JObject)?.ToObject<Dictionary<string, object>>() ?? new Dictionary<string, object>(),
                    ReceivedAt = DateTime.UtcNow
                });
            }
            request.Json(200, new { status = 1 });
        }

        /// <summary>
        /// A Sentry envelope: a header line, then each item's header line and payload line. Each
        /// event's exception (the outermost, listed last) is recorded.
        /// </summary>
        private void SentryEnvelope(Request request)
        {
            // Real Sentry refuses an envelope without a valid project key, but this stub accepts
            // any envelope. Sentry items may also state their payload length in the item header
            // and carry payloads with line breaks or binary data. This stub assumes every item is
            // exactly one header line followed by one payload line, so such an envelope is split
            // in the wrong places.
            var lines = request.Body().Split('\n');
            for (var i = 1; i + 1 < lines.Length; i += 2)
            {
                if ((string)JObject.Parse(lines[i])["type"] == "event")
                {
                    var exception = JObject.Parse(lines[i + 1]).SelectToken("exception.values")?.Last;
                    lock (State.Sync)
                    {
                        State.SentryEvents.Add(new SentryEvent { Type = (string)exception?["type"], Message = (string)exception?["value"] });
                    }
                }
            }
            request.Json(200, new { id = (string)JObject.Parse(lines[0])["event_id"] });
        }

        #endregion

        #region Account API

        private void Api(Request request)
        {
            var authorization = request.Headers["Authorization"];
            var token = authorization != null && authorization.StartsWith("Bearer ") ? authorization.Substring(7) : null;
            var subject = State.CheckAccessToken(token);
            if (subject == null)
            {
                request.Json(401, Header(401, "the access token is missing, expired or revoked"));
                return;
            }

            var path = request.Path;
            var method = request.Method;
            Account account;
            lock (State.Sync)
            {
                account = State.FindBySubject(subject);
            }

            if (path == "/api/guest-accounts" && method == "POST")
            {
                CreateGuest(request, subject, account);
                return;
            }
            if (account == null)
            {
                request.Json(404, Header(404, "no account belongs to this session"));
                return;
            }

            lock (State.Sync)
            {
                var now = DateTime.UtcNow;
                if (path == "/api/profile" && method == "GET")
                {
                    request.Json(200, new { header = Ok(), body = Profile(account, now) });
                }
                else if (path == "/api/vpn-users/authentication-key" && method == "POST")
                {
                    AuthenticationKey(request, account);
                }
                else if (path == "/api/dedicated-ip" && method == "GET")
                {
                    DedicatedIpInfo(request, account, now);
                }
                else if (path == "/api/port-forwarding" && method == "GET")
                {
                    var active = account.HasActiveAddon("port_forwarding", now);
                    request.Json(200, new { header = Ok(), body = new { is_available = active, ports = active ? account.ForwardedPorts : new List<int>() } });
                }
                else if (path == "/api/dedicated-ip/kill-session" && method == "POST")
                {
                    KillSession(request, account, now);
                }
                else if (path == "/api/freemium-countries" && method == "GET")
                {
                    request.Json(200, new { body = new { countries = State.FreemiumCountries.Select(x => new { iso2 = x.Iso2, is_recommended = x.IsRecommended }) } });
                }
                else if (path == "/api/refer-a-friend" && method == "GET")
                {
                    ReferAFriend(request, account);
                }
                else if (path == "/api/setup-devices" && method == "GET")
                {
                    request.Json(200, new { header = Ok(), body = new { setup_devices = State.SetupDevices.Select(x => new { title = x.Title, url = x.Url, light_x1 = x.Icon }) } });
                }
                else if (path == "/api/tickets" && method == "POST")
                {
                    CreateTicket(request, account);
                }
                else if (path == "/api/notifications" && method == "GET")
                {
                    request.Json(200, new { header = Ok(), body = new { notifications = account.Notifications.OrderByDescending(x => x.CreatedAt).Select(NotificationJson) } });
                }
                else if (path.StartsWith("/api/notifications/"))
                {
                    ChangeNotification(request, account);
                }
                else if (path == "/api/dislike-reasons" && method == "GET")
                {
                    request.Json(200, new { header = Ok(), body = new { reasons = State.DislikeReasons } });
                }
                else if (path == "/api/troubleshoot-errors" && method == "GET")
                {
                    request.Json(200, new { header = Ok(), body = new { errors = State.TroubleshootErrors } });
                }
                else
                {
                    request.Json(404, Header(404, "no such endpoint: " + method + " " + path));
                }
            }
        }

        private void CreateGuest(Request request, string subject, Account account)
        {
            if (account != null && !account.IsGuest)
            {
                request.Json(409, Header(409, "this session belongs to a web account"));
                return;
            }
            lock (State.Sync)
            {
                // A second request from the same anonymous session gets the guest it already has.
                account = account ?? State.AddGuestAccount(subject);
                request.Json(200, new { header = Ok(), body = Profile(account, DateTime.UtcNow) });
            }
        }

        private static object Profile(Account account, DateTime now)
        {
            var expired = account.IsExpired(now);
            return new
            {
                ActiveAddons = account.Addons.Where(x => x.Expiry > now).Select(x => new { x.Slug, x.Title, Expiry = x.Expiry.ToString("o") }),
                account.BillingCycle,
                account.BillingPlan,
                ClientId = account.Number.ToString(),
                ClientType = account.Plan,
                DaysRemaining = account.SubscriptionExpiry.HasValue && !expired ? (int)Math.Ceiling((account.SubscriptionExpiry.Value - now).TotalDays) : 0,
                account.DesiredOutcome,
                account.Email,
                ExpiryDate = account.SubscriptionExpiry?.ToString("o"),
                GracePeriod = account.PaymentFailed && !expired,
                IsExpired = expired,
                account.IsFreemium,
                account.IsMigrated,
                Method = account.IsGuest ? "Id" : "Fusion",
                account.PasswordManager,
                PaymentGateway = new { Name = account.PaymentGateway },
                // The profile spells an expired account "expired"; the VPN usernames keep "EXPIRED".
                Status = account.Status(now).Replace("EXPIRED", "expired"),
                account.UserId,
                Username = account.IsGuest ? account.VpnUsers.FirstOrDefault()?.Username : account.Email,
                VPNUsers = account.VpnUsers.Select(x =>
                {
                    var status = x.Status(account, now);
                    return new
                    {
                        billing_cycle = account.BillingCycle,
                        expiry_reason = status == "EXPIRED" ? x.ExpiryReason : null,
                        is_selected = x.IsSelected,
                        payment_gateway = account.PaymentGateway,
                        status,
                        username = x.Username
                    };
                })
            };
        }

        private static void AuthenticationKey(Request request, Account account)
        {
            var body = request.JsonBody();
            var username = (string)body["username"];
            var uuid = (string)body["uuid"];
            var vpnUser = account.VpnUsers.FirstOrDefault(x => string.Equals(x.Username, username, StringComparison.OrdinalIgnoreCase));
            if (vpnUser == null)
            {
                request.Json(404, Header(404, "the VPN username does not belong to this account"));
                return;
            }
            if (!string.IsNullOrEmpty(uuid) && uuid != account.UserId)
            {
                request.Json(403, Header(403, "the user id does not match the session"));
                return;
            }
            if (!account.IsMigrated)
            {
                request.Json(200, new { header = new { response_code = 1040, message = "the account is being migrated" }, body = new { is_migrated = false, password = (string)null } });
                return;
            }
            request.Json(200, new { header = Ok(), body = new { is_migrated = true, password = VpnPasswordCipher.Encrypt(vpnUser.Password) } });
        }

        private static void DedicatedIpInfo(Request request, Account account, DateTime now)
        {
            if (account.DedicatedIp == null || !account.HasActiveAddon("dedicated_ip", now))
            {
                request.Json(200, new { header = new { response_code = 1084, message = "no dedicated IP is assigned to this account" }, body = new { dedicated_ip_detail = (object)null } });
                return;
            }
            var ip = account.DedicatedIp;
            request.Json(200, new { header = Ok(), body = new { dedicated_ip_detail = new { ip = ip.Ip, host = ip.Host, country_iso = ip.CountryIso } } });
        }

        private static void KillSession(Request request, Account account, DateTime now)
        {
            var serverIp = (string)request.JsonBody()["server_ip"];
            var ip = account.DedicatedIp;
            if (ip == null || !account.HasActiveAddon("dedicated_ip", now))
            {
                request.Json(200, Header(1084, "no dedicated IP is assigned to this account"));
                return;
            }
            if (serverIp != ip.Ip && serverIp != ip.Host)
            {
                request.Json(404, Header(404, "the server " + serverIp + " is not this account's dedicated IP"));
                return;
            }
            request.Json(200, Header(200, "the dedicated IP's sessions were ended"));
        }

        private void ReferAFriend(Request request, Account account)
        {
            if (account.IsGuest)
            {
                request.Json(403, Header(403, "guest accounts cannot refer friends"));
                return;
            }
            request.Json(200, new { header = Ok(), body = new { ReferralLink = BaseUrl + "refer/" + account.ReferralCode } });
        }

        private void CreateTicket(Request request, Account account)
        {
            var body = request.JsonBody();
            var message = ((string)body["message"])?.Trim();
            if (string.IsNullOrEmpty(message))
            {
                request.Json(400, new { header = new { response_code = 400, message = "message is required" }, body = new { status = "failed" } });
                return;
            }
            var ticket = State.AddTicket(account, message, (string)body["vpn_username"]);
            request.Json(200, new { header = Ok(), body = new { status = "success", ticket_id = ticket.Id } });
        }

        private static void ChangeNotification(Request request, Account account)
        {
            var parts = request.Path.Split('/');
            // /api/notifications/{id} or /api/notifications/{id}/read
            var id = parts.Length > 3 ? Uri.UnescapeDataString(parts[3]) : null;
            var notification = account.Notifications.FirstOrDefault(x => x.Id == id);
            if (notification == null)
            {
                request.Json(404, Header(404, "no notification " + id));
                return;
            }
            if (request.Method == "POST" && parts.Length == 5 && parts[4] == "read")
            {
                notification.IsRead = true;
                request.Json(200, Header(200, "marked read"));
            }
            else if (request.Method == "DELETE" && parts.Length == 4)
            {
                account.Notifications.Remove(notification);
                request.Json(200, Header(200, "deleted"));
            }
            else
            {
                request.Json(404, Header(404, "no such endpoint: " + request.Method + " " + request.Path));
            }
        }

        private static object NotificationJson(Notification x)
        {
            return new
            {
                x.Id,
                Title = new { En = x.Title },
                Description = new { En = x.Description },
                CtaPrimary = x.PrimaryAction == null ? null : new { Action = x.PrimaryAction, Destination = x.PrimaryDestination, Title = new { En = x.PrimaryTitle } },
                x.IsRead,
                CreatedAt = x.CreatedAt.ToString("o")
            };
        }

        private static object Ok() => new { response_code = 200, message = "OK" };

        private static object Header(int code, string message) => new { header = new { response_code = code, message } };

        #endregion

        /// <summary>
        /// One request and its response.
        /// </summary>
        private class Request
        {
            private readonly HttpListenerContext context;
            private string body;

            public Request(HttpListenerContext context)
            {
                this.context = context;
                Path = context.Request.Url.AbsolutePath.TrimEnd('/');
                Method = context.Request.HttpMethod.ToUpperInvariant();
                Query = ParsePairs(context.Request.Url.Query.TrimStart('?'));
            }

            public string Path { get; }
            public string Method { get; }
            public Dictionary<string, string> Query { get; }
            public System.Collections.Specialized.NameValueCollection Headers => context.Request.Headers;

            public string Body()
            {
                if (body == null)
                {
                    var input = context.Request.Headers["Content-Encoding"] == "gzip" ? new GZipStream(context.Request.InputStream, CompressionMode.Decompress) : context.Request.InputStream;
                    using (var reader = new StreamReader(input, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                }
                return body;
            }

            public Dictionary<string, string> Form() => ParsePairs(Body());

            public JObject JsonBody()
            {
                var text = Body();
                return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
            }

            public void Json(int status, object value) => Write(status, "application/json; charset=utf-8", JsonConvert.SerializeObject(value));

            public void Html(int status, string html) => Write(status, "text/html; charset=utf-8", html);

            public void Redirect(string location)
            {
                context.Response.StatusCode = 302;
                context.Response.RedirectLocation = location;
                context.Response.Close();
            }

            private void Write(int status, string contentType, string text)
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                context.Response.StatusCode = status;
                context.Response.ContentType = contentType;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }

            private static Dictionary<string, string> ParsePairs(string text)
            {
                var pairs = new Dictionary<string, string>();
                foreach (var part in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var index = part.IndexOf('=');
                    var name = Decode(index < 0 ? part : part.Substring(0, index));
                    pairs[name] = index < 0 ? string.Empty : Decode(part.Substring(index + 1));
                }
                return pairs;
            }

            private static string Decode(string value) => Uri.UnescapeDataString(value.Replace('+', ' '));
        }
    }

    internal static class DictionaryExtensions
    {
        public static string Get(this Dictionary<string, string> values, string name)
        {
            return values.TryGetValue(name, out var value) ? value : null;
        }
    }
}
