using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FreshMvvm;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.Services;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Gallenex.Mobile.Core.PageModels
{
    /// <summary>
    /// The base of the app's page models: typed init data (<see cref="Initialize"/>) and returned data
    /// (<see cref="ReverseInitialize"/>), the injected services, busy state, the error and notification banners of
    /// the page, commands, navigation with the caller wrapped in <see cref="BasePageModelData{T}"/>, popups,
    /// alerts, the About popup, the session check and logout.
    /// </summary>
    public class BasePageModel<TINIT, TRINIT> : FreshBasePageModel, IPageModel, IDisposable
    {
        private readonly List<IAsyncCommand> commands = new List<IAsyncCommand>();
        private IUserSettings userSettings;
        private string title, errorMessage, notificationMessage;
        private int busyCount;
        private bool pushedModally, disposed;

        public BasePageModel(ILoginProvider loginProvider, ISQLiteInstance db, IEventTrace trace, IUsageTimer usageTimer, IPlatform platform, IUserSettings userSettings, IIOC ioc, IConnection connectivity = null)
        {
            LoginProvider = loginProvider;
            SQL = db;
            Trace = trace;
            UsageTimer = usageTimer;
            Platform = platform;
            this.userSettings = userSettings;
            IOC = ioc;
            Connectivity = connectivity;
            PageWasPopped += OnPageWasPopped;
            AboutPageCommand = AddCommand(() => AboutCommandAsync(SessionManager.Instance.LoginInfo?.UserName), nameof(AboutPageCommand));
            LogoutCommand = AddCommand(LogoutWhenConfirmed, nameof(LogoutCommand));
            DismissErrorCommand = new AsyncCommand(() => ErrorMessage = null);
            DismissNotificationCommand = new AsyncCommand(() => NotificationMessage = null);
        }

        #region Services

        public ISQLiteInstance SQL { get; }

        public IEventTrace Trace { get; }

        public IUserSettings UserSettings
        {
            get => userSettings;
            protected set
            {
                userSettings = value;
                OnPropertyChanged();
            }
        }

        public IPlatform Platform { get; }

        public IIOC IOC { get; }

        protected ILoginProvider LoginProvider { get; }

        protected IUsageTimer UsageTimer { get; }

        /// <summary>Null when the page model was made without it.</summary>
        protected IConnection Connectivity { get; }

        #endregion

        #region State

        public string Title
        {
            get => title;
            set => Set(ref title, value);
        }

        /// <summary>Shown in the error banner of the page until dismissed.</summary>
        public string ErrorMessage
        {
            get => errorMessage;
            set => Set(ref errorMessage, value);
        }

        /// <summary>Shown in the notification banner of the page until dismissed.</summary>
        public string NotificationMessage
        {
            get => notificationMessage;
            set => Set(ref notificationMessage, value);
        }

        /// <summary>True while <see cref="WrapInIsBusy"/> runs.</summary>
        public bool IsBusy
        {
            get => busyCount > 0;
            protected set
            {
                if (value == IsBusy)
                    return;
                busyCount = value ? 1 : 0;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsReady));
            }
        }

        public bool IsReady => !IsBusy;

        /// <summary>True from a logout until the next sign-in; pages that appear meanwhile load nothing.</summary>
        protected bool IsLoggingOut => BasePageModel.LoggingOut;

        public IPageModel ChildPageModel { get; set; }

        /// <summary>Every command made with AddCommand (names may repeat).</summary>
        protected IEnumerable<IAsyncCommand> Commands => commands;

        public IAsyncCommand AboutPageCommand { get; }

        /// <summary>Logs out, after a confirmation when there is data not yet uploaded.</summary>
        public IAsyncCommand LogoutCommand { get; }

        /// <summary>Hides the error banner.</summary>
        public IAsyncCommand DismissErrorCommand { get; }

        /// <summary>Hides the notification banner.</summary>
        public IAsyncCommand DismissNotificationCommand { get; }

        #endregion

        #region Lifecycle

        /// <summary>The typed init data; the caller's data unwrapped from <see cref="BasePageModelData{T}"/>.</summary>
        public virtual void Initialize(TINIT initData)
        {
        }

        /// <summary>The data a page popped back to this one returned.</summary>
        public virtual void ReverseInitialize(TRINIT returnedData)
        {
        }

        public sealed override void Init(object initData)
        {
            var data = initData;
            if (initData is IBasePageModelData wrapped)
            {
                data = wrapped.Data;
                pushedModally = wrapped.Modal;
                if (wrapped.Caller is IPageModel caller)
                    caller.ChildPageModel = this;
            }

            if (data == null)
                Initialize(default);
            else if (data is TINIT typed)
                Initialize(typed);
            else
                Trace?.TrackEvent<BasePageModel<TINIT, TRINIT>>("Init data of the wrong type", new Dictionary<string, string> { { "Page Model", GetType().Name }, { "Data", data.GetType().Name } });
        }

        public sealed override void ReverseInit(object returnedData)
        {
            if (returnedData is TRINIT typed)
                ReverseInitialize(typed);
        }

        /// <summary>Runs when the page appears (and again when the app resumes on it).</summary>
        public virtual Task ViewIsAppearingAsync() => Task.CompletedTask;

        protected virtual Task ViewIsDisappearingAsync() => Task.CompletedTask;

        protected sealed override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            await Guarded(ViewIsAppearingAsync);
        }

        protected sealed override async void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            await Guarded(ViewIsDisappearingAsync);
        }

        /// <summary>Raised by the navigation when this model's page has been popped.</summary>
        public virtual void OnPageWasPopped(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Checks the session: when the login has gone (the session length has passed or the token ran out) the
        /// user is logged out and sent to the sign-in page. Called after each appearing, and so also on resume.
        /// </summary>
        protected async Task AppResuming(ICoreDataRepository repository)
        {
            var resuming = CoreApp.IsResuming;
            CoreApp.IsResuming = false;
            if (IsLoggingOut || LoginProvider == null)
                return;
            if (resuming)
                Trace?.TrackEvent<BasePageModel<TINIT, TRINIT>>("Resuming", new Dictionary<string, string> { { "Page Model", GetType().Name } });
            if (await LoginProvider.GetAndValidateLoginInfo() == null)
                await Logout(true);
        }

        /// <summary>Makes sure the login holds the server's authentication settings; otherwise back to sign-in.</summary>
        protected async Task VerifyAuthSettingsAreSet(ICoreDataRepository repository)
        {
            if (IsLoggingOut || LoginProvider == null)
                return;
            var login = await LoginProvider.GetAndValidateLoginInfo();
            if (string.IsNullOrEmpty(login?.AuthenticationSettings?.AuthorityUri))
                await Logout(true);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;
            disposed = true;
            PageWasPopped -= OnPageWasPopped;
        }

        #endregion

        #region Logout, about, data

        /// <summary>True when there is data not uploaded yet; logging out then asks first.</summary>
        public virtual Task<bool> CheckForDataToUpload() => Task.FromResult(false);

        /// <summary>Clears the cached data at logout.</summary>
        public virtual Task ClearCache() => Task.CompletedTask;

        /// <summary>
        /// Logs out: clears the cache, drops the login and shows the sign-in page (with a message when the session
        /// has ended). Pages that appear until the next sign-in see <see cref="IsLoggingOut"/>.
        /// </summary>
        public virtual async Task Logout(bool sessionExpired = false)
        {
            Trace?.TrackEvent<BasePageModel<TINIT, TRINIT>>("Logout", new Dictionary<string, string> { { "Session Expired", sessionExpired.ToString() } });
            BasePageModel.LoggingOut = true;
            try
            {
                await ClearCache();
                if (LoginProvider != null)
                    await LoginProvider.LogoutAsync();
            }
            finally
            {
                if (Application.Current is CoreApp app)
                    await app.ShowLogin(sessionExpired ? Resources.LoginSessionExpired : null);
                else
                    BasePageModel.LoggingOut = false;
            }
        }

        /// <summary>Shows the About popup: app, version, server version and <paramref name="user"/>.</summary>
        public virtual Task AboutCommandAsync(string user) => PushPopupPageModel<AboutPageModel, string>(user);

        private async Task LogoutWhenConfirmed()
        {
            if (await CheckForDataToUpload()
                && !await DisplayAlert(Resources.LogoutUnsentDataTitle, Resources.LogoutUnsentDataMessage, Resources.LogoutAnyway, Resources.LogoutCancel))
                return;
            await Logout();
        }

        #endregion

        #region Navigation and alerts

        /// <summary>Pushes <typeparamref name="T"/>'s page; its model gets <paramref name="data"/> in Initialize.</summary>
        public Task PushPageModel<T, TI>(TI data, bool modal = false, bool animate = true) where T : FreshBasePageModel
        {
            Trace?.TrackEvent<BasePageModel<TINIT, TRINIT>>("Pushed Page Model", new Dictionary<string, string>
            {
                { "Pushed Page Model", typeof(T).Name }, { "Data", data?.ToString() }, { "Calling Page Model", GetType().Name },
            });
            return CoreMethods.PushPageModel<T>(new BasePageModelData<TI>(data, this) { Modal = modal }, modal, animate);
        }

        /// <summary>Shows <typeparamref name="T"/>'s popup page above the current page; closed with IIOC.PopPopup.</summary>
        public Task PushPopupPageModel<T, TI>(TI data, bool animate = true) where T : FreshBasePageModel
        {
            var pageModel = (FreshBasePageModel)FreshIOC.Container.Resolve(typeof(T));
            pageModel.PreviousPageModel = this;
            pageModel.CurrentNavigationServiceName = CurrentNavigationServiceName;
            var page = FreshPageModelResolver.ResolvePageModel(new BasePageModelData<TI>(data, this), pageModel);
            if (!(page is PopupPage popup))
                throw new InvalidOperationException(page.GetType().FullName + " is not a popup page");
            return PopupNavigation.Instance.PushAsync(popup, animate);
        }

        /// <summary>Pops this model's page (a page pushed as modal is popped as modal).</summary>
        public Task PopPageModel(bool modal = false, bool animate = true) => CoreMethods.PopPageModel(modal || pushedModally, animate);

        /// <summary>Pops this model's page and hands <paramref name="data"/> to the previous model's ReverseInitialize.</summary>
        public Task PopPageModel(object data, bool modal = false, bool animate = true) => CoreMethods.PopPageModel(data, modal || pushedModally, animate);

        public Task DisplayAlert(string title, string message, string cancel) =>
            CoreMethods != null ? CoreMethods.DisplayAlert(title, message, cancel) : Application.Current.MainPage.DisplayAlert(title, message, cancel);

        /// <summary>An alert with two buttons; with <paramref name="accept"/> null only the cancel button (the result is then false).</summary>
        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            if (accept == null)
            {
                await DisplayAlert(title, message, cancel);
                return false;
            }

            return CoreMethods != null
                ? await CoreMethods.DisplayAlert(title, message, accept, cancel)
                : await Application.Current.MainPage.DisplayAlert(title, message, accept, cancel);
        }

        #endregion

        #region Commands and helpers

        public IAsyncCommand AddCommand(Func<Task> execute, string name = null, Func<bool> canExecute = null) =>
            Add(new AsyncCommand(() => Traced(name, execute), canExecute));

        public IAsyncCommand AddCommand(Func<Task> execute, Func<bool> canExecute) => AddCommand(execute, null, canExecute);

        public IAsyncCommand AddCommand(Action execute, string name = null, Func<bool> canExecute = null) =>
            Add(new AsyncCommand(() => Traced(name, () => { execute(); return Task.CompletedTask; }), canExecute));

        public IAsyncCommand<T> AddCommand<T>(Func<T, Task> execute, string name = null, Func<T, bool> canExecute = null) =>
            Add(new AsyncCommand<T>(p => Traced(name, () => execute(p)), canExecute));

        public IAsyncCommand<T> AddCommand<T>(Action<T> execute, string name = null, Func<T, bool> canExecute = null) =>
            Add(new AsyncCommand<T>(p => Traced(name, () => { execute(p); return Task.CompletedTask; }), canExecute));

        /// <summary>Runs <paramref name="action"/> with <see cref="IsBusy"/> true (calls may nest).</summary>
        public async Task WrapInIsBusy(Func<Task> action)
        {
            if (busyCount++ == 0)
            {
                OnPropertyChanged(nameof(IsBusy));
                OnPropertyChanged(nameof(IsReady));
            }

            try
            {
                await action();
            }
            finally
            {
                if (busyCount > 0 && --busyCount == 0)
                {
                    OnPropertyChanged(nameof(IsBusy));
                    OnPropertyChanged(nameof(IsReady));
                }
            }
        }

        public void OnPropertyChanged([CallerMemberName] string propertyName = null) => RaisePropertyChanged(propertyName);

        private TCommand Add<TCommand>(TCommand command) where TCommand : IAsyncCommand
        {
            commands.Add(command);
            return command;
        }

        private Task Traced(string name, Func<Task> execute)
        {
            if (name != null)
                Trace?.TrackEvent<BasePageModel<TINIT, TRINIT>>("Command", new Dictionary<string, string> { { "Command", name }, { "Page Model", GetType().Name } });
            return execute();
        }

        /// <summary>Runs an appearing or disappearing step; a failure is traced and shown in the error banner.</summary>
        private async Task Guarded(Func<Task> step)
        {
            try
            {
                await step();
            }
            catch (Exception e)
            {
                Trace?.TrackException(e, new Dictionary<string, string> { { "Page Model", GetType().Name } });
                ErrorMessage = e.Message;
            }
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            OnPropertyChanged(propertyName);
        }

        #endregion
    }

    /// <summary>What all core page models share: whether a logout is under way.</summary>
    public static class BasePageModel
    {
        internal static bool LoggingOut { get; set; }
    }
}
