/*
 * Keeps a list of mobile computers from the local SQLite store and refreshes it from the
 * repository when the cached rows are too old. The user can search, favorite or pick a computer,
 * and picking one pushes the activity list. Each time the view appears, ViewIsAppearingAsync runs
 * the auth check, optional release notes, AssignUserSettings, CheckLinkLocation and then the load,
 * in that order. Computers holds the full sorted list, and ComputersToShow is the filtered copy
 * that Search and GetAndShowData rebuild from it. InitialLoad is set at construction and on
 * logout. It decides which settings source is read and whether a stored selection navigates
 * straight to its activity list.
 */
using Gallenex.Mobile.Core.Collections;
using Gallenex.Mobile.Core.Extensions;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.Services;
using Gallenex.Mobile.Inspections.Collections;
using Gallenex.Mobile.Inspections.Interfaces;
using Gallenex.Mobile.Inspections.Model;
using Gallenex.Mobile.Inspections.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.PageModels
{
    public class ComputerListPageModel : BaseInspectionsPageModel<object, object>, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Full list, with favorites first and then sorted by computer name. It is updated in place
        /// by MergeAll and re-sorted by FavoriteClicked.
        /// </summary>
        public ObservableRangeCollection<MobilePCPageModel> Computers { get; } = new ObservableRangeCollection<MobilePCPageModel>();

        private ObservableRangeCollection<MobilePCPageModel> _computersToShow = new ObservableRangeCollection<MobilePCPageModel>();
        public ObservableRangeCollection<MobilePCPageModel> ComputersToShow
        {
            get => _computersToShow;
            private set
            {
                if (Equals(_computersToShow, value))
                {
                    return;
                }

                _computersToShow = value;
                OnPropertyChanged();
            }
        }
        

        private MobilePCPageModel _selectedItem;
        public MobilePCPageModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(_selectedItem, value))
                {
                    return;
                }

                // The stored value is whatever UpdateSelectedItem returns when called on the new
                // value with the previous one, not the new value itself.
                _selectedItem = value.UpdateSelectedItem(_selectedItem);

                OnPropertyChanged();
            }
        }

        private ImageSource _noWorkFoundIconSource;

        public ImageSource NoWorkFoundIconSource
        {
            get => _noWorkFoundIconSource;
            set
            {
                if (Equals(_noWorkFoundIconSource, value))
                {
                    return;
                }

                _noWorkFoundIconSource = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Loaded by GetData from the repository, falling back to the stored row. It stays null
        /// until a fetching GetData call runs, so readers here use null-conditional access.
        /// </summary>
        public Settings Settings { get; set; }

        private IManagedConfigurationWrapper _managedConfigurationWrapper;

        protected IManagedConfigurationWrapper ManagedConfigurationWrapper
        {
            get => _managedConfigurationWrapper;
            set
            {
                if (Equals(_managedConfigurationWrapper, value))
                {
                    return;
                }

                _managedConfigurationWrapper = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Commands
        public IAsyncCommand ItemClickedCommand { get; }
        public IAsyncCommand FavoriteCommand { get; }

        private string _searchText;

        public string SearchText
        {
            get => _searchText;
            set
            {
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _searchText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Re-invoking the searcher within the delay restarts the wait, so only the last keystroke
        /// triggers Search.
        /// </summary>
        public DelayedIncrementalSearcher Searcher { get; }
        public IAsyncCommand RefreshCommand { get; }
        public IAsyncCommand RefreshListCommand { get; }
        public IAsyncCommand SettingsCommand { get; }

        public ComputerListPageModel(ILoginProvider loginProvider, ISQLiteInstance db, IEventTrace trace, IUsageTimer usageTimer, IPlatform platform, IUserSettings userSettings, IIOC ioc, IConnection connectivity, IDataRepository repository, IManagedConfigurationWrapper mcw) : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc, connectivity, repository)
        {
            ItemClickedCommand = AddCommand<MobilePCPageModel>(ItemClicked);
            RefreshCommand = AddCommand(RefreshData);
            // Unlike RefreshCommand, this one runs inside WrapInIsBusy and can execute only while
            // pull-to-refresh is enabled in user settings.
            RefreshListCommand = new AsyncCommand(async() => await WrapInIsBusy(RefreshData), () => EnablePullToRefresh);
            NoWorkFoundIconSource = new FontImageSource
            {
                FontFamily = "FontAwesomeRegular",
                Glyph = "\uF317",
                Color = UserSettings.CurrentTheme.BodyIconButtonColour,
                Size = 128
            };
            FavoriteCommand = AddCommand<MobilePCPageModel>(FavoriteClicked);
            SettingsCommand = AddCommand(SettingsCommandAsync);
            // Starting true makes the first appearance read managed configuration and lets a
            // stored selection navigate immediately.
            InitialLoad = true;
            ManagedConfigurationWrapper = mcw;
            Title = Resources.AppName;
            // Typing is debounced by 250 ms, and Search runs on the UI thread, where the lists it
            // changes are bound.
            Searcher = new DelayedIncrementalSearcher(250, async () => { await Platform.InvokeOnMainThreadAsync(Search); });

        }
        /// <summary>
        /// On the first load, non-blank managed-configuration JSON replaces UserSettings outright.
        /// When managed configuration reports no individual settings, the stored database row is
        /// then copied on top. After the first load only the database copy runs. Either way,
        /// connectivity, the stored settings row and the trace flag are then updated from the
        /// result.
        /// </summary>
        public async Task AssignUserSettings()
        {
            if (InitialLoad)
            {
                var json = ManagedConfigurationWrapper.GetSettingsJson();
                if (!string.IsNullOrWhiteSpace(json))
                {
                    UserSettings = JsonConvert.DeserializeObject<UserSettings>(json);
                }
                if (ManagedConfigurationWrapper.GetSettingsIndividually() == null)
                {
                    await SetUserSettingsToDatabaseSettings();
                }
            }
            else
            {
                // Basic settings management
                await SetUserSettingsToDatabaseSettings();
            }
            // DisableConnection gates all connectivity. EnablePullToRefresh is re-announced
            // because the settings object it reads may just have been replaced.
            Connectivity.AllowConnectivity = !UserSettings.DisableConnection;
            OnPropertyChanged(nameof(EnablePullToRefresh));
            
            // Deleting before inserting keeps exactly one UserSettings row, which
            // SetUserSettingsToDatabaseSettings later reads back with GetFirstResult.
            await SQL.DeleteAll<UserSettings>();
            await SQL.Insert(UserSettings);
            // The split-screen flag is formatted with the current culture, and "true" is used only
            // when UserSettings is null.
            Trace.UseSingleScreen = UserSettings?.SplitScreenEnabled.ToString(CultureInfo.CurrentCulture) ?? "true";
        }

        /// <summary>
        /// Does nothing when no row is stored. The InspectionPhotoMaxSize from Settings is passed
        /// as the fallback photo size, and is null if GetData has not yet loaded Settings.
        /// </summary>
        private async Task SetUserSettingsToDatabaseSettings()
        {
            // Basic settings management
            var databaseSettings = await SQL.GetFirstResult<UserSettings>(null, true);
            if (databaseSettings != null)
            {
                CopyUserSettings(databaseSettings, UserSettings, Settings?.InspectionPhotoMaxSize);
            }
        }

        /// <summary>
        /// Runs only when the app was opened by a link. A blank location, or one equal to
        /// "computer" in any case, is cleared and the list stays shown. Any other location forces a
        /// fetch and looks for the computer whose id matches the link's "computer" guid.
        /// </summary>
        private async Task CheckLinkLocation()
        {
            if (Platform.LinkLocation == null)
            {
                return;
            }

            Trace.TrackEvent<ComputerListPageModel>("Application accessed via link");

            if (Platform.PopToRoot)
            {
                Platform.PopToRoot = false;
            }

            if (Platform.LinkLocation.Equals("computer", StringComparison.CurrentCultureIgnoreCase)
                || string.IsNullOrWhiteSpace(Platform.LinkLocation))
            {
                Platform.LinkLocation = null;
                Platform.LinkQueries?.Clear();
                return;
            }

            await WrapInIsBusy(async () =>
            {
                // With a one-second threshold, any cached row older than a second triggers a
                // refetch, so this almost always downloads.
                var data = await GetData(true, TimeSpan.FromSeconds(1));
                var guidToMatch = Platform.GetLinkGuid("computer");
                var pc = data?.FirstOrDefault(x => x.UniversalID == guidToMatch);

                if (pc != null)
                {
                    // Clearing InitialLoad stops ViewIsAppearingAsync from pushing the activity
                    // list a second time for the now-selected computer.
                    InitialLoad = false;
                    pc.Selected = true;
                    await SQL.Update(pc);
                    await PushPageModel<ActivityListPageModel, ActivityListInformation>(new ActivityListInformation(pc, false));
                }
                else if (data != null)
                {
                    // A link to a computer that is not listed is cleared, so no later page acts on it.
                    Platform.LinkLocation = null;
                    Platform.LinkQueries?.Clear();
                }
            });
        }

        /// <summary>
        /// Picks a default highlight through a fallback chain; each step runs only while
        /// SelectedItem is still null. The first match uses the page model's Equals against the
        /// given computer. Without a currentComputer, an existing SelectedItem is kept. Example:
        /// nothing matches the employee, and the third item shares the employee's maintenance
        /// group, so the third item is selected.
        /// </summary>
        public void GetDefaultSelectedItem(MobilePC currentComputer = null)
        {
            if (currentComputer != null)
            {
                SelectedItem = ComputersToShow.FirstOrDefault(i => i?.Equals(currentComputer) == true);
            }

            // Based on first user maintenance group
            // By default we filter by user and show only its maintenance group
            SelectedItem = SelectedItem ?? ComputersToShow.FirstOrDefault(x => x?.Item?.Employee?.UniversalID == Settings?.CurrentEmployee?.UniversalID);

            //Based on current employee maintenance group
            SelectedItem = SelectedItem ?? ComputersToShow.FirstOrDefault(x => x?.Item.MaintenanceGroup?.UniversalID == Settings?.CurrentEmployee?.MaintenanceGroup?.UniversalID);

            // Based on first in list
            SelectedItem = SelectedItem ?? ComputersToShow.FirstOrDefault();
        }

        #endregion

        #region Property Changes
        private bool _initialLoad;

        public bool InitialLoad
        {
            get => _initialLoad;
            set
            {
                if (_initialLoad == value)
                {
                    return;
                }

                _initialLoad = value;
                OnPropertyChanged();
            }
        }

        private bool _releaseNotesDisplayed;

        public bool ReleaseNotesDisplayed
        {
            get => _releaseNotesDisplayed;
            set
            {
                if (_releaseNotesDisplayed == value)
                {
                    return;
                }

                _releaseNotesDisplayed = value;
                OnPropertyChanged();
            }
        }

        private bool _networkErrorMessageHasShown;

        private bool NetworkErrorMessageHasShown
        {
            get => _networkErrorMessageHasShown;
            set
            {
                if (_networkErrorMessageHasShown == value)
                {
                    return;
                }

                _networkErrorMessageHasShown = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True on every platform except Android. On Android it is true only when pull-to-refresh
        /// is off, so a busy state never shows two spinners.
        /// </summary>
        public bool ActivityIndicatorVisible => Device.RuntimePlatform != Device.Android || !EnablePullToRefresh;

        /// <summary>
        /// The setting is nullable, so both null and false turn pull-to-refresh off.
        /// </summary>
        public bool EnablePullToRefresh => UserSettings?.EnablePullToRefresh == true;

        #endregion

        /// <summary>
        /// The caller's user argument is ignored, and the current employee's name is passed
        /// instead. It is null when Settings is not loaded.
        /// </summary>
        public override async Task AboutCommandAsync(string user) => await base.AboutCommandAsync(Settings?.CurrentEmployee?.EmployeeName);

        /// <summary>
        /// Clears Selected on every stored selected row, then marks the tapped one. computerChanged
        /// is true only if some previously selected row had a different id. Example: A was selected
        /// and the user taps B, giving true; tapping A again gives false; with nothing selected
        /// before, it is false.
        /// </summary>
        private async Task ItemClicked(MobilePCPageModel mobile)
        {
            var computerChanged = false;

            // Start by de-selecting all PCs to accurately show where changes were made
            var selectedPCs = await SQL.GetPersistentTable<MobilePC>(x => x.Selected, true);

            if (selectedPCs != null && selectedPCs.Count > 0)
            {
                selectedPCs.ForEach(x => x.Selected = false);
                await SQL.UpdateAll(selectedPCs);
                if (selectedPCs.Any(x => x.UniversalID != mobile.Item.UniversalID))
                {
                    computerChanged = true;
                }
            }

            // Now select the pc chosen by the user
            mobile.Item.Selected = true;
            // This update comes after UpdateAll, so re-tapping the already selected computer still
            // leaves it selected.
            await SQL.Update(mobile.Item);


            await PushPageModel<ActivityListPageModel, ActivityListInformation>(
                new ActivityListInformation(mobile.Item, computerChanged),
                false, 
                true);
        }

        /// <summary>
        /// Rebuilds ComputersToShow from Computers and keeps its favorites-first order. Blank or
        /// whitespace text shows everything. Otherwise an item is kept when its maintenance group,
        /// computer name, employee name or site name contains the text, case-insensitively in the
        /// current culture. Example: "lab" keeps a computer on site "Main Lab" whatever its name.
        /// </summary>
        public void Search()
        {
            Trace.TrackEvent<ComputerListPageModel>("Search");
            
            if (Computers == null)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                bool Contains(MobilePCPageModel mpc)
                {
                    if (mpc?.Item?.MaintenanceGroupName?.Contains(SearchText, StringComparison.CurrentCultureIgnoreCase) == true) return true;
                    if (mpc?.Item?.ComputerName?.Contains(SearchText, StringComparison.CurrentCultureIgnoreCase) == true) return true;
                    if (mpc?.Item?.EmployeeName?.Contains(SearchText, StringComparison.CurrentCultureIgnoreCase) == true) return true;
                    if (mpc?.Item?.Site?.SiteName?.Contains(SearchText, StringComparison.CurrentCultureIgnoreCase) == true) return true;

                    return false;
                }

                ComputersToShow.ReplaceAll(Computers.Where(Contains));
            }
            else
            {
                ComputersToShow.ReplaceAll(Computers);
            }
        }

        public override async Task ViewIsAppearingAsync()
        {
            await base.ViewIsAppearingAsync();

            if (IsLoggingOut)
            {
                return;
            }

            // Settings are assigned before the link check and the load, so connectivity and
            // RefreshInterval below reflect the current configuration.
            await VerifyAuthSettingsAreSet(Repository);
            if ((Platform.IsFirstLaunchForCurrentBuild) && !ReleaseNotesDisplayed)
            {
                ReleaseNotesDisplayed = true;
                await PushPopupPageModel<ReleaseNotesPageModel, object>(null, true);
            }

            await AssignUserSettings();
            await CheckLinkLocation();

            // Because there may be a push to another page, we need to make sure we reload data as necessary
            await WrapInIsBusy(async () =>
            {
                // The disabled-network notice is raised once per page model instance, not on every
                // appearance.
                if (!NetworkErrorMessageHasShown && UserSettings.DisableConnection)
                {
                    NotificationMessage = Resources.NetworkConnectionDisabled;
                    Trace.TrackEvent<ComputerListPageModel>("Network setting is disabled");
                    NetworkErrorMessageHasShown = true;
                }

                var currentComputer =
                    await SQL.GetPersistentFirstResult<MobilePC>(x => x.Selected);

                // Only on the first load does a stored selection skip the list. Later appearances
                // load the list and use that computer as the default highlight instead.
                if (currentComputer != null && InitialLoad)
                {
                    Trace.TrackEvent<ComputerListPageModel>("Computer has been previously selected, navigating to it");
                    InitialLoad = false;
                    await PushPageModel<ActivityListPageModel, ActivityListInformation>(
                        new ActivityListInformation(currentComputer, false));
                    return;
                }

                Trace.TrackEvent<ComputerListPageModel>("No computer selected in fetch data");
                // A fetch is tried only when connected, and only for cached rows older than
                // RefreshInterval. Example: with the one-day default and rows downloaded two days
                // ago, the list is downloaded again.
                await GetAndShowData(Connectivity.IsConnected, UserSettings.RefreshInterval);
                GetDefaultSelectedItem(currentComputer);
                InitialLoad = false;
            });
        }


        /// <summary>
        /// Toggles a stored Favorite keyed by the computer's id. A missing record is created with a
        /// new id and the current UTC time; an existing record is removed. The list is then
        /// re-sorted, expired favorites are pruned, and Search re-applies the current filter to the
        /// new order.
        /// </summary>
        public async Task FavoriteClicked(MobilePCPageModel mpc)
        {
            var favoriteRecord = await SQL.GetFirstResult<Favorite>(x => x.MobilePCFavoritedId == mpc.Item.UniversalID);
            
            if (favoriteRecord is null)
            {
                favoriteRecord = new Favorite
                {
                    MobilePCFavorited = mpc.Item,
                    UniversalID = Guid.NewGuid(),
                    LastDownloadedAt = DateTime.UtcNow
                };
                await SQL.InsertOrReplaceWithReferencesOne(favoriteRecord);
                mpc.Favorited = true;
                NotificationMessage = Resources.ItemFavorited;
            }
            else
            {
                await SQL.Remove<Favorite>(favoriteRecord.UniversalID);
                mpc.Favorited = false;
                NotificationMessage = Resources.ItemUnfavorited;
            }
            
            // ToList evaluates the new order before Computers is replaced, so the query does not
            // read the collection it is rewriting.
            Computers.ReplaceAll(Computers.OrderByDescending(x => x.Favorited).ThenBy(y => y.Item.ComputerName).ToList());

            await SQL.RemoveExpired<Favorite>();
            this.Search();
        }

        /// <summary>
        /// Does nothing unless login info validates and the device is connected. Otherwise it
        /// forces a fetch of any row older than one second.
        /// </summary>
        public async Task RefreshData()
        {
            var user = await LoginProvider.GetAndValidateLoginInfo();
            if (user != null && Connectivity.IsConnected )
            {
                await GetAndShowData(true, TimeSpan.FromSeconds(1));
            }
        }


        /// <summary>
        /// Null or empty data returns early and leaves both lists unchanged. Otherwise each
        /// computer is wrapped, flagged as a favorite when the favorites table holds its id, and
        /// sorted favorites first and then by name before merging.
        /// </summary>
        public async Task GetAndShowData(bool shouldAttemptFetch, TimeSpan attemptFetchAfter)
        {
            var data = await GetData(shouldAttemptFetch, attemptFetchAfter);

            if (data == null || data.Count == 0)
            {
                Trace.TrackEvent<ComputerListPageModel>("No data was found");
                return;
            }
            
            List<MobilePCPageModel> workingData = data?.Select(i => new MobilePCPageModel(i, UserSettings))?.ToList();
            var favoriteTable = await SQL.GetTable<Favorite>(null, true);
            workingData?.ForEach(x => x.Favorited = favoriteTable?.FirstOrDefault(f => f.MobilePCFavoritedId == x.Item.UniversalID) != null);
            workingData = workingData?.OrderByDescending(x => x.Favorited).ThenBy(y => y.Item?.ComputerName).ToList();
            
            Trace.TrackEvent<ComputerListPageModel>("Data was found");
            // The merge delegate copies eight fields from the incoming item onto the existing one
            // and returns the existing one. Fields outside these, such as Selected, are not copied
            // by it.
            Computers.MergeAll(
                workingData,
                (source, target) =>
                {
                    target.Item.ComputerName = source.Item.ComputerName;
                    target.Item.EmployeeName = source.Item.EmployeeName;
                    target.Item.EnforceRouteCompliance = source.Item.EnforceRouteCompliance;
                    target.Item.LastUpdatedOn = source.Item.LastUpdatedOn;
                    target.Item.MaintenanceGroupName = source.Item.MaintenanceGroupName;
                    target.Item.Site = source.Item.Site;
                    target.Item.Employee = source.Item.Employee;
                    target.Item.MaintenanceGroup = source.Item.MaintenanceGroup;

                    return target;
                });
            
            // Showing the full list drops any active search filter until Search runs again.
            ComputersToShow.ReplaceAll(Computers);
        }

        /// <summary>
        /// Always reads the cache first. Without a fetch it prunes expired rows and returns what it
        /// read. With a fetch, a server that does not support switching computers causes a push of
        /// the activity list with no computer, and the method returns null. Null Settings also
        /// returns null. The cache is replaced when it is empty, when any row was never downloaded,
        /// or when any row is older than attemptFetchAfter.
        /// </summary>
        public async Task<IList<MobilePC>> GetData(bool shouldAttemptFetch, TimeSpan attemptFetchAfter)
        {
            var data = await SQL.GetPersistentTable<MobilePC>(null, true);

           if (!shouldAttemptFetch)
                {
                    await SQL.RemoveExpired<MobilePC>();
                    return data;
                }

            var supportedFunctionality = await Repository.GetSupportedFunctionality();
            if (!(supportedFunctionality?.SwitchMobileComputer ?? false))
            {
                Trace.TrackEvent<ComputerListPageModel>("Supported functionality is either null or the mobile computer flag is not set, proceeding to activityListPage");
                // Push to the activityListPage handle the pushing back off the stack as well as checking for supported functionality.
                await PushPageModel<ActivityListPageModel, ActivityListInformation>(new ActivityListInformation(null, false));

                return null;
            }

            // "Unknown" is recorded when the server reports no version.
            Trace.ServerVersion = supportedFunctionality.ServerVersion ?? "Unknown";
            
            Settings = await Repository.GetSettings<Settings>(null);
            Settings = Settings ?? await SQL.GetPersistentFirstResult<Settings>();
            if (Settings == null)
            {
                return null;
            }

            if (data == null || data.Count == 0 || data.Any(x => x.LastDownloadedAt == null) ||
                data.Any(x => DateTime.UtcNow - x.LastDownloadedAt > attemptFetchAfter))
            {
                data = await Repository.GetMobilePCs();

                if (data != null)
                {
                    // The whole table is replaced, so computers the server no longer returns
                    // disappear, and stored Selected flags become whatever the downloaded rows
                    // carry. A null download leaves the cache as it was but is still returned.
                    await SQL.DeleteAll<MobilePC>();
                    await SQL.InsertOrReplaceAllWithChildren(data);
                }

                await SQL.RemoveExpired<MobilePC>();
            }

            return data;
        }

        #region Page Navigation
        protected Task SettingsCommandAsync() => PushPageModel<SettingsPageModel, object>(null);
        #endregion


        #region Static Helpers
        /// <summary>
        /// Does nothing for a null source. Flags are copied directly and LastDownloadedOn is
        /// stamped now. Photo size takes the source value, then size, then the target's own. A zero
        /// RefreshInterval becomes one day and a zero ExpiredDataInterval becomes thirty days. The
        /// remaining nullable values keep the target's value when the source has none.
        /// </summary>
        public static void CopyUserSettings(IUserSettings sourceUserSettings, IUserSettings targetUserSettings, SettingsBase.MaximumPhotoSize? size)
        {
            //Null returned from MCW indicates settings are not set to be supported, so copy properties that can be modified without client interaction
            //and are not device management specific
            if (sourceUserSettings == null)
            {
                return;
            }

            targetUserSettings.NFCEditorCustomMessageEnabled = sourceUserSettings.NFCEditorCustomMessageEnabled;

            targetUserSettings.SplitScreenEnabled = sourceUserSettings.SplitScreenEnabled;
            targetUserSettings.ShowBarcode = sourceUserSettings.ShowBarcode;
            targetUserSettings.ShowNFC = sourceUserSettings.ShowNFC;
            targetUserSettings.LastDownloadedOn = DateTime.UtcNow;
            targetUserSettings.MaximumPhotoSize = sourceUserSettings.MaximumPhotoSize ?? (size ?? targetUserSettings.MaximumPhotoSize);
            targetUserSettings.DisableConnection = sourceUserSettings.DisableConnection;
            targetUserSettings.RefreshInterval = sourceUserSettings.RefreshInterval != TimeSpan.Zero ? sourceUserSettings.RefreshInterval : TimeSpan.FromDays(1);
            targetUserSettings.ExpiredDataInterval = sourceUserSettings.ExpiredDataInterval != TimeSpan.Zero ? sourceUserSettings.ExpiredDataInterval : TimeSpan.FromDays(30);
            targetUserSettings.EnablePullToRefresh = sourceUserSettings.EnablePullToRefresh ?? targetUserSettings.EnablePullToRefresh;
            targetUserSettings.NumberOfConcurrentDownloads = sourceUserSettings.NumberOfConcurrentDownloads ?? targetUserSettings.NumberOfConcurrentDownloads;
            targetUserSettings.SessionDuration = sourceUserSettings.SessionDuration ?? targetUserSettings.SessionDuration;
            if (targetUserSettings.SessionDuration.HasValue)
            {
                // A session duration of 8 becomes an eight-hour duration on the shared
                // SessionManager instance.
                SessionManager.Instance.SessionDuration = TimeSpan.FromHours((double)targetUserSettings.SessionDuration);
            }
        }
        #endregion

        #region Override Methods
        /// <summary>
        /// Resetting InitialLoad makes the next appearance read managed configuration again and
        /// navigate to a stored selection.
        /// </summary>
        public override Task Logout(bool sessionExpired = false)
        {
            InitialLoad = true;
            return base.Logout(sessionExpired);
        }
        #endregion
    }
}
