using System;

namespace Gallenex.Mobile.Core.Services
{
    /// <summary>The app's session: the current login and how long a session lasts.</summary>
    public sealed class SessionManager
    {
        /// <summary>Session length when the user settings give none.</summary>
        public static readonly TimeSpan DefaultSessionDuration = TimeSpan.FromHours(12);

        private SessionManager()
        {
        }

        public static SessionManager Instance { get; } = new SessionManager();

        /// <summary>How long a login lasts from sign-in (UserSettings.SessionDuration, in hours).</summary>
        public TimeSpan SessionDuration { get; set; } = DefaultSessionDuration;

        /// <summary>The current login, or null.</summary>
        public LoginInfo LoginInfo { get; internal set; }

        /// <summary>True when <paramref name="login"/> is past the session length or its token's expiry at <paramref name="now"/>.</summary>
        public bool HasExpired(LoginInfo login, DateTime now) =>
            login == null
            || now - login.SignedInAt >= SessionDuration
            || (login.ExpiresAt.HasValue && now >= login.ExpiresAt.Value);
    }
}
