using System.Threading.Tasks;
using Gallenex.Mobile.Core.Messages;
using Gallenex.Mobile.Core.Services;

namespace Gallenex.Mobile.Core.Interfaces
{
    /// <summary>Signs the user in to a server and keeps the login until logout or the end of the session.</summary>
    public interface ILoginProvider
    {
        /// <summary>
        /// Signs in to the server at <paramref name="serverAddress"/>: asks it for its authentication settings, gets a
        /// token for the user name and password from the authority, then checks that the server offers this app's
        /// functions. Returns null when signed in, otherwise why not.
        /// </summary>
        Task<LoginFailed> LoginAsync(string serverAddress, string userName, string password);

        /// <summary>The current login, or null when not signed in or when the session or token has run out (the login is then dropped).</summary>
        Task<LoginInfo> GetAndValidateLoginInfo();

        /// <summary>Makes <paramref name="loginInfo"/> the current login and keeps it in secure storage (null signs out).</summary>
        Task SetLoginInfo(LoginInfo loginInfo);

        /// <summary>Set after a new sign-in, so the data shown is fetched again; cleared by whoever refetched.</summary>
        bool NeedToRefresh { get; set; }

        /// <summary>Drops the login.</summary>
        Task LogoutAsync();
    }
}
