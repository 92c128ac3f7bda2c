using System;
using System.Threading.Tasks;
using FreshMvvm;
using FreshTinyIoC;
using Gallenex.Mobile.Core.Database;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.PageModels;
using Gallenex.Mobile.Core.Services;
using Gallenex.Mobile.Core.Styles;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Gallenex.Mobile.Core
{
    /// <summary>
    /// The base of the app (the root of App.xaml): registers the core's services, loads the theme and styles,
    /// and shows the sign-in page until somebody is signed in, then the app's root page model in a navigation
    /// container (<see cref="SetupNavigationStack{TPageModel}"/>). Logout and the end of a session come back to
    /// the sign-in page (<see cref="ShowLogin"/>).
    /// </summary>
    public abstract class CoreApp : Application, ICoreApp
    {
        private Func<Page> createRoot;
        private FreshNavigationContainer root;

        /// <param name="linkLocation">The deep link's target ("computer", "activity", "checksheet", "indicator"), for IPlatform.</param>
        /// <param name="linkQueries">The deep link's query (<c>key=value&amp;…</c>).</param>
        protected CoreApp(string linkLocation = null, string linkQueries = null)
        {
            RegisterServices(linkLocation, linkQueries);
            var settings = FreshIOC.Container.Resolve<IUserSettings>();
            if (settings is UserSettings stored && RequestedTheme == OSAppTheme.Dark)
                stored.CurrentTheme = new Theme(OSAppTheme.Dark);
            CoreStyles.Load(Resources, settings.CurrentTheme);
            settings.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(IUserSettings.CurrentTheme))
                    settings.CurrentTheme?.ApplyTo(Resources);
            };
        }

        /// <summary>The model types the app's database keeps a table for.</summary>
        public abstract ITableTypeProvider TableTypeProvider { get; }

        public static ISQLiteInstance SQL => Service<ISQLiteInstance>();

        public static ISecure SecureStorage => Service<ISecure>();

        public static IServerFlags ServerFlags => Service<IServerFlags>();

        public static IEventTrace Trace => Service<IEventTrace>();

        /// <summary>The title of the sign-in page and the About popup.</summary>
        public string AppTitle { get; set; }

        /// <summary>Set when the app resumes; the next page model to appear checks the session and clears it.</summary>
        public static bool IsResuming { get; set; }

        /// <summary>Raised when the app resumes (by this class's OnResume).</summary>
        public event EventHandler Resumed;

        /// <summary>
        /// Builds the navigation: the sign-in page when nobody is signed in (or the session has ended), otherwise
        /// <typeparamref name="TPageModel"/>'s page in a navigation container. Call once the services are registered.
        /// </summary>
        public void SetupNavigationStack<TPageModel>() where TPageModel : FreshBasePageModel
        {
            createRoot = () => FreshPageModelResolver.ResolvePageModel<TPageModel>();
            root = null;
            var login = FreshIOC.Container.Resolve<ILoginProvider>();
            if (Task.Run(login.GetAndValidateLoginInfo).GetAwaiter().GetResult() != null)
                ShowRoot();
            else
                MainPage = FreshPageModelResolver.ResolvePageModel<LoginPageModel>();
        }

        /// <summary>Shows the root page (after sign-in); each sign-in gets a new root page model, which starts as on app start.</summary>
        public void ShowRoot()
        {
            if (createRoot == null)
                throw new InvalidOperationException("SetupNavigationStack has not been called.");
            BasePageModel.LoggingOut = false;
            root = new FreshNavigationContainer(createRoot(), Constants.DefaultNavigationServiceName);
            MainPage = root;
        }

        /// <summary>Closes popups and modal pages, pops to the root and shows the sign-in page with <paramref name="message"/>.</summary>
        public async Task ShowLogin(string message = null)
        {
            BasePageModel.LoggingOut = true;
            while (PopupNavigation.Instance.PopupStack.Count > 0)
                await PopupNavigation.Instance.PopAsync(false);
            while (MainPage?.Navigation.ModalStack.Count > 0)
                await MainPage.Navigation.PopModalAsync(false);
            if (root != null && root.Navigation.NavigationStack.Count > 1)
                await root.PopToRootAsync(false);
            MainPage = FreshPageModelResolver.ResolvePageModel<LoginPageModel>(message);
        }

        /// <summary>Common start-up: reports the start (telemetry goes to the log; <paramref name="appCenterSecret"/> is not used).</summary>
        protected void OnStartCommon(string appCenterSecret)
        {
            Trace?.TrackEvent<CoreApp>("Start", new System.Collections.Generic.Dictionary<string, string>
            {
                { "App", AppTitle }, { "Version", AppInfo.VersionString }, { "Platform", Device.RuntimePlatform },
            });
        }

        protected override void OnResume()
        {
            IsResuming = true;
            Resumed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Registers the core's services (they replace those of an earlier app in this process). The platform's
        /// scanner, NFC, managed configuration and permission are the Android head's, registered before the app
        /// is loaded.
        /// </summary>
        private void RegisterServices(string linkLocation, string linkQueries)
        {
            var ioc = FreshIOC.Container;
            ioc.Register<IPlatform>(new PlatformService(linkLocation, linkQueries));
            ioc.Register<IEventTrace, EventTrace>().AsSingleton();
            ioc.Register<ISQLiteInstance>(new SQLiteInstance(TableTypeProvider));
            ioc.Register<ISecure, SecureStorageService>().AsSingleton();
            ioc.Register<IUsageTimer, UsageTimer>().AsSingleton();
            ioc.Register<IIOC, IocService>().AsSingleton();
            ioc.Register<IConnection, ConnectionService>().AsSingleton();
            ioc.Register<IFile, FileService>().AsSingleton();
            ioc.Register<IImageManager, ImageManager>().AsSingleton();
            ioc.Register<IMedia, CustomMedia>().AsSingleton();
            ioc.Register<IPermissionChecker, PermissionChecker>().AsSingleton();
            ioc.Register<IRestProvider, RestProvider>().AsSingleton();
            ioc.Register<ILoginProvider, LoginProvider>().AsSingleton();
            ioc.Register<IServerFlags>(Stored<ServerFlags>() ?? new ServerFlags());
            var settings = Service<IManagedConfigurationWrapper>()?.GetSettingsIndividually() ?? Stored<UserSettings>() ?? new UserSettings();
            ioc.Register<IUserSettings>(settings);
            SessionManager.Instance.SessionDuration = settings.SessionDuration > 0
                ? TimeSpan.FromHours(settings.SessionDuration.Value) : SessionManager.DefaultSessionDuration;
        }

        private static bool Registered<T>() => FreshTinyIoCContainer.Current.CanResolve(typeof(T));

        private static T Service<T>() where T : class => Registered<T>() ? FreshIOC.Container.Resolve<T>() : null;

        /// <summary>The stored single row of <typeparamref name="T"/>, or null.</summary>
        private static T Stored<T>() where T : class, new()
        {
            try
            {
                var sql = FreshIOC.Container.Resolve<ISQLiteInstance>();
                return Task.Run(() => sql.GetFirstResult<T>()).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                Trace?.TrackException(e);
                return null;
            }
        }
    }
}
