/*
 * Lists the activities (data collection sets) for one mobile computer and routes taps, favorites,
 * barcode and NFC scans, deep links and uploads to other page models. GetData refreshes server
 * flags and settings, then returns activities from memory, the SQLite cache or the repository.
 * ReplaceAllDataInDataCollectionSets sorts and merges them, then back-fills task and checksheet
 * data. FilterAndSearchAsync builds ActivitiesToShow from DataCollectionSets, or from
 * BarcodeMatches while Scanned is set. A one-slot semaphore serializes these rebuilds and is not
 * reentrant, so code holding it calls FilterAndSearchAsync and other callers use
 * FilterAndSearchAsyncLocked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Barcodes;
using Gallenex.Mobile.Core.Collections;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.PageModels;
using Gallenex.Mobile.Inspections.Collections;
using Gallenex.Mobile.Inspections.Extensions;
using Gallenex.Mobile.Inspections.Model;
using Gallenex.Mobile.Inspections.Services;
using Gallenex.Mobile.Inspections.SqlOptimizations;
using FreshMvvm;

using Xamarin.Forms;

using Asset = Gallenex.Mobile.Inspections.Model.Asset;
using CheckSheet = Gallenex.Mobile.Inspections.Model.CheckSheet;
using DataCollectionSet = Gallenex.Mobile.Inspections.Model.DataCollectionSet;
using Favorite = Gallenex.Mobile.Inspections.Model.Favorite;
using Settings = Gallenex.Mobile.Inspections.Model.Settings;
using TaskBase = Gallenex.Mobile.Inspections.Model.TaskBase;
using UploadedItem = Gallenex.Mobile.Inspections.Model.UploadedItem;

namespace Gallenex.Mobile.Inspections.PageModels
{
    /// <summary>
    /// Page model for the activities list.
    /// </summary>
    /// <seealso cref="Gallenex.Mobile.Inspections.PageModels.BaseInspectionsPageModel{Gallenex.Mobile.Inspections.Collections.ActivityListInformation, System.String}" />
    /// <seealso cref="Gallenex.Mobile.Core.Barcodes.IBarcodeListener" />
    public class ActivityListPageModel :
        BaseInspectionsPageModel<ActivityListInformation, string>,
        IBarcodeListener
    {
        #region Fields

        /// <summary>
        /// The barcode reader.
        /// </summary>
        private IBarcodeReader _barcodeReader;

        /// <summary>
        /// The list of the current barcode matches.
        /// </summary>
        private List<DataCollectionSetPageModel> _barcodeMatches;

        /// <summary>
        /// The current collection type.
        /// </summary>
        private CollectionType _currentType;

        /// <summary>
        /// The list of displayed <see cref="DataCollectionSet"/>.
        /// </summary>
        private ObservableRangeCollection<DataCollectionSetPageModel> _dataCollectionSets;

        /// <summary>
        /// The list of displayed <see cref="DataCollectionSet"/>.
        /// </summary>
        private ObservableRangeCollection<DataCollectionSetPageModel> _activitiesToShow;

        /// <summary>
        /// The currently selected <see cref="DataCollectionSet"/>.
        /// </summary>
        private DataCollectionSetPageModel _selectedDataCollectionSet;

        /// <summary>
        /// The settings.
        /// </summary>
        private Settings _settings;

        /// <summary>
        /// The managed configuration wrapper.
        /// </summary>
        private IManagedConfigurationWrapper _managedConfigurationWrapper;

        /// <summary>
        /// The semaphore lock to protect activity lists.
        /// </summary>
        private readonly SemaphoreSlim _dcsLock = new SemaphoreSlim(1);

        /// <summary>
        /// The server flags.
        /// </summary>
        private IServerFlags _serverFlags;

        /// <summary>
        /// File system handler passed on to ChecksheetPageModel.GetData when task data is
        /// downloaded for each activity.
        /// </summary>
        private IFile _file;

        /// <summary>
        /// Computer whose activities are listed; null means no computer is selected, which drops
        /// the AssignedComputerId condition from both SQL queries and makes settings lookup pick
        /// the row with no assigned computer.
        /// </summary>
        private MobilePC _currentMobileComputer;

        /// <summary>
        /// Taken from the init data; when true, the next ViewIsAppearingAsync forces a fetch with a
        /// one-second staleness limit and then resets it to false.
        /// </summary>
        private bool _computerChanged;

        /// <summary>
        /// Backing field for ScanBarcodeCommand, whose can-execute depends on BarcodeReader being
        /// set and is re-evaluated whenever Scanned changes.
        /// </summary>
        private IAsyncCommand _scanBarcodeCommand;

        /// <summary>
        /// True while the list shows barcode or NFC matches; FilterAndSearchAsync then reads
        /// BarcodeMatches instead of DataCollectionSets, and GetAndShowData and
        /// ViewIsAppearingAsync leave the shown list alone.
        /// </summary>
        private bool _scanned;

        /// <summary>
        /// Free text that FilterAndSearchAsync matches with SQL LIKE; scans and refreshes reset it
        /// to null.
        /// </summary>
        private string _searchText;

        private IPermissionChecker _permissionChecker;

        private FontImageSource _noWorkFoundIconSource;

        /// <summary>
        /// Keeps the disabled-network notification to one showing per page model instance.
        /// </summary>
        private bool _networkErrorMessageHasShown;

        #endregion // Fields

        #region Properties

        /// <summary>
        /// Gets or sets the barcode reader.
        /// </summary>
        public IBarcodeReader BarcodeReader
        {
            get => _barcodeReader;

            set
            {
                // Assigning the instance already held is ignored, so no PropertyChanged is raised;
                // the other guarded setters in this class follow the same pattern.
                if (Equals(_barcodeReader, value))
                {
                    return;
                }

                _barcodeReader = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets list of the current barcode matches.
        /// </summary>
        public List<DataCollectionSetPageModel> BarcodeMatches
        {
            get => _barcodeMatches;

            private set
            {
                if (Equals(_barcodeMatches, value))
                {
                    return;
                }

                _barcodeMatches = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the current collection type.
        /// </summary>
        private CollectionType CurrentType
        {
            get => _currentType;

            set
            {
                if (_currentType == value)
                {
                    return;
                }

                _currentType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the list of the entire data set of displayed
        /// <see cref="Gallenex.Mobile.Inspections.Model.DataCollectionSet"/>.
        /// </summary>
        public ObservableRangeCollection<DataCollectionSetPageModel> DataCollectionSets
        {
            get => _dataCollectionSets;

            private set
            {
                if (Equals(_dataCollectionSets, value))
                {
                    return;
                }

                _dataCollectionSets = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the list of filtered
        /// <see cref="Gallenex.Mobile.Inspections.Model.DataCollectionSet"/>.
        /// </summary>
        public ObservableRangeCollection<DataCollectionSetPageModel> ActivitiesToShow
        {
            get => _activitiesToShow;

            private set
            {
                if (Equals(_activitiesToShow, value))
                {
                    return;
                }

                _activitiesToShow = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the currently selected <see cref="DataCollectionSet"/>.
        /// </summary>
        public DataCollectionSetPageModel SelectedDataCollectionSet
        {
            get => _selectedDataCollectionSet;

            set
            {
                if (Equals(_selectedDataCollectionSet, value))
                {
                    return;
                }

                // The field holds the result of UpdateSelectedItem called on the new item with the
                // previous selection, cast back to DataCollectionSetPageModel, rather than the
                // assigned value itself.
                _selectedDataCollectionSet = (DataCollectionSetPageModel)value.UpdateSelectedItem(_selectedDataCollectionSet);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>The settings.</value>
        public Settings Settings
        {
            get => _settings;
            protected set
            {
                // This setter has no equality check, so every assignment, including the repeated
                // ones in AssignSettings and GetSettingsFromDatabase, raises PropertyChanged.
                _settings = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the managed configuration wrapper.
        /// </summary>
        /// <value>The managed configuration wrapper.</value>
        private IManagedConfigurationWrapper ManagedConfigurationWrapper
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

        /// <summary>
        /// Gets or sets the server flags.
        /// </summary>
        /// <value>The server flags.</value>
        public IServerFlags ServerFlags
        {
            get => _serverFlags;

            set
            {
                if (Equals(_serverFlags, value))
                {
                    return;
                }

                _serverFlags = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the file system handler.
        /// </summary>
        public IFile File
        {
            get => _file;
            set
            {
                if (Equals(_file, value))
                {
                    return;
                }

                _file = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the filter command.
        /// </summary>
        public IAsyncCommand FilterCommand { get; }

        /// <summary>
        /// Gets or sets the current mobile pc.
        /// </summary>
        public MobilePC CurrentMobileComputer
        {
            get => _currentMobileComputer;
            private set
            {
                if (Equals(_currentMobileComputer, value))
                {
                    return;
                }

                _currentMobileComputer = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the current computer has changed.
        /// Used to cause a force refresh when choosing a different computer.
        /// </summary>
        public bool ComputerChanged
        {
            get => _computerChanged;
            set
            {
                if (_computerChanged == value)
                {
                    return;
                }

                _computerChanged = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the item clicked command.
        /// </summary>
        public IAsyncCommand ItemClickedCommand { get; }

        /// <summary>
        /// Gets the refresh command.
        /// </summary>
        public IAsyncCommand RefreshCommand { get; }

        /// <summary>
        /// Gets the favorite command.
        /// </summary>
        public IAsyncCommand FavoriteCommand { get; }

        /// <summary>
        /// Gets the full refresh list data.
        /// </summary>
        public IAsyncCommand RefreshListCommand { get; }

        /// <summary>
        /// Gets or sets the scan barcode command.
        /// </summary>
        public IAsyncCommand ScanBarcodeCommand
        {
            get => _scanBarcodeCommand;
            set
            {
                if (Equals(_scanBarcodeCommand, value))
                {
                    return;
                }

                _scanBarcodeCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the scan barcode commands.
        /// </summary>
        public IEnumerable<IAsyncCommand> ScanBarcodeCommands
        {
            get
            {
                // Yields ScanBarcodeCommand as a one-element sequence, re-reading the property
                // each time the sequence is enumerated.
                yield return ScanBarcodeCommand;
            }
        }

        /// <summary>
        /// Gets the scan NFC command.
        /// </summary>
        public IAsyncCommand ScanNFCCommand { get; }

        /// <summary>
        /// Gets a value indicating whether we scanned an id.
        /// </summary>
        public bool Scanned
        {
            get => _scanned;
            set
            {
                if (_scanned == value)
                {
                    return;
                }

                _scanned = value;
                // OnScannedChanged runs before the PropertyChanged notification, so every real
                // change of the flag queues a re-evaluation of the scan command's can-execute.
                OnScannedChanged();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the search text to use.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                // Ordinal comparison: a change only in letter case still counts as a new value and
                // raises PropertyChanged.
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _searchText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the delayed incremental searcher.
        /// </summary>
        public DelayedIncrementalSearcher Searcher { get; }

        /// <summary>
        /// Gets the clear scanned command.
        /// </summary>
        public IAsyncCommand ClearScannedCommand { get; }

        /// <summary>
        /// Gets the settings command.
        /// </summary>
        public IAsyncCommand SettingsCommand { get; }

        /// <summary>
        /// Gets the upload checksheets command.
        /// </summary>
        public IAsyncCommand UploadChecksheetsCommand { get; }

        /// <summary>
        /// Gets or sets the permission checker.
        /// </summary>
        public IPermissionChecker PermissionChecker
        {
            get => _permissionChecker;
            set
            {
                if (Equals(_permissionChecker, value))
                {
                    return;
                }

                _permissionChecker = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the no work found icon source.
        /// </summary>
        public FontImageSource NoWorkFoundIconSource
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
        /// Gets or sets a value indicating whether we have shown the network error message to the user.
        /// </summary>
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
        /// Gets a value indicating whether ShowNFC flag is set in the configuration.
        /// </summary>
        public bool ShowNFC => UserSettings?.ShowNFC == true;

        /// <summary>
        /// Gets a value indicating whether ShowBarcode flag is set in the configuration.
        /// </summary>
        public bool ShowBarcode => UserSettings?.ShowBarcode == true;

        /// <summary>
        /// Gets a value indicating whether this activity indicator is visible.
        /// </summary>
        public bool ActivityIndicatorVisible => Device.RuntimePlatform != Device.Android || !EnablePullToRefresh;

        /// <summary>
        /// Gets a value indicating whether EnablePullToRefresh flag is set in the configuration.
        /// </summary>
        public bool EnablePullToRefresh => UserSettings?.EnablePullToRefresh == true;

        #endregion  // Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityListPageModel"/> class.
        /// </summary>
        public ActivityListPageModel(ILoginProvider loginProvider, ISQLiteInstance db, IEventTrace trace, IUsageTimer usageTimer, IPlatform platform, IUserSettings userSettings, IIOC ioc, IConnection connectivity, Interfaces.IDataRepository repository, IServerFlags serverFlags, IBarcodeReader barcodeReader, IManagedConfigurationWrapper mcw, IPermissionChecker permissions, IFile file)
            : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc, connectivity, repository)
        {
            ServerFlags = serverFlags;
            BarcodeReader = barcodeReader;
            ManagedConfigurationWrapper = mcw;
            PermissionChecker = permissions;
            File = file;
            // Both collections start empty so GetData, MergeAll and FilterAndSearchAsync can run
            // before any data is loaded; DataCollectionSets holds the full list and
            // ActivitiesToShow the filtered view of it.
            DataCollectionSets = new ObservableRangeCollection<DataCollectionSetPageModel>();
            ActivitiesToShow = new ObservableRangeCollection<DataCollectionSetPageModel>();
            ItemClickedCommand = AddCommand<DataCollectionSetPageModel>(ItemClicked);
            RefreshCommand = AddCommand(RefreshData);
            // Built directly rather than through AddCommand: it runs RefreshData inside
            // WrapInIsBusy and can execute only while the pull-to-refresh setting is on.
            RefreshListCommand = new AsyncCommand(async () => await WrapInIsBusy(RefreshData), () => EnablePullToRefresh);
            FavoriteCommand = AddCommand<DataCollectionSetPageModel>(FavoriteClicked);
            FilterCommand = AddCommand(ToggleOnFilterChecksheets);
            // Can execute only when a barcode reader was injected; OnScannedChanged asks for this
            // check to be re-run.
            ScanBarcodeCommand = AddCommand(this.ScanBarcode, nameof(ScanBarcodeCommand), () => BarcodeReader != null);
            ScanNFCCommand = AddCommand(AddScanNFCCommandAsync);
            ClearScannedCommand = AddCommand(ClearScanned);
            SettingsCommand = AddCommand(SettingsCommandAsync);
            UploadChecksheetsCommand = AddCommand(UploadChecksheetsAsync);
            // Icon for the empty list; its colour is read once here from the theme current at
            // construction.
            NoWorkFoundIconSource = new FontImageSource
            {
                FontFamily = "FontAwesomeRegular",
                Glyph = "\uF317",
                Color = UserSettings.CurrentTheme.BodyIconButtonColour,
                Size = 128
            };
            // Initialize replaces this title with the computer name when a computer is given.
            Title = Resources.AppName;
            // Typing is debounced by 250 ms.
            Searcher = new DelayedIncrementalSearcher(250, FilterAndSearchAsyncLocked);
        }

        #endregion // Constructors

        #region Methods

        /// <summary>
        /// Adds the scan NFC command asynchronous.
        /// </summary>
        /// <returns>The <see cref="Task"/>.</returns>
        protected Task AddScanNFCCommandAsync()
        {
            // The NFC page hands its result to GetNFCData, which feeds the same matching path as a
            // barcode scan.
            var pageData = new Core.Services.NfcReadPageModelData { PostProcessFxn = this.GetNFCData };

            return PushPageModel<Core.PageModels.NfcReadPageModel, Core.Services.NfcReadPageModelData>(pageData);
        }

        /// <summary>
        /// Settings the command asynchronous.
        /// </summary>
        /// <returns>The <see cref="Task"/>.</returns>
        protected Task SettingsCommandAsync()
        {
            return PushPageModel<SettingsPageModel, object>(null);
        }

        /// <summary>
        /// Abouts the command asynchronous.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns>The <see cref="Task"/>.</returns>
        public override async Task AboutCommandAsync(string user)
        {
            // The user argument is ignored; the name of the current employee from Settings is
            // passed instead, and without Settings the About page shows the signed-in user.
            await base.AboutCommandAsync(Settings?.CurrentEmployee?.EmployeeName);
        }

        /// <summary>
        /// Uploads the checksheets async.
        /// </summary>
        /// <returns>The <see cref="Task"/>.</returns>
        public async Task UploadChecksheetsAsync()
        {
            Trace.TrackEvent<ActivityListPageModel>("Upload checksheets");

            // Passes the raw items of the full list, not only the filtered ones, together with the
            // current computer to the selection page.
            var info = new SelectActivitiesInformation<DataCollectionSet>(
                DataCollectionSets.Select(i => i.Item).ToList(),
                CurrentMobileComputer);

            await PushPageModel<SelectActivitiesPageModel, SelectActivitiesInformation<DataCollectionSet>>(info, true);
        }

        /// <summary>
        /// Items the clicked.
        /// </summary>
        /// <param name="dcs">The DCS.</param>
        /// <returns>The <see cref="Task"/>.</returns>
        private async Task ItemClicked(DataCollectionSetPageModel dcs)
        {
            SelectedDataCollectionSet = dcs;

            // The activity's children and its empty-id values are loaded from SQLite before
            // navigation, so the checksheet page receives the item after both loads.
            await SQL.GetChildren(dcs.Item, true);

            await SQL.GetEmptyIdValuesWithChildren(dcs.Item, true);

            var info = new ChecksheetInformation(dcs.Item, CurrentMobileComputer);

            // A missing UserSettings counts as not single-screen, so the multi-page checksheet is
            // opened.
            if (UserSettings?.UseSingleScreen != true)
            {
                await PushPageModel<ChecksheetPageModel, ChecksheetInformation>(info);
            }
            else
            {
                await PushPageModel<SinglePageChecksheetPageModel, ChecksheetInformation>(info);
            }
        }

        /// <summary>
        /// Gets the NFC data.
        /// </summary>
        /// <param name="outcome">The outcome.</param>
        /// <returns>The <see cref="Task"/>.</returns>
        public async Task GetNFCData(Core.Services.NfcResult outcome)
        {
            if (outcome == null)
            {
                throw new ArgumentNullException(nameof(outcome));
            }

            // A failed NFC read is dropped without any message; only successful data is matched
            // like a barcode.
            if (outcome.Success)
            {
                await this.OnBarcodeNFCReadAsync(outcome.Data);
            }
        }

        /// <summary>
        /// Called when [barcode NFC read asynchronous].
        /// </summary>
        /// <param name="barcode">The barcode.</param>
        /// <returns>The <see cref="Task"/>.</returns>
        public async Task OnBarcodeNFCReadAsync(string barcode)
        {
            if (barcode == null)
            {
                throw new ArgumentNullException(nameof(barcode));
            }

            // BarcodeMatches is replaced with a new empty list before the lock is taken; a scan
            // with no matches leaves it empty and ActivitiesToShow as it was.
            BarcodeMatches = new List<DataCollectionSetPageModel>();

            Trace.TrackEvent<ActivityListPageModel>("Scanned Barcode");

            await _dcsLock.WaitAsync().ConfigureAwait(false);
            try
            {
                var isAssigned = CurrentMobileComputer != null;
                // With a computer selected, every UNION branch is limited to activities assigned
                // to it, and the clause adds one placeholder at the front of each branch.
                var assignmentWhereClause = isAssigned ? "d.AssignedComputerId = ? and " : string.Empty;
                // Only the activity-code branch uses a pattern with % on both ends, so a scan of
                // 123 also matches code A1234; the three asset branches compare BarCodeString for
                // exact equality.
                var includeRange = "%" + barcode + "%";
                var includeRangeNoWildcard = barcode;

                // The UNION collects activity ids reached four ways: by activity code, or from an
                // asset whose barcode matches, through indicator readings on an assigned
                // checksheet, indicators read by an assigned standard task, or indicators read by
                // an assigned work order task.
                var dataCollectionSetOneTimeQuery = $@"
select d.UniversalID
    from DataCollectionSet d left join
         Asset a on d.AssignedAssetId = a.UniversalID
    where {assignmentWhereClause} (
          d.ActivityCode like ? )
union
select d.UniversalID
    from BarCode b inner join
         Asset a on b.UniversalID = a.BarcodeId inner join
         Indicator i on a.UniversalID = i.ParentAssetId inner join
         IndicatorReading ir on i.UniversalID = ir.IndicatorToReadId inner join
         CheckSheet c on ir.CollectedOnChecksheetId = c.UniversalID inner join
         DataCollectionSet d on c.UniversalID = d.AssignedChecksheetId
    where {assignmentWhereClause} ( 
          b.BarCodeString = ? )
union
select d.UniversalID
    from BarCode b inner join
         Asset a on b.UniversalID = a.BarcodeId inner join
         Indicator i on a.UniversalID = i.ParentAssetId inner join
         StandardTaskIndicatorToRead stir on i.UniversalID = stir.IndicatorToReadId inner join
         StandardTask s on stir.ParentStandardTaskId = s.UniversalID inner join
         DataCollectionSet d on s.UniversalID = d.AssignedStandardTaskId
    where {assignmentWhereClause} ( 
          b.BarCodeString = ? )
union
select d.UniversalID
    from BarCode b inner join
         Asset a on b.UniversalID = a.BarcodeId inner join
         Indicator i on a.UniversalID = i.ParentAssetId inner join
         WorkOrderTaskIndicatorToRead witr on i.UniversalID = witr.IndicatorToReadId inner join
         WorkOrderTask w on witr.ParentWorkOrderTaskId = w.UniversalID inner join
         DataCollectionSet d on w.UniversalID = d.AssignedWorkOrderTaskId
    where {assignmentWhereClause} ( 
          b.BarCodeString = ? )
";
                // Placeholders are positional, so the array follows branch order: with a computer,
                // [pcId, %code%] then [pcId, code] three times, 8 values for 8 placeholders;
                // without one, [%code%] then [code] three times, 4 values.
                object[] allParamsOneTime = isAssigned ? new object[] { CurrentMobileComputer.UniversalID, includeRange } : new object[] { includeRange };

                object[] involvedAssetParams = isAssigned ? new object[] { CurrentMobileComputer.UniversalID, includeRangeNoWildcard } : new object[] { includeRangeNoWildcard };

                var allParamsInvolved = allParamsOneTime.Concat(involvedAssetParams).ToArray();

                allParamsInvolved = allParamsInvolved.Concat(involvedAssetParams).ToArray();

                allParamsInvolved = allParamsInvolved.Concat(involvedAssetParams).ToArray();

                IList<Guid?> results = await SQL.QueryScalarsAsync<Guid?>(dataCollectionSetOneTimeQuery, allParamsInvolved);

                if (results?.Count > 0)
                {
                    // Ids from the query are kept only when the activity is already in
                    // DataCollectionSets, so a scan here only selects among loaded activities and
                    // adds none.
                    var data = DataCollectionSets.Where(a => results.Contains(a?.Item?.UniversalID));

                    if (data != null && data.Count() > 0)
                    {
                        BarcodeMatches.AddRange(data);
                    }
                }

                // On a match the search text and type filter are reset so the matches are shown
                // unfiltered; setting Scanned also triggers the scan command's can-execute update.
                if (BarcodeMatches.Count > 0)
                {
                    SearchText = null;
                    CurrentType = CollectionType.All;
                    Scanned = true;
                    ActivitiesToShow.ReplaceAll(BarcodeMatches);
                }
                else
                {
                    // No match shows an alert and leaves Scanned and the displayed list unchanged.
                    await DisplayAlert(Resources.ActivityBarcodeErrorTitle, Resources.ActivityBarcodeErrorMessage, Resources.ActivityBarcodeErrorOk);
                }
            }
            finally
            {
                _dcsLock.Release();
            }
        }

        /// <summary>
        /// Called when scanned changed.
        /// </summary>
        protected void OnScannedChanged()
        {
            Trace.TrackEvent<ActivityListPageModel>("Barcode scanned changed");

            // Can-execute is re-evaluated on the main thread; the returned task is not awaited, so
            // this method returns before the update runs.
            Platform.InvokeOnMainThreadAsync(() => ScanBarcodeCommand.ChangeCanExecute());
        }

        /// <summary>
        /// Clears the scanned.
        /// </summary>
        /// <returns>The <see cref="Task"/>.</returns>
        public async Task ClearScanned()
        {
            // Holds the lock for the whole reload, which is why it calls GetAndShowData, which
            // takes no lock, rather than a locked variant.
            await _dcsLock.WaitAsync();
            try
            {
                Trace.TrackEvent<ActivityListPageModel>("Barcode scan cleared");

                // Cleared before the login check, so the scan view is dropped even when no valid
                // login exists and the list is not reloaded.
                Scanned = false;

                if (await LoginProvider.GetAndValidateLoginInfo() == null)
                {
                    return;
                }

                // Uses the normal refresh interval, so a fetch happens only when the cached data
                // is older than it.
                await GetAndShowData(false, UserSettings.RefreshInterval);
            }
            finally
            {
                _dcsLock.Release();
            }
        }

        #region overrides

        /// <summary>
        /// Sets this view model's core methods, initializes it, and finally sets the title.
        /// </summary>
        /// <param name="initData">The object to base the initialization on.</param>
        public override void Initialize(ActivityListInformation initData)
        {
            if (initData == null)
            {
                throw new ArgumentNullException(nameof(initData));
            }

            base.Initialize(initData);

            CurrentMobileComputer = initData.MobilePC;
            // ComputerChanged is consumed later by ViewIsAppearingAsync; the title falls back to
            // the app name when no computer is given.
            ComputerChanged = initData.ComputerChanged;
            Title = CurrentMobileComputer?.ComputerName ?? Resources.AppName;
        }

        /// <summary>
        /// Inits this instance.
        /// </summary>
        /// <param name="returnedData">The returned data.</param>
        public override void ReverseInitialize(string returnedData)
        {
            if (returnedData == null)
            {
                return;
            }

            // Text returned by a popped page is shown as a notification; null means there is
            // nothing to report.
            NotificationMessage = returnedData;
        }

        /// <summary>
        /// Occurs immediately before the View related to this PageModel is about to appear.
        /// </summary>
        public override async Task ViewIsAppearingAsync()
        {
            await base.ViewIsAppearingAsync();
            IsScrolledToSelected = false;

            // Nothing is loaded while a logout is in progress.
            if (IsLoggingOut)
            {
                return;
            }

            // When a pending link navigated elsewhere, loading this list is skipped.
            if (await CheckLinkLocation())
            {
                return;
            }

            await WrapInIsBusy(async () =>
            {
                // The disabled-network notice is raised at most once per instance.
                if (!NetworkErrorMessageHasShown && UserSettings.DisableConnection)
                {
                    NotificationMessage = Resources.NetworkConnectionDisabled;
                    Trace.TrackEvent<ComputerListPageModel>("Network setting is disabled");
                    NetworkErrorMessageHasShown = true;
                }

                // When any loaded activity was never downloaded or is older than the refresh
                // interval, local checksheets with no entered readings or notes are discarded
                // before reloading.
                if (DataCollectionSets != null && DataCollectionSets.Count > 0)
                {
                    if (DataCollectionSets.Any(x => x.Item.LastDownloadedAt == null) || DataCollectionSets.Any(x => (DateTime.UtcNow - x.Item.LastDownloadedAt) > UserSettings.RefreshInterval))
                    {
                        await ClearEmptyChecksheets();
                    }
                }

                // Registration happens before the login check, so scans are received even if the
                // load below returns early; ViewIsDisappearingAsync removes it.
                BarcodeReader.RegisterBarcodeListener(this);

                await _dcsLock.WaitAsync();
                try
                {
                    var needtoRefresh = false;
                    var loginInfo = await LoginProvider.GetAndValidateLoginInfo();

                    if (loginInfo == null)
                    {
                        return;
                    }

                    // A refresh is forced when the login provider requests one or a different
                    // computer was chosen.
                    needtoRefresh = LoginProvider.NeedToRefresh || ComputerChanged;
                    // User settings stored in SQLite are copied into the in-memory UserSettings,
                    // with the photo size from Settings when Settings is loaded, before the
                    // command flags below are re-announced.
                    ComputerListPageModel.CopyUserSettings(await SQL.GetFirstResult<Core.Services.UserSettings>(null, true), UserSettings, Settings?.InspectionPhotoMaxSize);

                    // Settings command flags
                    OnPropertyChanged(nameof(ShowNFC));
                    OnPropertyChanged(nameof(ShowBarcode));
                    OnPropertyChanged(nameof(EnablePullToRefresh));
                    // Connectivity is switched off when the user disabled the network in settings.
                    Connectivity.AllowConnectivity = !UserSettings.DisableConnection;

                    if (needtoRefresh)
                    {
                        // A one-second staleness limit makes almost any cached data count as
                        // expired, so a fetch is attempted whenever connected; both refresh flags
                        // are cleared only after this completes.
                        await GetAndShowData(Connectivity.IsConnected, TimeSpan.FromSeconds(1));
                        LoginProvider.NeedToRefresh = false;
                        ComputerChanged = false;

                        // The login info is written back after the forced refresh and the ordinary
                        // load below is skipped.
                        await LoginProvider.SetLoginInfo(loginInfo);
                        return;
                    }

                    // Don't update until scan is cleared.
                    if (!Scanned)
                    {
                        await GetAndShowData(Connectivity.IsConnected, UserSettings.RefreshInterval);
                    }
                }
                finally
                {
                    _dcsLock.Release();
                }
            });
        }

        /// <summary>
        /// Check if Link Is Forced and Go to That Location.
        /// </summary>
        /// <returns>If it navigated to link.</returns>
        public async Task<bool> CheckLinkLocation()
        {
            // No pending link: returns false and the caller continues loading the list.
            if (Platform.LinkLocation == null)
            {
                return false;
            }

            // Ensure Source is First in the Stack when we are forced to the root and Android Back Button is Pressed.
            if (Platform.PopToRoot)
            {
                // The flag is cleared before popping so the pop to root happens once.
                Platform.PopToRoot = false;
                await PopPageModel(false, true);
                return true;
            }

            // A link location equal to "activity" in any case is cleared here and the method
            // returns false, so the caller loads the list normally.
            if (Platform.LinkLocation.Equals("activity", StringComparison.CurrentCultureIgnoreCase))
            {
                Platform.LinkLocation = null;
                Platform.LinkQueries?.Clear();
            }
            else
            {
                var linked = false;
                await WrapInIsBusy(async () =>
                {
                    // The semaphore is taken inside WrapInIsBusy and released before it ends,
                    // serializing this navigation with other list loads.
                    await _dcsLock.WaitAsync().ConfigureAwait(false);
                    try
                    {
                        Trace.TrackEvent<ActivityListPageModel>("Navigating  to checksheet from link");

                        // A fetch is forced with a one-second limit so the linked activity can be
                        // found even if not yet cached; GetData returns null when settings could
                        // not be obtained, which leads to clearing the link.
                        var dcs = await GetData(true, TimeSpan.FromSeconds(1));

                        // The link's id is compared with each activity's UniversalID; an unknown
                        // id clears the link instead of navigating.
                        var guidToMatch = Platform.GetLinkGuid("activity");

                        var activity = dcs?.FirstOrDefault(x => x.UniversalID == guidToMatch);

                        if (activity != null)
                        {
                            linked = true;
                            var info = new ChecksheetInformation(activity, CurrentMobileComputer);

                            if (!UserSettings.UseSingleScreen)
                            {
                                await PushPageModel<ChecksheetPageModel, ChecksheetInformation>(info);
                            }
                            else
                            {
                                await PushPageModel<SinglePageChecksheetPageModel, ChecksheetInformation>(info);
                            }
                        }
                        else
                        {
                            Platform.LinkLocation = null;
                            Platform.LinkQueries?.Clear();
                        }
                    }
                    finally
                    {
                        _dcsLock.Release();
                    }
                });

                // True only when a checksheet page was pushed.
                return linked;
            }

            return false;
        }

        /// <summary>
        /// Occurs immediately after the View related to this PageModel has disappeared.
        /// </summary>
        protected async override Task ViewIsDisappearingAsync()
        {
            // The barcode listener is removed before base teardown so scans stop reaching this
            // page once it disappears.
            this.UnregisterBarcodeReader();
            await base.ViewIsDisappearingAsync();
        }

        /// <summary>
        /// Percent complete asynchronous.
        /// </summary>
        /// <returns>The <see cref="Task"/>.</returns>
        protected async Task UpdatePercentCompleteAsync()
        {
            // Recomputes each loaded activity's PercentComplete from SQLite through its checksheet
            // id; items without a checksheet id keep their previous value.
            if (DataCollectionSets == null)
            {
                return;
            }

            foreach (var dcs in DataCollectionSets.Select(i => i.Item).ToList())
            {
                if (dcs?.Checksheet?.UniversalID != null)
                {
                    dcs.PercentComplete = await PercentComplete
                        .Calculate(SQL, (Guid)dcs.Checksheet.UniversalID);
                }
            }
        }

        /// <summary>
        /// Updates the percent complete async.
        /// </summary>
        /// <param name="toFind">The data collection set to find.</param>
        /// <param name="updateFrom">The checksheet.</param>
        internal void UpdatePercentCompleteAsync(DataCollectionSet toFind, CheckSheet updateFrom)
        {
            // Synchronous despite its name: finds the loaded activity with the same UniversalID
            // and sets its PercentComplete from the given checksheet, or to 0 when the checksheet
            // is null; an activity not in the list is ignored.
            var correctDCS = DataCollectionSets.Where(dcs => dcs?.Item.UniversalID == toFind.UniversalID).Select(dcs => dcs.Item).FirstOrDefault();
            if (correctDCS != null)
            {
                correctDCS.PercentComplete = updateFrom?.CalculatePercentComplete() ?? 0;
            }
        }

        /// <summary>
        /// Initializes the specified offline mode.
        /// </summary>
        /// <param name="shouldAttemptFetch">A value indicating whether we should attempt to fetch data and update the cache.</param>
        /// <param name="attemptFetchAfter">If the cache is older than this value fetch.</param>
        /// <returns>Task.</returns>
        public async Task GetAndShowData(bool shouldAttemptFetch, TimeSpan attemptFetchAfter)
        {
            // Returns without change when GetData yields null because settings were unavailable;
            // while Scanned is set, data is still fetched and cached but the list is not replaced.
            var dcs = await GetData(shouldAttemptFetch, attemptFetchAfter);

            if (!Scanned && dcs != null)
            {
                Trace.TrackEvent<ActivityListPageModel>("Data found");
                await ReplaceAllDataInDataCollectionSets(dcs, attemptFetchAfter);
            }
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <param name="shouldAttemptFetch">A value indicating whether we should attempt to fetch data and update the cache.</param>
        /// <param name="attemptFetchAfter">If the cache is older than this value fetch.</param>
        /// <returns>Task.</returns>
        protected async Task<IList<DataCollectionSet>> GetData(bool shouldAttemptFetch, TimeSpan attemptFetchAfter)
        {
            // Server flags are refreshed first; the resulting ServerFlags is later passed to each
            // task download in ReplaceAllDataInDataCollectionSets.
            await AssignServerFlags(shouldAttemptFetch);

            // Without settings after an attempted fetch, no activities are returned at all.
            if (!await AssignSettings(shouldAttemptFetch, attemptFetchAfter))
            {
                return null;
            }

            IList<DataCollectionSet> activities;

            // The loaded list is reused only when it is non-empty and every item was downloaded
            // within attemptFetchAfter; with a 15-minute limit, one item downloaded 20 minutes ago
            // sends the whole list back to the cache and possibly the server.
            if (DataCollectionSets == null ||
                DataCollectionSets.Count == 0 ||
                DataCollectionSets.Any(x => x.Item.LastDownloadedAt == null) ||
                DataCollectionSets.Any(x => (DateTime.UtcNow - x.Item.LastDownloadedAt) > attemptFetchAfter))
            {
                // take cached results
                IList<DataCollectionSet> allActivities = await SQL.GetPersistentTable<DataCollectionSet>(null, false);

                // The cache holds activities for all computers; only those assigned to the current
                // one are kept, and with no computer selected only those with no assigned
                // computer.
                activities = allActivities
                    .Where(x => x.AssignedComputerId == CurrentMobileComputer?.UniversalID)
                    .ToList();

                if (activities == null ||
                    activities.Count == 0 ||
                    activities.Any(x => x.LastDownloadedAt == null) ||
                    activities.Any(x => (DateTime.UtcNow - x.LastDownloadedAt) > attemptFetchAfter))
                {
                    // Not asked to fetch: expired rows are pruned and whatever was cached is
                    // returned, even if stale or empty.
                    if (!shouldAttemptFetch)
                    {
                        await SQL.RemoveExpired<DataCollectionSet>();
                        return activities;
                    }

                    // A new id brackets the server call with StartHistory and EndHistory records
                    // for the current computer.
                    PersistentReference<Persistent> syncHistoryId = (PersistentReference<Persistent>)Guid.NewGuid();

                    await Repository.StartHistory(syncHistoryId, CurrentMobileComputer);

                    IList<DataCollectionSet> newActivities = await Repository.GetActivities<DataCollectionSet>(CurrentMobileComputer);

                    await Repository.EndHistory(syncHistoryId, CurrentMobileComputer);

                    if (newActivities != null)
                    {
                        // Locally created checksheets are reattached to the fresh activities they
                        // were collected for, so the server copies keep a link to that local work.
                        IList<CheckSheet> checksheetList = await SQL.GetPersistentTable<CheckSheet>(x => x.CreatedLocally, false);
                        foreach (var activity in newActivities)
                        {
                            var matchingChecksheet =
                                checksheetList.FirstOrDefault(x => x.CollectedForDataCollectionSetId == activity.UniversalID);

                            if (matchingChecksheet != null)
                            {
                                activity.LocalChecksheet = matchingChecksheet;
                            }

                            activity.AssignedComputer = CurrentMobileComputer;
                        }

                        // The new activities are written with their references, expired rows are
                        // pruned and the server list becomes the result; if the server returned
                        // null, the stale cached list is returned instead.
                        await SQL.InsertOrReplaceAllWithReferencesOne(newActivities);
                        await SQL.RemoveExpired<DataCollectionSet>();
                        activities = newActivities;
                    }
                }
            }
            else
            {
                activities = DataCollectionSets.Select(x => x.Item).ToList();
            }

            return activities;
        }

        /// <summary>
        /// Assigns the settings.
        /// </summary>
        /// <param name="shouldAttemptFetch">A value indicating whether we should attempt to fetch data and update the cache.</param>
        /// <param name="lowerTimespan">If the cache is older than this value fetch.</param>
        /// <returns>A value indicating whether the cache is valid.</returns>
        private async Task<bool> AssignSettings(bool shouldAttemptFetch, TimeSpan lowerTimespan)
        {
            // Settings are reloaded only when absent, never downloaded or older than
            // lowerTimespan; otherwise the method returns true with no work.
            if (Settings == null || Settings.LastDownloadedAt == null || DateTime.UtcNow - Settings.LastDownloadedAt > lowerTimespan)
            {
                if (shouldAttemptFetch)
                {
                    // The server copy is preferred; if it is null, the stored settings are used,
                    // and any result is tied to the current computer and saved.
                    Settings = await Repository.GetSettings<Settings>(CurrentMobileComputer);

                    if (Settings == null)
                    {
                        await GetSettingsFromDatabase();
                    }

                    if (Settings != null)
                    {
                        Settings.AssignedMobilePC = CurrentMobileComputer;
                        await SQL.InsertOrReplaceWithChildren(Settings);
                    }
                }
                else
                {
                    await GetSettingsFromDatabase();
                }

                await SQL.RemoveExpired<Settings>();

                // Stored on the trace as the string True or False; missing settings give False.
                Trace.EnforceRouteCompliance = (Settings?.EnforceRouteCompliance == true).ToString(CultureInfo.InvariantCulture);

                // Failure is reported only when a fetch was attempted; without a fetch, a null
                // Settings still counts as a valid cache.
                if (Settings == null && shouldAttemptFetch)
                {
                    return false;
                }

                // Registers the current Settings instance with the FreshIOC container after each
                // reload.
                FreshIOC.Container.Register<Settings>(Settings);

                if (UserSettings?.CurrentTheme != null)
                {
                    // Alarm types that have an id are handed to the theme keyed by that id;
                    // ToDictionary throws on a duplicate id, and with no alarm types the theme
                    // gets null.
                    var theme = UserSettings.CurrentTheme;
                    // Set the user override colours for the alarms.
                    theme.ImportedAlarmColours = Settings?.AlarmTypes?
                        .Where(at => at.UniversalID.HasValue)
                        .ToDictionary(at => at.UniversalID.Value);
                }
            }

            return true;
        }

        /// <summary>
        /// Assigns the server flags.
        /// </summary>
        /// <param name="shouldAttemptFetch">A value indicating whether we should attempt to fetch data and update the cache.</param>
        private async Task AssignServerFlags(bool shouldAttemptFetch)
        {
            // Starts from the stored flags, or defaults when none are stored; the instance is
            // registered below even when no fetch happens.
            ServerFlags = await SQL.GetFirstResult<Core.Services.ServerFlags>(null, true) ?? new Core.Services.ServerFlags();

            if (shouldAttemptFetch)
            {
                // Fetch ServerFlags from service.
                var functionality = await Repository.GetSupportedFunctionality();

                // Each flag becomes true only when the server response is present and says true; a
                // null response turns every flag off and records the server version as Unknown.
                ServerFlags.SupportsMultipleMeasurementPoints = functionality?.SupportsMultipleMeasurementPoints == true;
                ServerFlags.SupportsMultipleMeasurementPointPhotos = functionality?.SupportsMultipleMeasurementPointPhotos == true;
                ServerFlags.SupportsChecksheetDownload = functionality?.SupportsChecksheetDownload == true;
                ServerFlags.SwitchMobileComputer = functionality?.SwitchMobileComputer == true;
                ServerFlags.LastDownloadedOn = DateTime.UtcNow;
                ServerFlags.ServerVersion = functionality?.ServerVersion ?? "Unknown";
                Trace.ServerVersion = functionality?.ServerVersion ?? "Unknown";
                ServerFlags.AutoAssignChecksheetLoggedinUser = functionality?.AutoAssignChecksheetLoggedinUser == true;
                ServerFlags.SupportsFluidSamples = functionality?.SupportsFluidSamples == true;
                ServerFlags.BackgroundUpload = functionality?.BackgroundUpload == true;
                ServerFlags.SupportsWorkRequests = functionality?.SupportsWorkRequests == true;
                ServerFlags.SupportAddIndicatorReading = functionality?.SupportsAddIndicatorReading == true;
                ServerFlags.SupportsWorkRequestPhoto = functionality?.SupportsWorkRequestPhoto == true;
                ServerFlags.SupportsChecksheetDocuments = functionality?.SupportsChecksheetDocuments == true;

                // The table is emptied before the insert, so it holds a single row of flags.
                await SQL.DeleteAll<Core.Services.ServerFlags>();
                await SQL.Insert(ServerFlags);
            }

            FreshIOC.Container.Register(ServerFlags);
        }

        /// <summary>
        /// Gets the settings from database.
        /// </summary>
        private async Task GetSettingsFromDatabase()
        {
            IList<Settings> results = await SQL.GetPersistentTable<Settings>(null, true);

            // With a computer selected and rows present, picks the settings assigned to that
            // computer, or null if none is; otherwise picks the settings with no assigned
            // computer.
            Settings = results != null && results.Count > 0 && CurrentMobileComputer != null
                ? results.FirstOrDefault(x => x.AssignedMobilePCId == CurrentMobileComputer.UniversalID)
                : results.FirstOrDefault(x => !x.AssignedMobilePCId.HasValue);
        }

        /// <summary>
        /// Replaces all data in data collection sets.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="attemptFetchAfter">If the cache is older than this value fetch.</param>
        /// <returns>The <see cref="Task"/>.</returns>
        private async Task ReplaceAllDataInDataCollectionSets(IList<DataCollectionSet> data, TimeSpan attemptFetchAfter)
        {
            // Each activity is wrapped afresh; the wrappers are merged into the existing
            // collection rather than replacing it.
            var workingData = data.Select(i => new DataCollectionSetPageModel(i, UserSettings)).ToList();
            IList<Favorite> favoriteTable = await SQL.GetTable<Favorite>(null, true);

            // Wrappers whose activity id appears in the favorite table are flagged as favorites.
            workingData.ForEach(
                x => x.Favorited = favoriteTable.FirstOrDefault(
                    f => f.DataCollectionSetFavoritedId == x.Item.UniversalID) != null);

            // Favorites come first, then earliest ActivityDate, then ActivityCode; FavoriteClicked
            // re-sorts with the same order.
            workingData = workingData?
                .OrderByDescending(x => x.Favorited)
                .ThenBy(y => y.Item.ActivityDate)
                .ThenBy(z => z.Item.ActivityCode)
                .ToList();

            // Activities already uploaded are removed from the working list in place before it
            // reaches the collection.
            await RemoveUploadedItems(workingData);

            // Cleared before merging and filtering so FilterAndSearchAsync reads
            // DataCollectionSets rather than the barcode matches.
            Scanned = false;

            // The callback copies the listed fields from the new wrapper's item onto the existing
            // target's item and returns the target; other fields of the target, such as
            // LastDownloadedAt and LocalChecksheet, are left untouched by it.
            DataCollectionSets.MergeAll(
                workingData,
                (source, target) =>
                {
                    target.Item.ActivityCode = source.Item.ActivityCode;
                    target.Item.ActivityDate = source.Item.ActivityDate;
                    target.Item.AssignedAsset = source.Item.AssignedAsset;
                    target.Item.AssignedEmployee = source.Item.AssignedEmployee;
                    target.Item.AssignedStandardJob = source.Item.AssignedStandardJob;
                    target.Item.AssignedStandardTask = source.Item.AssignedStandardTask;
                    target.Item.AssignedWorkOrderTask = source.Item.AssignedWorkOrderTask;
                    target.Item.DateAndTimeLastUploaded = source.Item.DateAndTimeLastUploaded;
                    target.Item.LastUpdatedOn = source.Item.LastUpdatedOn;
                    target.Item.PercentComplete = source.Item.PercentComplete;
                    target.Item.SequenceNumber = source.Item.SequenceNumber;
                    target.Item.SourceDocumentType = source.Item.SourceDocumentType;
                    target.Item.Status = source.Item.Status;
                    target.Item.TimesUploaded = source.Item.TimesUploaded;
                    target.Item.Type = source.Item.Type;
                    target.Item.Title = source.Item.Title;
                    target.Item.AssignedChecksheet = source.Item.AssignedChecksheet;
                    target.Item.ChecksheetNumber = source.Item.ChecksheetNumber;

                    return target;
                });

            // ActivitiesToShow is rebuilt before the slower percent and task downloads, which then
            // set values on the existing items.
            await FilterAndSearchAsync();

            await UpdatePercentCompleteAsync();

            var startedAt = DateTime.UtcNow;

            // Picks activities with no asset, no download time, no task download time, or a task
            // older than attemptFetchAfter measured from startedAt.
            List<DataCollectionSet> downloadAssets = DataCollectionSets?.Where(x => x.Item?.AssignedAsset == null ||
                x.Item.LastDownloadedAt == null ||
                x.Item.AssignedTask?.LastDownloadedAt == null ||
                (startedAt - x.Item.AssignedTask.LastDownloadedAt) > attemptFetchAfter).Select(y => y.Item).ToList();

            if (downloadAssets != null)
            {
                var tasks = new List<Task<TaskBase>>(downloadAssets.Count);

                foreach (DataCollectionSet dcs in downloadAssets)
                {
                    tasks.Add(GetDataAndAssignTaskFields(startedAt, attemptFetchAfter, dcs));

                    // At most four downloads run at once: adding the fourth waits for any one to
                    // finish and drops it; with ten activities, seven waits happen in the loop and
                    // the last three are awaited by WhenAll.
                    if (tasks.Count >= 4)
                    {
                        var doneTask = await Task.WhenAny(tasks);

                        tasks.Remove(doneTask);
                    }
                }

                await Task.WhenAll(tasks);
            }

            // Deal with 'TempData' checksheets that were created with a 'temporary' dataCollectionSet
            IList<CheckSheet> checksheetList = await SQL.GetPersistentTable<CheckSheet>(null, false);
            {
                // Only activities picked for download are checked; those without a checksheet
                // number take it from the local checksheet whose id equals ChecksheetId, or else
                // the checksheet's UniversalID, and are saved even when no match leaves it null.
                var dataNeedingChecksheetNumber =
                    downloadAssets.Where(x => x.ChecksheetNumber == null);

                if (checksheetList.Any() && dataNeedingChecksheetNumber.Any())
                {
                    foreach (var dcs in dataNeedingChecksheetNumber)
                    {
                        var matchingCheckSheet = checksheetList.FirstOrDefault(x => x.UniversalID == (dcs.ChecksheetId ?? dcs.Checksheet?.UniversalID));

                        dcs.ChecksheetNumber = matchingCheckSheet?.ChecksheetNumber;

                        await SQL.InsertOrReplace(dcs);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the data and assigns the task fields.
        /// </summary>
        /// <param name="startedAt">The start date time.</param>
        /// <param name="attemptFetchAfter">If the cache is older than this value fetch.</param>
        /// <param name="dcs">The dcs.</param>
        /// <returns>The <see cref="Task"/>.</returns>
        private async Task<TaskBase> GetDataAndAssignTaskFields(DateTime startedAt, TimeSpan attemptFetchAfter, DataCollectionSet dcs)
        {
            Trace.TrackEvent<ActivityListPageModel>("Getting assets");

            TaskBase task = null;

            try
            {
                // Uses ChecksheetPageModel's static loader; NotSupportedException sets the error
                // message and yields null, while other exceptions reach the caller's WhenAny or
                // WhenAll.
                task = await ChecksheetPageModel.GetData(dcs, CurrentMobileComputer, SQL, Repository, Settings, UserSettings, ServerFlags, startedAt, attemptFetchAfter, Connectivity, Trace, File);
            }
            catch (NotSupportedException)
            {
                ErrorMessage = Resources.InvalidSourceTypeDocument;
            }

            if (task == null)
            {
                // A null task leaves the activity unchanged and unsaved.
                return null;
            }

            // The task is attached, its asset becomes the activity's asset and gains the activity
            // in its list, and the activity is saved with its children.
            dcs.AssignedTask = task;
            if (task.TaskAsset != null)
            {
                dcs.AssignedAsset = task.TaskAsset;
                task.TaskAsset.DataCollectionSets.Add(dcs);
            }

            await SQL.UpdateWithChildren(dcs);

            return task;
        }

        /// <summary>
        /// Removes the uploaded items.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>The <see cref="Task"/>.</returns>
        private async Task RemoveUploadedItems(IList<DataCollectionSetPageModel> data)
        {
            Trace.TrackEvent<ActivityListPageModel>("Remove uploaded items");

            // Returns with the list unchanged when there is nothing to filter or nothing uploaded.
            if (data == null || data.Count <= 0)
            {
                return;
            }

            IList<UploadedItem> uploadedItems = await SQL.GetPersistentTable<UploadedItem>(null, true);

            if (uploadedItems == null || uploadedItems.Count <= 0)
            {
                return;
            }

            // ToList snapshots the matches first because removing from data while enumerating that
            // same query over it would fail.
            foreach (DataCollectionSetPageModel item in data.Where(x => uploadedItems.Any(u => u.Matches(x.Item))).ToList())
            {
                data.Remove(item);
            }

            await SQL.RemoveExpired<UploadedItem>();
        }

        /// <summary>
        /// Favorites the command.
        /// </summary>
        /// <param name="dcs">The DCS.</param>
        /// <returns>Task.</returns>
        public async Task FavoriteClicked(DataCollectionSetPageModel dcs)
        {
            // Toggles the favorite: an existing record for the activity is deleted, otherwise a
            // new record with a new id and the current time is stored.
            Favorite favoriteMatch = await SQL.GetFirstResult<Favorite>(x => x.DataCollectionSetFavoritedId == dcs.Item.UniversalID, false);

            if (favoriteMatch != null)
            {
                await SQL.Remove<Favorite>(favoriteMatch.UniversalID);
                dcs.Favorited = false;
                NotificationMessage = Resources.ItemUnfavorited;
            }
            else
            {
                favoriteMatch = new Favorite
                {
                    DataCollectionSetFavorited = dcs.Item,
                    UniversalID = Guid.NewGuid(),
                    LastDownloadedAt = DateTime.UtcNow
                };

                await SQL.InsertOrReplaceWithReferencesOne(favoriteMatch);

                dcs.Favorited = true;
                NotificationMessage = Resources.ItemFavorited;
            }

            // The whole collection is re-sorted in the reload order, moving the toggled item
            // between favorites and the rest, then the filter is re-applied without taking the
            // lock.
            DataCollectionSets.ReplaceAll(DataCollectionSets
                .OrderByDescending(x => x.Favorited)
                .ThenBy(y => y.Item.ActivityDate)
                .ThenBy(z => z.Item.ActivityCode)
                .ToList());

            await SQL.RemoveExpired<Favorite>();
            await FilterAndSearchAsync();
        }

        /// <summary>
        /// Filters the checksheets.
        /// </summary>
        /// <param name="activities">The activities.</param>
        /// <returns>The <see cref="IEnumerable{DataCollectionSet}"/>.</returns>
        public IEnumerable<DataCollectionSetPageModel> FilterChecksheets(IEnumerable<DataCollectionSetPageModel> activities)
        {
            Trace.TrackEvent<ActivityListPageModel>("Filter checksheets by collection type");

            // CollectionType is cast to DataCollectionSetType, so Repetitive (10) and OneTime (20)
            // must keep the numbers of that type; All (0) skips the filter.
            return CurrentType != CollectionType.All
                ? activities.Where(x => x?.Item?.Type == (DataCollectionSetBase.DataCollectionSetType)CurrentType)
                : activities;
        }

        /// <summary>
        /// Toggles the on filter checksheet.
        /// </summary>
        /// <returns>The <see cref="Task"/>.</returns>
        public async Task ToggleOnFilterChecksheets()
        {
            // Cycles All, Repetitive, OneTime, then back to All, announcing each step as a
            // notification.
            if (CurrentType == CollectionType.All)
            {
                CurrentType = CollectionType.Repetitive;
                NotificationMessage = Resources.RepetitiveChecksheets;
            }
            else if (CurrentType == CollectionType.Repetitive)
            {
                CurrentType = CollectionType.OneTime;
                NotificationMessage = Resources.OneTimeChecksheets;
            }
            else if (CurrentType == CollectionType.OneTime)
            {
                CurrentType = CollectionType.All;
                NotificationMessage = Resources.AllChecksheets;
            }

            await FilterAndSearchAsync();
        }

        /// <summary>
        /// Gets the data asynchronous.
        /// </summary>
        /// <returns>The <see cref="Task"/>.</returns>
        public async Task RefreshData()
        {
            // Filter, scan state and matches are reset under the lock; without a valid login or
            // connection nothing is fetched, but the list is still re-filtered in the finally
            // block.
            await _dcsLock.WaitAsync().ConfigureAwait(false);
            try
            {
                Trace.TrackEvent<ActivityListPageModel>("Refresh Data");

                CurrentType = CollectionType.All;
                Scanned = false;
                BarcodeMatches = new List<DataCollectionSetPageModel>();

                if (await LoginProvider.GetAndValidateLoginInfo() != null && Connectivity.IsConnected)
                {
                    // The cache is cleared without dropping the loaded collections, then a fetch
                    // is forced with a one-second limit.
                    await ClearCache(false);
                    await GetAndShowData(true, TimeSpan.FromSeconds(1));
                }
            }
            finally
            {
                // The lock must be released before FilterAndSearchAsyncLocked, which waits on the
                // same one-slot semaphore and would otherwise wait forever.
                _dcsLock.Release();
                SearchText = null;
                IsScrolledToSelected = false;
                await FilterAndSearchAsyncLocked();
            }
        }

        /// <summary>
        /// Logout.
        /// </summary>
        /// <param name="sessionExpired">A value indicating whether the user's session has expired on the server and we should make them log in again immediately.</param>
        public override async Task Logout(bool sessionExpired = false)
        {
            // The cache and the loaded collections are cleared before the base logout runs.
            await ClearCache(true);
            await base.Logout(sessionExpired);
        }

        /// <summary>
        /// Clears the cache.
        /// </summary>
        /// <param name="clearDataCollectionSets">If we should clear the data collection sets.</param>
        public virtual async Task ClearCache(bool clearDataCollectionSets)
        {
            Scanned = false;
            // Empty local checksheets are discarded first because that check walks
            // DataCollectionSets, which may be replaced just below.
            await ClearEmptyChecksheets();

            if (clearDataCollectionSets)
            {
                // New empty collections are assigned rather than the old ones cleared, so each
                // assignment raises PropertyChanged.
                DataCollectionSets = new ObservableRangeCollection<DataCollectionSetPageModel>();
                ActivitiesToShow = new ObservableRangeCollection<DataCollectionSetPageModel>();

                BarcodeMatches = new List<DataCollectionSetPageModel>();
            }

            await base.ClearCache();
        }

        /// <summary>
        /// Clears the empty checksheets.
        /// </summary>
        public async Task ClearEmptyChecksheets()
        {
            if (DataCollectionSets != null)
            {
                foreach (var dcs in DataCollectionSets.Select(x => x.Item))
                {
                    // Only activities with a local checksheet are checked; that checksheet is
                    // loaded with its readings from SQLite.
                    var checksheet = dcs?.LocalChecksheet?.UniversalID != null ? await SQL.GetResultWithChildren<CheckSheet>(dcs.LocalChecksheet.UniversalID) : null;

                    // A checksheet counts as empty when no reading was entered and none has notes;
                    // All is true for a checksheet with no readings, so such checksheets are
                    // cleared too.
                    if (checksheet != null && checksheet.Readings.All(r => r.ReadingEntered == false && string.IsNullOrWhiteSpace(r.Notes)))
                    {
                        await SQL.ClearLocalChecksheet(checksheet, Trace);
                        checksheet = null;
                    }
                }
            }
        }

        /// <summary>
        /// Filters the and search asynchronous locked.
        /// </summary>
        /// <returns>The <see cref="Task"/>.</returns>
        public async Task FilterAndSearchAsyncLocked()
        {
            // Entry point for callers that do not hold the lock, such as the debounced searcher
            // and RefreshData's finally block.
            await _dcsLock.WaitAsync().ConfigureAwait(false);
            try
            {
                await FilterAndSearchAsync();
            }
            finally
            {
                _dcsLock.Release();
            }
        }

        /// <summary>
        /// Filters the and search asynchronous. WARNING can cause pull to refresh Deadlock if not done on main thread - if threads are mixed up. Use FilterAndSearchAsyncLocked to fix.
        /// </summary>
        /// <returns>The <see cref="Task"/>.</returns>
        public async Task FilterAndSearchAsync()
        {
            Trace.TrackEvent<ActivityListPageModel>("Search Activities");

            // The source is the barcode matches while Scanned is set and the full list otherwise;
            // the type filter applies in both cases.
            IEnumerable<DataCollectionSetPageModel> activities = !Scanned ? DataCollectionSets : (IEnumerable<DataCollectionSetPageModel>)BarcodeMatches;

            activities = FilterChecksheets(activities);

            // Whitespace-only text counts as no search, leaving only the type filter applied.
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                var isAssigned = CurrentMobileComputer != null;
                var assignmentWhereClause = isAssigned ? "d.AssignedComputerId = ? and " : string.Empty;
                var includeRange = "%" + SearchText + "%";

                // Matches %text% in four UNION branches: activity code, title or directly assigned
                // asset number, and asset numbers reached through indicators on an assigned
                // checksheet, standard task or work order task; % and _ typed by the user still
                // act as LIKE wildcards.
                var dataCollectionSetOneTimeQuery = $@"
select d.UniversalID
      from DataCollectionSet d left join
           Asset a on d.AssignedAssetId = a.UniversalID
      where {assignmentWhereClause} (
            d.ActivityCode like ? or
            d.Title like ? or
            a.AssetNumber like ? )
union
select d.UniversalID
      from Asset a inner join
           Indicator i on a.UniversalID = i.ParentAssetId inner join
           IndicatorReading ir on i.UniversalID = ir.IndicatorToReadId inner join
           CheckSheet c on ir.CollectedOnChecksheetId = c.UniversalID inner join
           DataCollectionSet d on c.UniversalID = d.AssignedChecksheetId
      where {assignmentWhereClause} ( 
            a.AssetNumber like ? )
union
select d.UniversalID
      from Asset a inner join
           Indicator i on a.UniversalID = i.ParentAssetId inner join
           StandardTaskIndicatorToRead stir on i.UniversalID = stir.IndicatorToReadId inner join
           StandardTask s on stir.ParentStandardTaskId = s.UniversalID inner join
           DataCollectionSet d on s.UniversalID = d.AssignedStandardTaskId
      where {assignmentWhereClause} ( 
            a.AssetNumber like ? )
union
select d.UniversalID
       from Asset a inner join
            Indicator i on a.UniversalID = i.ParentAssetId inner join
            WorkOrderTaskIndicatorToRead witr on i.UniversalID = witr.IndicatorToReadId inner join
            WorkOrderTask w on witr.ParentWorkOrderTaskId = w.UniversalID inner join
            DataCollectionSet d on w.UniversalID = d.AssignedWorkOrderTaskId
       where {assignmentWhereClause} ( 
             a.AssetNumber like ? )
";
                // With a computer: [pcId, p, p, p] then [pcId, p] three times, 10 values; without:
                // [p, p, p] then [p] three times, 6 values, matching the placeholders in order.
                object[] allParamsOneTime = isAssigned ? new object[] { CurrentMobileComputer.UniversalID, includeRange, includeRange, includeRange } : new object[] { includeRange, includeRange, includeRange };

                object[] involvedAssetParams = isAssigned ? new object[] { CurrentMobileComputer.UniversalID, includeRange } : new object[] { includeRange };

                var allParamsInvolved = allParamsOneTime.Concat(involvedAssetParams).ToArray();

                allParamsInvolved = allParamsInvolved.Concat(involvedAssetParams).ToArray();

                allParamsInvolved = allParamsInvolved.Concat(involvedAssetParams).ToArray();

                IList<Guid?> results = await SQL.QueryScalarsAsync<Guid?>(dataCollectionSetOneTimeQuery, allParamsInvolved);

                // Keeps only wrappers whose id is in the results, so a null or empty result
                // empties the list; the Where is lazy and runs when the collection below is built.
                activities = activities.Where(a => results != null && results.Count > 0 && results.Contains(a.Item.UniversalID));
            }

            // A new collection is assigned on every call instead of updating the old one, raising
            // a single PropertyChanged for ActivitiesToShow.
            ActivitiesToShow = new ObservableRangeCollection<DataCollectionSetPageModel>(activities);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(true);
            if (disposing)
            {
                Trace.TrackEvent<ActivityListPageModel>("Disposing");

                // The lock and debounced searcher are disposed, and both collections are replaced
                // with empty ones.
                _dcsLock?.Dispose();
                Searcher?.Dispose();

                DataCollectionSets = new ObservableRangeCollection<DataCollectionSetPageModel>();
                ActivitiesToShow = new ObservableRangeCollection<DataCollectionSetPageModel>();
            }
        }
        #endregion //overrides

        #region Explicit interfaces

        /// <summary>
        /// Gets the core methods.
        /// </summary>
        /// <value>The core methods.</value>
        IPageModelCoreMethods IBarcodeListener.CoreMethods => CoreMethods;

        /// <summary>
        /// Gets the platform interface.
        /// </summary>
        /// <value>The platform interface.</value>
        IPlatform IBarcodeListener.Platform => Platform;

        #endregion // Explicit intefaces

        /// <summary>
        /// Defines the collection type of activity.
        /// </summary>
        public enum CollectionType
        {
            /// <summary>
            /// Display all.
            /// </summary>
            All = 0,

            /// <summary>
            /// Display repetitive.
            /// </summary>
            Repetitive = 10,

            /// <summary>
            /// Display one time.
            /// </summary>
            OneTime = 20
        }
        #endregion // Methods
    }
}
