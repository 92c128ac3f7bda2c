/*
 * Signs a user in, keeps the login and checks it on later use. LoginAsync cleans and checks the
 * input, reads the server's authentication settings and gets a token with RequestToken. It then
 * places the new login in SessionManager while the repository checks the server's capabilities,
 * and restores the previous login if that check fails. SetLoginInfo updates SessionManager first
 * and secure storage second. GetAndValidateLoginInfo reloads the stored login when the session is
 * empty, and clears it once SessionManager reports it expired.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Messages;
using Gallenex.Mobile.Core.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gallenex.Mobile.Core.Services
{
    /// <summary>
    /// Signs in with user name and password (OAuth 2 password grant at the authority the server names), keeps the
    /// login in <see cref="SessionManager"/> and in secure storage, and drops it at logout, when the session length
    /// has passed since sign-in, or when the token runs out or is refused.
    /// </summary>
    public class LoginProvider : ILoginProvider
    {
        /// <summary>The secure-storage key of the current login.</summary>
        public const string SecureStorageKey = "Gallenex.Mobile.Core.LoginInfo";

        private readonly ICoreDataRepository repository;
        private readonly ISecure secure;
        private readonly IEventTrace trace;

        public LoginProvider(ICoreDataRepository repository, ISecure secure, IEventTrace trace)
        {
            this.repository = repository;
            this.secure = secure;
            this.trace = trace;
        }

        /// <summary>
        /// Set true by each successful sign-in and false at logout.
        /// </summary>
        public bool NeedToRefresh { get; set; }

        public async Task<LoginFailed> LoginAsync(string serverAddress, string userName, string password)
        {
            // Trailing slashes are removed so the stored address has no trailing slash. The
            // password is checked for emptiness but left exactly as typed.
            serverAddress = serverAddress?.Trim().TrimEnd('/');
            userName = userName?.Trim();
            if (string.IsNullOrEmpty(serverAddress) || string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
                return new LoginFailed(LoginFailedReason.MissingDetails, "");
            // Only absolute http or https addresses pass; anything else is reported as
            // ServerNotFound, with the address as the message.
            if (!Uri.TryCreate(serverAddress, UriKind.Absolute, out var address) || (address.Scheme != Uri.UriSchemeHttp && address.Scheme != Uri.UriSchemeHttps))
                return new LoginFailed(LoginFailedReason.ServerNotFound, serverAddress);
            trace?.TrackEvent<LoginProvider>("Login", new Dictionary<string, string> { { "Server", serverAddress } });

            AuthenticationSettings authentication;
            try
            {
                // This request carries no token. Network failures, timeouts and unreadable JSON
                // all become ServerNotFound below.
                var answer = await RestProvider.Client.GetStringAsync(RestProvider.Combine(serverAddress, "api/v1/authenticationsettings")).ConfigureAwait(false);
                authentication = JsonConvert.DeserializeObject<AuthenticationSettings>(answer, RestProvider.ReadSettings);
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is JsonException)
            {
                return new LoginFailed(LoginFailedReason.ServerNotFound, e.Message);
            }
            // Without an authority there is nowhere to request a token, so the server counts as
            // not found.
            if (string.IsNullOrEmpty(authentication?.AuthorityUri))
                return new LoginFailed(LoginFailedReason.ServerNotFound, "No authentication settings.");

            // A single timestamp is used for both the sign-in time and the base of the token's
            // expiry.
            var now = DateTime.UtcNow;
            var login = new LoginInfo { ServerAddress = serverAddress, UserName = userName, SignedInAt = now, AuthenticationSettings = authentication };
            var refused = await RequestToken(login, password, now).ConfigureAwait(false);
            if (refused != null)
                return refused;

            // The capabilities are read with the new token; a server unfit for the app leaves the previous login in place.
            var session = SessionManager.Instance;
            var previous = session.LoginInfo;
            session.LoginInfo = login;
            var (functionality, failure) = await repository.CheckSupportedFunctionality().ConfigureAwait(false);
            // A null functionality without a reason still counts as ServerNotFound.
            if (functionality == null || failure != null)
            {
                session.LoginInfo = previous;
                trace?.TrackEvent<LoginProvider>("Login refused", new Dictionary<string, string> { { "Reason", (failure ?? LoginFailedReason.ServerNotFound).ToString() } });
                return new LoginFailed(failure ?? LoginFailedReason.ServerNotFound, "");
            }

            // Only here is the login kept across restarts; SessionManager already holds it.
            await SetLoginInfo(login).ConfigureAwait(false);
            NeedToRefresh = true;
            return null;
        }

        /// <summary>Gets a token for the user at the authority's token endpoint into <paramref name="login"/>; the refusal, if any.</summary>
        private async Task<LoginFailed> RequestToken(LoginInfo login, string password, DateTime now)
        {
            var authentication = login.AuthenticationSettings;
            // The form fields of the password grant; a missing client id or scope is sent as an
            // empty value.
            var fields = new Dictionary<string, string>
            {
                { "grant_type", "password" },
                { "username", login.UserName },
                { "password", password },
                { "client_id", authentication.ClientId ?? "" },
                { "scope", authentication.Scope ?? "" },
            };
            try
            {
                using (var content = new FormUrlEncodedContent(fields))
                using (var response = await RestProvider.Client.PostAsync(RestProvider.Combine(authentication.AuthorityUri, "connect/token"), content).ConfigureAwait(false))
                {
                    var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // An empty body is read as an empty object so the checks below still run. A
                    // body that is not JSON throws a JsonException, which the catch turns into
                    // ServerNotFound.
                    var answer = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
                    if (!response.IsSuccessStatusCode || answer.Value<string>("access_token") == null)
                    {
                        var error = answer.Value<string>("error");
                        // invalid_grant, invalid_request or a 401 mean the credentials were
                        // refused, reported with the authority's description when it gives one.
                        // Any other failure, including a success status with no token, is reported
                        // as ServerNotFound with the status code and reason.
                        return error == "invalid_grant" || error == "invalid_request" || response.StatusCode == System.Net.HttpStatusCode.Unauthorized
                            ? new LoginFailed(LoginFailedReason.InvalidCredentials, answer.Value<string>("error_description") ?? error ?? "")
                            : new LoginFailed(LoginFailedReason.ServerNotFound, $"{(int)response.StatusCode} {response.ReasonPhrase}");
                    }
                    login.AccessToken = answer.Value<string>("access_token");
                    var expiresIn = answer.Value<double?>("expires_in");
                    // E.g. expires_in 3600 with sign-in at 10:00 UTC gives ExpiresAt 11:00. A
                    // missing, zero or negative value leaves ExpiresAt null.
                    login.ExpiresAt = expiresIn > 0 ? now.AddSeconds(expiresIn.Value) : (DateTime?)null;
                    return null;
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is JsonException)
            {
                return new LoginFailed(LoginFailedReason.ServerNotFound, e.Message);
            }
        }

        public async Task<LoginInfo> GetAndValidateLoginInfo()
        {
            var session = SessionManager.Instance;
            // A restored login is put into the session, so secure storage is read only while the
            // session is empty. A null restore leaves the session empty, so storage is read again
            // on the next call.
            var login = session.LoginInfo ?? (session.LoginInfo = await Restore().ConfigureAwait(false));
            // SessionManager.HasExpired decides expiry. An expired login is removed from both the
            // session and secure storage.
            if (login != null && session.HasExpired(login, DateTime.UtcNow))
            {
                trace?.TrackEvent<LoginProvider>("Session expired");
                await SetLoginInfo(null).ConfigureAwait(false);
                return null;
            }
            return login;
        }

        public async Task SetLoginInfo(LoginInfo loginInfo)
        {
            // The session is updated first, so it changes even if writing to secure storage fails
            // below.
            SessionManager.Instance.LoginInfo = loginInfo;
            try
            {
                // A null login deletes the stored copy. With no secure storage, only the session
                // changes.
                if (loginInfo == null)
                    secure?.Remove(SecureStorageKey);
                else if (secure != null)
                    await secure.SetAsync(SecureStorageKey, JsonConvert.SerializeObject(loginInfo, RestProvider.ReadSettings)).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // The login still holds for this run of the app; only keeping it across restarts failed.
                trace?.TrackException(e);
            }
        }

        public Task LogoutAsync()
        {
            trace?.TrackEvent<LoginProvider>("Logout");
            NeedToRefresh = false;
            return SetLoginInfo(null);
        }

        /// <summary>The login kept in secure storage by an earlier run, or null.</summary>
        private async Task<LoginInfo> Restore()
        {
            try
            {
                var json = secure == null ? null : await secure.GetAsync(SecureStorageKey).ConfigureAwait(false);
                // An empty value means no login. Unreadable JSON or a failed storage read is
                // traced and also treated as no login.
                return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<LoginInfo>(json, RestProvider.ReadSettings);
            }
            catch (Exception e)
            {
                trace?.TrackException(e);
                return null;
            }
        }
    }
}
