using System;
using Gallenex.Mobile.Core.Model;

namespace Gallenex.Mobile.Core.Services
{
    /// <summary>A signed-in user: the server, its authority's token and when the login started.</summary>
    public class LoginInfo
    {
        /// <summary>The server's base address as the user typed it (without a trailing slash).</summary>
        public string ServerAddress { get; set; }

        public string UserName { get; set; }

        /// <summary>The bearer token sent with every API call.</summary>
        public string AccessToken { get; set; }

        /// <summary>When the token runs out (UTC), if the authority said.</summary>
        public DateTime? ExpiresAt { get; set; }

        /// <summary>When the user signed in (UTC); the session runs from here.</summary>
        public DateTime SignedInAt { get; set; }

        public AuthenticationSettings AuthenticationSettings { get; set; }
    }
}
