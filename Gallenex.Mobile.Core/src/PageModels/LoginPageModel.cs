/*
 * Collects a server address, user name and password, and signs in through the login provider while
 * the page is busy. The constructor restores the last remembered address and name from
 * Xamarin.Essentials Preferences. SignIn checks the fields and calls LoginAsync with the trimmed
 * address and name. On failure it maps the reason to a message; on success it clears the password,
 * stores the trimmed values and asks the app to show its root page. The sign-in command is enabled
 * only while IsReady is true, and is re-queried whenever IsReady changes.
 */
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Messages;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Gallenex.Mobile.Core.PageModels
{
    /// <summary>
    /// The sign-in page: server address, user name and password. An empty field is refused with a message; a
    /// refused sign-in shows why. Once signed in, the app shows its root page (<see cref="CoreApp.ShowRoot"/>).
    /// The server address and user name are remembered for the next sign-in.
    /// </summary>
    public class LoginPageModel : BasePageModel<string, object>
    {
        /// <summary>
        /// Preference keys under which the trimmed address and user name are saved after a
        /// successful sign-in, and from which the constructor reads them back.
        /// </summary>
        private const string ServerAddressKey = "Gallenex.Mobile.Core.ServerAddress", UserNameKey = "Gallenex.Mobile.Core.UserName";
        private string serverAddress, userName, password;

        public LoginPageModel(ILoginProvider loginProvider, ISQLiteInstance db, IEventTrace trace, IUsageTimer usageTimer, IPlatform platform, IUserSettings userSettings, IIOC ioc)
            : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc)
        {
            // Falls back to the resource title when the current application is not a CoreApp or
            // its AppTitle is null.
            Title = (Application.Current as CoreApp)?.AppTitle ?? Resources.LoginTitle;
            // Null when nothing has been saved yet, so both fields start empty on first launch.
            serverAddress = Preferences.Get(ServerAddressKey, null);
            userName = Preferences.Get(UserNameKey, null);
            SignInCommand = AddCommand(SignIn, nameof(SignInCommand), () => IsReady);
            // Without this handler the command's enabled state would stay as first computed,
            // because its can-execute test reads IsReady only when ChangeCanExecute is raised.
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(IsReady))
                    SignInCommand.ChangeCanExecute();
            };
        }

        public string ServerAddress
        {
            get => serverAddress;
            set
            {
                serverAddress = value;
                OnPropertyChanged();
            }
        }

        public string UserName
        {
            get => userName;
            set
            {
                userName = value;
                OnPropertyChanged();
            }
        }

        public string Password
        {
            get => password;
            set
            {
                password = value;
                OnPropertyChanged();
            }
        }

        public IAsyncCommand SignInCommand { get; }

        /// <summary>The init data is a notice to show, e.g. that the session has ended.</summary>
        public override void Initialize(string initData) => NotificationMessage = initData;

        /// <summary>Signs in; true when signed in.</summary>
        public async Task<bool> SignIn()
        {
            ErrorMessage = null;
            // Address and user name must contain non-space text, but the password is only checked
            // for emptiness. A password of spaces therefore passes and is sent untrimmed.
            if (string.IsNullOrWhiteSpace(ServerAddress) || string.IsNullOrWhiteSpace(UserName) || string.IsNullOrEmpty(Password))
            {
                ErrorMessage = Resources.LoginMissingDetails;
                return false;
            }

            // Stays null when LoginAsync reports no failure; any non-null value means the sign-in
            // was refused.
            LoginFailed failed = null;
            // The lambda assigns the outer variable so the result outlives WrapInIsBusy, which is
            // awaited before failed is read.
            await WrapInIsBusy(async () => failed = await LoginProvider.LoginAsync(ServerAddress.Trim(), UserName.Trim(), Password));
            if (failed != null)
            {
                ErrorMessage = Describe(failed);
                return false;
            }

            // Cleared only after success, so a refused attempt leaves the typed password in place
            // for a retry.
            Password = null;
            NotificationMessage = null;
            // Saved trimmed, so "  server  " is stored as "server" and the restored field matches
            // what was sent.
            Preferences.Set(ServerAddressKey, ServerAddress.Trim());
            Preferences.Set(UserNameKey, UserName.Trim());
            (Application.Current as CoreApp)?.ShowRoot();
            return true;
        }

        /// <summary>
        /// Any reason not listed here falls to the server-not-found text, with the failure's
        /// message inserted into it.
        /// </summary>
        private static string Describe(LoginFailed failed)
        {
            switch (failed.Reason)
            {
                case LoginFailedReason.MissingDetails:
                    return Resources.LoginMissingDetails;
                case LoginFailedReason.InvalidCredentials:
                    return Resources.LoginInvalidCredentials;
                case LoginFailedReason.HardwareEndpointsNotDefined:
                    return Resources.LoginHardwareEndpointsNotDefined;
                case LoginFailedReason.SessionExpired:
                    return Resources.LoginSessionExpired;
                default:
                    return string.Format(Resources.LoginServerNotFound, failed.Message);
            }
        }
    }
}
