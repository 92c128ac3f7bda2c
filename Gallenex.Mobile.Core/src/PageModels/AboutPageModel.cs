/*
 * Backs the About popup with read-only texts built from resource format strings, the app info, the
 * current login and the stored server flags. BasePageModel.AboutCommandAsync pushes it as a popup
 * and passes the user name as init data. Initialize fills User, and the close command pops the
 * popup.
 */
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Services;
using Xamarin.Essentials;

namespace Gallenex.Mobile.Core.PageModels
{
    /// <summary>The About popup: the app's name and version, the server, its version and the user.</summary>
    public class AboutPageModel : BasePageModel<string, object>
    {
        public AboutPageModel(ILoginProvider loginProvider, ISQLiteInstance db, IEventTrace trace, IUsageTimer usageTimer, IPlatform platform, IUserSettings userSettings, IIOC ioc)
            : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc)
        {
            Title = Resources.AboutTitle;
            // The command is named, so running it also records a traced "Command" event.
            CloseCommand = AddCommand(() => IOC.PopPopup(), nameof(CloseCommand));
        }

        public string AppName => AppInfo.Name;

        public string Version => string.Format(Resources.AboutVersion, AppInfo.VersionString, AppInfo.BuildString);

        public string Server => string.Format(Resources.AboutServer, SessionManager.Instance.LoginInfo?.ServerAddress);

        /// <summary>
        /// Tries the stored server flags first, then the trace's value, then the "unknown" text.
        /// </summary>
        public string ServerVersion => string.Format(Resources.AboutServerVersion, CoreApp.ServerFlags?.ServerVersion ?? CoreApp.Trace?.ServerVersion ?? Resources.AboutUnknown);

        public string User { get; private set; }

        public IAsyncCommand CloseCommand { get; }

        public override void Initialize(string initData)
        {
            // When the init data is null, the current session's user name is used instead.
            User = string.Format(Resources.AboutUser, initData ?? SessionManager.Instance.LoginInfo?.UserName);
            // User's setter raises no change notification, so the binding is told here.
            OnPropertyChanged(nameof(User));
        }
    }
}
