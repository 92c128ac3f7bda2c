/*
 * Drives a detail screen for one checksheet's indicator readings. It keeps one reading page model
 * per reading, tracks which reading is selected, and routes commands to pushed pages: notes,
 * photos, instructions, fluid samples, NFC writing, barcode scanning, marking an asset unavailable
 * and adding a reading. Initialize takes the checksheet from the init data, builds ReadingList and
 * subscribes to the checksheet's PropertyChanged. When the checksheet's SelectedReading changes
 * elsewhere, the selection here follows it, and the UpdatingSelectedReading flag stops the change
 * this class makes itself from coming back in. Each appearance loads the employee's card layout,
 * recomputes progress, resyncs the selection and registers for barcode scans. Each disappearance
 * unregisters, saves the layout and, in single-screen mode, saves and may upload the checksheet. A
 * scan or NFC read that matches the selected reading's barcodes turns on data entry, which most
 * commands need before they enable.
 */
namespace Gallenex.Mobile.Inspections.PageModels
{

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using Gallenex.Mobile.Core;
    using Gallenex.Mobile.Core.Barcodes;
    using Gallenex.Mobile.Core.Collections;
    using Gallenex.Mobile.Core.Controls;
    using Gallenex.Mobile.Core.Extensions;
    using Gallenex.Mobile.Core.Interfaces;
    using Gallenex.Mobile.Core.Model;
    using Gallenex.Mobile.Core.PageModels;
    using Gallenex.Mobile.Core.Services;
    using Gallenex.Mobile.Inspections.Collections;
    using Gallenex.Mobile.Inspections.Extensions;
    using Gallenex.Mobile.Inspections.Interfaces;
    using Gallenex.Mobile.Inspections.Layout;
    using Gallenex.Mobile.Inspections.Model;
    using FreshMvvm;
    using Xamarin.Forms;

    /// <summary>
    /// Implements IUploadsChecksheets so shared upload code can reach this model's repository and
    /// SQL instance. Implements IBarcodeListener so the barcode reader can deliver scans and push
    /// pages through this model.
    /// </summary>
    public class IndicatorDetailPageModel : BaseInspectionsPageModel<IndicatorDetailInformation, bool>, IUploadsChecksheets, IBarcodeListener
    {
        private IPermissionChecker _permissionChecker;

        public IPermissionChecker PermissionChecker
        {
            get => this._permissionChecker;
            set
            {
                if (object.Equals(this._permissionChecker, value))
                {
                    return;
                }

                this._permissionChecker = value;
                this.OnPropertyChanged(nameof(this.PermissionChecker));
            }
        }

        public IMedia Media { get; }

        private Settings _settings;

        /// <summary>
        /// The setter is private, so the value comes only from the constructor. CurrentSettings
        /// only returns this property, so a change raises both names and bindings on either
        /// refresh.
        /// </summary>
        public Settings Settings
        {
            get => this._settings;
            private set
            {
                if (object.Equals(this._settings, value))
                {
                    return;
                }

                this._settings = value;
                this.OnPropertyChanged(nameof(this.CurrentSettings));
                this.OnPropertyChanged(nameof(this.Settings));
            }
        }

        private IBarcodeReader barcodeReader;

        /// <summary>
        /// ScanBarcodeCommand's CanExecute checks this for null. ViewIsAppearingAsync and
        /// ViewIsDisappearingAsync use it to register and unregister this model, so it is expected
        /// to be set before the page appears.
        /// </summary>
        public IBarcodeReader BarcodeReader
        {
            get => this.barcodeReader;
            set
            {
                if (object.Equals(this.barcodeReader, value))
                {
                    return;
                }

                this.barcodeReader = value;
                this.OnPropertyChanged(nameof(this.BarcodeReader));
            }
        }

        /// <summary>
        /// Static, so every instance shares one layout. ViewIsAppearingAsync replaces it with the
        /// current employee's stored layout, or a fresh default. ViewIsDisappearingAsync writes it
        /// back under that employee's ID, so the last page to appear decides what gets saved.
        /// </summary>
        public static IndicatorDetailLayout CardsLayout { get; set; }

        /// <summary>
        /// Initialize subscribes to PropertyChanged on the instance set at that time. Cleanup
        /// unsubscribes from whichever instance is current when it runs, so the two only pair up
        /// while the same checksheet is held.
        /// </summary>
        public CheckSheet Checksheet
        {
            get => this._checksheet;
            protected set
            {
                if (object.Equals(this._checksheet, value))
                {
                    return;
                }

                this._checksheet = value;
                this.OnPropertyChanged(nameof(this.Checksheet));
            }
        }

        private CheckSheet _checksheet;

        public MeasurementPointReading MeasurementPointReading
        {
            get => this._measurementPointReading;
            set
            {
                if (object.Equals(this._measurementPointReading, value))
                {
                    return;
                }

                this._measurementPointReading = value;
                this.OnPropertyChanged(nameof(this.MeasurementPointReading));
            }
        }

        private MeasurementPointReading _measurementPointReading;

        private ProgressPageModel _progressModel;
        public ProgressPageModel ProgressModel
        {
            get => _progressModel;
            set
            {
                if (Equals(_progressModel, value))
                {
                    return;
                }

                _progressModel = value;
                this.OnPropertyChanged(nameof(this.ProgressModel));
            }
        }

        private List<IndicatorReadingPageModel> _readingList;
        /// <summary>
        /// Holds one page model per checksheet reading. PositionChangedCommand positions index
        /// directly into this list. UpdateSelectedItemAndPosition compares its Count with
        /// Checksheet.Readings.Count to spot added or removed readings and rebuild it.
        /// </summary>
        public List<IndicatorReadingPageModel> ReadingList
        {
            get => this._readingList;
            private set
            {
                if (object.Equals(this._readingList, value))
                {
                    return;
                }

                this._readingList = value;
                this.OnPropertyChanged(nameof(this.ReadingList));
            }
        }

        private IndicatorReadingPageModel _selectedItem;
        /// <summary>
        /// The stored item is whatever UpdateSelectedItem returns when given the previous item, not
        /// necessarily value itself. SelectedReading, MarkUnavailableText and MarkUnavailableIcon
        /// all derive from it, so their notifications are raised here. Setting the same instance
        /// returns early and skips the CanExecute refresh.
        /// </summary>
        public IndicatorReadingPageModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(_selectedItem, value))
                {
                    return;
                }

                _selectedItem = (IndicatorReadingPageModel)value.UpdateSelectedItem(_selectedItem);
                this.OnPropertyChanged(nameof(this.SelectedReading));
                this.OnPropertyChanged(nameof(this.MarkUnavailableText));
                this.OnPropertyChanged(nameof(this.MarkUnavailableIcon));
                this.OnPropertyChanged(nameof(this.SelectedItem));
                // The commands' CanExecute reads the selected reading, so they are re-evaluated.
                this.Commands.ForEach(cmd => cmd.ChangeCanExecute());
            }
        }

        /// <summary>
        /// True only while OnPositionChangedAsync clears the old IsSelected flags and writes the
        /// new selection. OnChecksheetPropertyChanged checks it so the Checksheet.SelectedReading
        /// assignment made there does not re-enter UpdateSelectedItemAndPosition.
        /// </summary>
        public bool UpdatingSelectedReading
        {
            get => this._updatingSelectedReading;
            protected set
            {
                if (this._updatingSelectedReading == value)
                {
                    return;
                }

                this._updatingSelectedReading = value;
                this.OnPropertyChanged(nameof(IndicatorDetailPageModel.UpdatingSelectedReading));
            }
        }

        private bool _updatingSelectedReading;

        /// <summary>
        /// Needs both server support and single-screen mode. AddIndicatorReadingCommand's
        /// CanExecute checks only the server flag.
        /// </summary>
        public bool ShowAddIndicatorReading => this.ServerFlags.SupportAddIndicatorReading && this.UserSettings.UseSingleScreen;

        public IAsyncCommand EditNotesCommand { get; }
        public static ToolbarItemOrder EditNotesToolbar => ToolbarItemOrder.Primary;

        public IAsyncCommand AddIndicatorReadingCommand { get; }

        public IAsyncCommand TakePhotoCommand { get; }
        public IAsyncCommand ViewPhotoCommand { get; }
        public IAsyncCommand PickPhotoCommand { get; }
        public IAsyncCommand InstructionsCommand { get; }
        public IAsyncCommand FormattedInstructionsCommand { get; }

        public IAsyncCommand EditFluidSampleCommand { get; }

        public IAsyncCommand MarkUnavailableCommand { get; }

        public IAsyncCommand ScanBarcodeCommand
        {
            get => this._scanBarcodeCommand;
            set
            {
                if (object.Equals(this._scanBarcodeCommand, value))
                {
                    return;
                }

                this._scanBarcodeCommand = value;
                this.OnPropertyChanged(nameof(this.ScanBarcodeCommand));
            }
        }

        private IAsyncCommand _scanBarcodeCommand;

        /// <summary>
        /// Yields exactly one element, read each time the sequence is enumerated. A binding that
        /// expects a collection of commands therefore always sees the current ScanBarcodeCommand.
        /// </summary>
        public IEnumerable<IAsyncCommand> ScanBarcodeCommands
        {
            get
            {
                yield return this.ScanBarcodeCommand;
            }
        }

        public IAsyncCommand PositionChangedCommand { get; }

        public bool Scanned
        {
            get => this._scanned;
            set
            {
                if (this._scanned == value)
                {
                    return;
                }

                this._scanned = value;
                this.OnPropertyChanged(nameof(this.Scanned));
            }
        }

        private bool _scanned;

        public IAsyncCommand ClearScannedCommand { get; }

        public IAsyncCommand EditNFCCommand { get; }

        /// <summary>
        /// Comes from the init data. IBarcodeListener.CoreMethods falls back on it, so a change
        /// also raises a notification under that explicit interface member's full name.
        /// </summary>
        protected IPageModelCoreMethods ParentCoreMethods
        {
            get => this._parentCoreMethods;
            private set
            {
                if (object.Equals(this._parentCoreMethods, value))
                {
                    return;
                }

                this._parentCoreMethods = value;
                this.OnPropertyChanged("Gallenex.Mobile.Core.Barcodes.IBarcodeListener.CoreMethods");
                this.OnPropertyChanged(nameof(this.ParentCoreMethods));
            }
        }

        private IPageModelCoreMethods _parentCoreMethods;

        public IServerFlags ServerFlags { get; }

        public IImageManager ImageManager { get; }

        public IDataRepository DataRepository { get; }

        public IFile File { get; }


        IDataRepository IUploadsChecksheets.Repository => this.DataRepository;

        ISQLiteInstance IUploadsChecksheets.SQL => this.SQL;

        public Settings CurrentSettings => Settings;

        private MobilePC _currentMobilePC;

        /// <summary>
        /// Set from the init data's MobilePC. BackgroundUploadChecksheet passes it to
        /// PostChecksheetAsync as the device the upload comes from.
        /// </summary>
        public MobilePC CurrentMobileComputer
        {
            get => this._currentMobilePC;
            set
            {
                if (object.Equals(this._currentMobilePC, value))
                {
                    return;
                }

                this._currentMobilePC = value;
                this.OnPropertyChanged(nameof(this.CurrentMobileComputer));
            }
        }

        /// <summary>
        /// Registers every command through AddCommand. The CanExecute lambdas read state only when
        /// evaluated, so they can be created before the dependencies are assigned at the end. They
        /// are re-evaluated whenever SelectedItem changes or a scan turns on data entry.
        /// </summary>
        public IndicatorDetailPageModel(
            ILoginProvider loginProvider,
            ISQLiteInstance db,
            IEventTrace trace,
            IUsageTimer usageTimer,
            IPlatform platform,
            IUserSettings userSettings,
            IServerFlags serverFlags,
            IIOC ioc,
            IDataRepository repository,
            IFile file,
            IMedia media,
            IPermissionChecker permissions,
            Settings settings,
            IBarcodeReader barcodeReader,
            IImageManager imageManager,
            IConnection connection)
            : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc, connection, repository)
        {
            // Captures the constructor's serverFlags parameter rather than the ServerFlags
            // property. A null parameter disables the command.
            this.AddIndicatorReadingCommand = this.AddCommand(() => this.AddIndicatorReading(),
                nameof(this.AddIndicatorReadingCommand),
                () => serverFlags?.SupportAddIndicatorReading ?? false);

            // Notes, photo viewing, photo taking, photo picking and mark-unavailable all need a
            // selected reading whose DataEntryAllowed is true. OnBarcodeNFCReadAsync sets that
            // flag after a matching scan.
            this.EditNotesCommand = this.AddCommand(() => this.PushNotes(),
                nameof(this.EditNotesCommand),
                () => this.SelectedReading?.DataEntryAllowed ?? false);

            this.ViewPhotoCommand = this.AddCommand(() => this.PushPhotoList(),
                nameof(this.ViewPhotoCommand),
                () => this.SelectedReading?.DataEntryAllowed ?? false);

            this.TakePhotoCommand = this.AddCommand(() => this.TakePhoto(),
                nameof(this.TakePhotoCommand),
                () => this.SelectedReading?.DataEntryAllowed ?? false);

            this.PickPhotoCommand = this.AddCommand(() => this.PickPhoto(),
                nameof(this.PickPhotoCommand),
                () => this.SelectedReading?.DataEntryAllowed ?? false);

            this.MarkUnavailableCommand = this.AddCommand(() => this.MarkAvailableOrUnavailable(),
                nameof(this.MarkUnavailableCommand),
                () => this.SelectedReading?.DataEntryAllowed ?? false);

            this.ScanBarcodeCommand = this.AddCommand(() => this.BarcodeScan(),
                nameof(this.ScanBarcodeCommand),
                () => this.BarcodeReader != null);

            // The NFC and fluid sample commands are registered without a CanExecute delegate.
            this.EditNFCCommand = this.AddCommand(() => this.EditNFCAsync(),
                nameof(this.EditNFCCommand));

            this.EditFluidSampleCommand = this.AddCommand(() => this.PushFluidSamples(),
                nameof(this.EditFluidSampleCommand));

            // Receives an index into ReadingList. Moving to card 2, for example, calls
            // OnPositionChangedAsync(2), which selects ReadingList[2].
            this.PositionChangedCommand = this.AddCommand<int>(pos => this.OnPositionChangedAsync(pos),
                nameof(this.PositionChangedCommand));

            // Both instruction commands enable only when the selected reading has that kind of
            // text, plain or HTML.
            this.InstructionsCommand = this.AddCommand(() => this.PushInstructions(),
                nameof(this.InstructionsCommand),
                () => this.SelectedReading?.Instructions != null);

            this.FormattedInstructionsCommand = this.AddCommand(() => this.PushHtmlInstructions(),
                nameof(this.FormattedInstructionsCommand),
                () => this.SelectedReading?.HtmlInstructions != null);

            this.PermissionChecker = permissions;
            this.Settings = settings;
            this.BarcodeReader = barcodeReader;
            this.Media = media;
            this.ServerFlags = serverFlags;
            this.ImageManager = imageManager;
            this.DataRepository = repository;
            this.File = file;
        }

        private async Task BarcodeScan()
        {
            await this.ScanBarcode();
        }

        protected async Task EditNFCAsync()
        {
            // The payload is the selected reading's parent asset barcode. It becomes null if any
            // link in that chain is missing. OnNFCWrite receives the outcome after the NFC page
            // finishes.
            NfcWritePageModelData nfcWriteData = new NfcWritePageModelData
            {
                Payload = this.Checksheet?.SelectedReading?.IndicatorToRead?.ParentAsset?.BarCode?.BarCodeString,
                PostProcessFxn = this.OnNFCWrite
            };

            await this.PushPageModel<NfcWritePageModel, NfcWritePageModelData>(nfcWriteData, false, true);
        }

        protected async Task PushPhotoList()
        {
            // Looks up the reading page model whose UniversalID matches the selected reading, so
            // the photo list works on the page model rather than the raw reading. The command only
            // enables when a reading is selected.
            await this.PushPageModel<PhotoListPageModel, IPhotoItemPageModel>(
                this.ReadingList.FirstOrDefault(x => x.UniversalID == this.SelectedReading.UniversalID),
                false,
                true);
        }

        protected async Task PushNotes()
        {
            // Uses the same UniversalID lookup as PushPhotoList, wrapped in NotesInformation for
            // the notes page.
            await this.PushPageModel<NotesPageModel, NotesInformation>(
                new NotesInformation(this.ReadingList.FirstOrDefault(x => x.UniversalID == this.SelectedReading.UniversalID)),
                false,
                true);
        }

        protected async Task PushInstructions()
        {
            // Shows the selected reading's plain instructions under a fixed resource title.
            // FormattedInstructionsCommand uses PushHtmlInstructions for the HTML variant.
            await this.PushPageModel<TextViewerPageModel, TextViewerInformation>(
                new TextViewerInformation(Resources.IndicatorReadingInstructions,
                    this.SelectedReading?.Instructions),
                false,
                true);
        }

        protected async Task PushHtmlInstructions()
        {
            await this.PushPageModel<HtmlViewerPageModel, HtmlViewerInformation>(
                new HtmlViewerInformation(Resources.IndicatorReadingHtmlInstructions,
                    this.SelectedReading?.HtmlInstructions),
                false,
                true);
        }

        protected async Task PushFluidSamples()
        {
            // Passes SelectedItem itself, as IReadingPageModel, so the fluid sample page edits the
            // same page model shown here.
            await this.PushPageModel<FluidSamplePageModel, IReadingPageModel>(
                this.SelectedItem,
                false,
                true);
        }

        /// <summary>
        /// Checksheet and ParentCoreMethods must be assigned before UpdateReadingList, because both
        /// are read when the reading models are built. The PropertyChanged subscription comes last,
        /// after the list exists. ErrorMessage is only overwritten when the init data carries
        /// non-blank text.
        /// </summary>
        public override void Initialize(IndicatorDetailInformation initData)
        {
            base.Initialize(initData);
            if (initData == null)
            {
                throw new ArgumentNullException(nameof(initData));
            }

            this.Checksheet = initData.Checksheet;
            if (!string.IsNullOrWhiteSpace(initData.ErrorMessage))
            {
                this.ErrorMessage = initData.ErrorMessage;
            }

            this.ParentCoreMethods = initData.ParentCoreMethods;
            this.CurrentMobileComputer = initData.MobilePC;

            this.UpdateReadingList();

            this.Checksheet.PropertyChanged += this.OnChecksheetPropertyChanged;
        }

        /// <summary>
        /// Builds the new page models before disposing the old ones, then swaps the list. Each
        /// model gets this page as PreviousPageModel, and the selection is restored from the
        /// checksheet's SelectedReading.
        /// </summary>
        private void UpdateReadingList()
        {
            var newReadingList = ChecksheetPageModel.InitializeReadingPageModels(
                this.Checksheet,
                this.ScanBarcodeCommand,
                this.LoginProvider,
                this.SQL,
                this.Trace,
                this.UsageTimer,
                this.Platform,
                this.UserSettings,
                this.ServerFlags,
                this.IOC,
                this.Media,
                this.PermissionChecker,
                this.CoreMethods,
                this.ParentCoreMethods,
                this.OnNfcRead,
                this.ImageManager,
                this.File,
                this.Settings);

            // Dispose of the old list
            this.ReadingList?.ForEach(rm => rm.Dispose());

            // Replace with new
            this.ReadingList = newReadingList;


            this.ReadingList.ForEach(reading => reading.PreviousPageModel = this);
            // Matches by UniversalID. If the checksheet's selected reading matches the third
            // model, SelectedItem becomes ReadingList[2]. If nothing matches, FirstOrDefault gives
            // null.
            this.SelectedItem = this.ReadingList.FirstOrDefault(r => r?.Item?.UniversalID == this.Checksheet?.SelectedReading?.UniversalID);
        }

        /// <summary>
        /// Rebuilds the list first when reading counts differ, for example 5 readings against 4
        /// models after a reading was added. It then takes the ReliableSequence of the first model
        /// flagged IsSelected, or else of the model matching the checksheet's selected reading.
        /// That sequence is used as a ReadingList index.
        /// </summary>
        public async Task UpdateSelectedItemAndPosition()
        {
            this.Trace.TrackEvent<IndicatorDetailPageModel>("Updating selected item and position");

            if (this.Checksheet.Readings.Count != this.ReadingList.Count)
            {
                UpdateReadingList();
            }

            var readingSequence = this.ReadingList.FirstOrDefault(x => x.Item.IsSelected)?.ReliableSequence ??
                this.ReadingList.FirstOrDefault(x => x.Item.UniversalID == this.Checksheet.SelectedReading.UniversalID)?.ReliableSequence;
            // Valid sequences run from 0 to Count - 1. With 5 readings, sequence 3 selects
            // position 3, while 5, a negative value or no match falls through to position 0.
            if (readingSequence != null &&
                readingSequence >= 0 &&
                readingSequence < this.ReadingList.Count)
            {
                await this.OnPositionChangedAsync(readingSequence.Value);

                if (!this.UserSettings.UseSingleScreen && this.ChildPageModel != null)
                {
                    // Force the pop because we are in tabbed mode and want to display the updated value
                    await this.PopPageModel(false, true);
                }
            }
            else if (this.ReadingList != null)
            {
                this.Trace.TrackEvent<IndicatorDetailPageModel>("Updating selected item and position when there is no reading list");
                await this.OnPositionChangedAsync(0);
            }
        }

        /// <summary>
        /// Reacts only to SelectedReading changes made outside this class. Changes made inside
        /// OnPositionChangedAsync are ignored because UpdatingSelectedReading is true then.
        /// </summary>
        private void OnChecksheetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e?.PropertyName == nameof(this.Checksheet.SelectedReading) &&
                !this.UpdatingSelectedReading)
            {
                this.UpdateSelectedItemAndPosition();
            }
        }

        public override async Task ViewIsAppearingAsync()
        {
            await base.ViewIsAppearingAsync();

            // A pending deep link with PopToRoot set pops this page and skips the rest. In
            // single-screen mode the link is consumed here, by clearing its location and queries.
            if (this.Platform.LinkLocation != null)
            {
                if (this.Platform.PopToRoot)
                {
                    await this.PopPageModel(false, true);
                    return;
                }

                if (this.UserSettings.UseSingleScreen)
                {
                    this.Platform.LinkLocation = null;
                    this.Platform.LinkQueries?.Clear();
                }
            }

            // Looks up the stored layout by the current employee's ID. With no employee, or no
            // stored row, a default layout with an empty MeasurementPointsLayout is used.
            IndicatorDetailLayout card = null;
            if (this.Settings?.CurrentEmployee?.UniversalID != null)
            {
                card =
                    (await this.SQL.GetTable<IndicatorDetailLayout>())
                        ?.FirstOrDefault(x => x.EmployeeID == this.Settings.CurrentEmployee?.UniversalID);
            }

            if (card == null)
            {
                card = new IndicatorDetailLayout();
                card.MeasurementPointsLayout = new MeasurementPointsLayout();
            }

            IndicatorDetailPageModel.CardsLayout = card;

            // Always recalc progress bar as e.g. barcode scan may complete a reading
            float percentComplete = this.CalculateProgressBarPercent(this.Checksheet);

            // The comparison is strict. With a minimum of 50, 60 percent gets the good colour and
            // exactly 50 gets the alert colour. Every reading model gets the same checksheet-wide
            // percentage.
            this.ReadingList.ForEach(reading =>
            {
                reading.Percentage = percentComplete;
                reading.PercentageColour = (percentComplete > reading.PercentMinimum) ?
                    this.UserSettings.CurrentTheme.GoodColourPrimary :
                    this.UserSettings.CurrentTheme.AlertColourPrimary;
            });

            // Resyncs the selection after progress, so the selected model already carries the new
            // percentage.
            await this.UpdateSelectedItemAndPosition();

            if (this.SelectedItem != null)
            {
                // Passes the error message from the init data down to the selected reading's
                // model.
                this.SelectedItem.ErrorMessage = this.ErrorMessage;
            }

            // Registers on every appearance and pairs with the unregister at the start of
            // ViewIsDisappearingAsync.
            this.BarcodeReader.RegisterBarcodeListener(this);
            this.OnPropertyChanged(nameof(this.MarkUnavailableText));
            this.OnPropertyChanged(nameof(this.MarkUnavailableIcon));
            if (this.SelectedItem != null)
            {
                this.SelectedItem.IsSelected = true;
            }
        }

        /// <summary>
        /// Unregisters from the barcode reader before saving, so scans stop while the page goes
        /// away. The layout is only written when an employee is known. The checksheet is saved and
        /// uploaded here only in single-screen mode.
        /// </summary>
        protected override async Task ViewIsDisappearingAsync()
        {
            this.UnregisterBarcodeReader();

            await base.ViewIsDisappearingAsync();

            if (IndicatorDetailPageModel.CardsLayout != null)
            {
                if (this.Settings?.CurrentEmployee != null)
                {
                    IndicatorDetailPageModel.CardsLayout.EmployeeID = this.Settings.CurrentEmployee.UniversalID;
                    await SQL.InsertOrReplaceWithChildren(IndicatorDetailPageModel.CardsLayout);
                }
            }

            if (this.UserSettings.UseSingleScreen)
            {
                await this.WrapInIsBusy(
                    async () =>
                    {
                        await this.SQL.SaveCheckSheetAsync(
                            this.ServerFlags.SupportsChecksheetDownload,
                            this.ServerFlags.AutoAssignChecksheetLoggedinUser,
                            this.Checksheet,
                            this.Settings?.CurrentEmployee,
                            this.ImageManager,
                            this.UserSettings?.MaximumPhotoSize,
                            this.File,
                            this.Trace);
                    });

                await this.BackgroundUploadChecksheet();
            }
        }

        /// <summary>
        /// Each guard returns early. It needs a connection, a non-null checksheet whose
        /// CreatedLocally is false, and the server's BackgroundUpload flag. The current employee is
        /// stored before posting.
        /// </summary>
        public async Task BackgroundUploadChecksheet()
        {
            if (!this.Connectivity.IsConnected)
            {
                return;
            }

            if (Checksheet?.CreatedLocally != false)
            {
                return;
            }

            if (!this.ServerFlags.BackgroundUpload)
            {
                return;
            }

            if (this.CurrentSettings?.CurrentEmployee != null)
            {
                await this.SQL.InsertOrReplaceWithReferencesOne(this.CurrentSettings?.CurrentEmployee);
            }

            // A checksheet that was never uploaded counts from DateTime.MinValue, so it always
            // passes. One uploaded 3 minutes ago with a MinCheckUploadTime of 5 is skipped.
            if ((DateTime.UtcNow - (this.Checksheet.LastBackgroundUpload ?? DateTime.MinValue)).TotalMinutes > MinCheckUploadTime)
            {
                await this.WrapInIsBusy(async () =>
                {
                    await this.PostChecksheetAsync(
                        this.Checksheet.CollectedForDataCollectionSet,
                        this.Checksheet,
                        this.CurrentMobileComputer,
                        this.CurrentSettings?.InspectionPhotoMaxSize,
                        this.Trace,
                        true);
                });
            }
        }

        /// <summary>
        /// Moves the selection to ReadingList[position]. Positions outside the list are ignored.
        /// </summary>
        protected async Task OnPositionChangedAsync(int position)
        {
            FlagMaintainer disabler = null;

            try
            {
                // With 4 readings, positions 0 to 3 are accepted and -1 or 4 change nothing.
                if (position >= 0 &&
                    position <= (this.ReadingList.Count - 1))
                {
                    this.Checksheet.SelectedReading = null;
                    this.UpdatingSelectedReading = true;

                    // Clears every IsSelected flag so only the newly chosen reading is flagged
                    // afterwards.
                    foreach (IndicatorReadingPageModel reading in
                        this.ReadingList.Where(r => r.Item.IsSelected))
                    {
                        reading.Item.IsSelected = false;
                    }

                    if (position != this.ReadingList.Count)
                    {
                        this.SelectedItem = this.ReadingList[position];

                        // SelectedReading reads the item that the SelectedItem setter just stored.
                        // Writing it back to the checksheet happens while UpdatingSelectedReading
                        // is still true.
                        this.SelectedReading.IsSelected = true;
                        this.Checksheet.SelectedReading = this.SelectedReading;
                    }

                    this.UpdatingSelectedReading = false;
                }
            }
            finally
            {
                disabler?.Dispose();
            }
        }

        /// <summary>
        /// Attaches the photo to SelectedItem, then saves the whole checksheet at once in either
        /// screen mode. PickPhoto follows the same pattern, with Media.PickPhoto instead.
        /// </summary>
        protected async Task TakePhoto()
        {
            await this.Media.TakePhoto(
                this.PermissionChecker,
                this.CoreMethods,
                this.SelectedItem,
                this.Platform,
                this.Trace,
                this.File);
            await this.SQL.SaveCheckSheetAsync(
                this.ServerFlags.SupportsChecksheetDownload,
                this.ServerFlags.AutoAssignChecksheetLoggedinUser,
                this.Checksheet,
                this.Settings?.CurrentEmployee,
                this.ImageManager,
                this.UserSettings?.MaximumPhotoSize,
                this.File,
                this.Trace);
        }

        protected async Task PickPhoto()
        {
            await this.Media.PickPhoto(
                this.PermissionChecker,
                this.CoreMethods,
                this.SelectedItem,
                this.Platform,
                this.Trace,
                this.File);
            await this.SQL.SaveCheckSheetAsync(
                this.ServerFlags.SupportsChecksheetDownload,
                this.ServerFlags.AutoAssignChecksheetLoggedinUser,
                this.Checksheet,
                this.Settings?.CurrentEmployee,
                this.ImageManager,
                this.UserSettings?.MaximumPhotoSize,
                this.File,
                this.Trace);
        }

        /// <summary>
        /// Null when nothing is selected. The commands' CanExecute checks and the mark-unavailable
        /// text and icon all rely on this.
        /// </summary>
        public IndicatorReading SelectedReading => this.SelectedItem?.Item;

        /// <summary>
        /// Offers "mark available" only when the selected reading's AssetUnavailable is exactly
        /// true. No selection, or any other value, offers "mark unavailable", which matches the
        /// branch MarkAvailableOrUnavailable takes.
        /// </summary>
        public string MarkUnavailableText
        {
            get
            {
                if (!(this.SelectedReading is null) && this.SelectedReading.AssetUnavailable == true)
                {
                    return Resources.IndicatorMarkAvailable;
                }

                return Resources.IndicatorMarkUnavailable;
            }
        }

        /// <summary>
        /// Builds a new FontImageSource on each read. The glyph follows the same AssetUnavailable
        /// test as MarkUnavailableText, and the colour comes from the current theme.
        /// </summary>
        public ImageSource MarkUnavailableIcon
        {
            get
            {
                if (!(this.SelectedReading is null) && this.SelectedReading.AssetUnavailable == true)
                {
                    return new FontImageSource
                    {
                        FontFamily = "FontAwesomeRegular",
                        Glyph = "\uF058",
                        Color = this.UserSettings.CurrentTheme.NavigationIconButtonColour
                    };
                }

                return new FontImageSource
                {
                    FontFamily = "FontAwesomeRegular",
                    Glyph = "\uF05E",
                    Color = this.UserSettings.CurrentTheme.NavigationIconButtonColour
                };
            }
        }

        /// <summary>
        /// The pushed page receives the whole checksheet, not the reading. The checksheet's
        /// SelectedReading is therefore aligned with this page's selection first.
        /// </summary>
        protected async Task MarkAvailableOrUnavailable()
        {
            if (this.SelectedReading == null)
            {
                return;
            }

            this.Checksheet.SelectedReading = this.SelectedReading;

            if (this.SelectedReading.AssetUnavailable == true)
            {
                await this.PushPageModel<MarkAvailablePageModel, CheckSheet>(this.Checksheet, false, true);
            }
            else
            {
                await this.PushPageModel<MarkUnavailablePageModel, CheckSheet>(this.Checksheet, false, true);
            }
        }

        /// <summary>
        /// A null result throws. A successful write shows its Data as a notification, and a failed
        /// one changes nothing.
        /// </summary>
        public Task OnNFCWrite(NfcResult result)
        {
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }

            if (result.Success == true)
            {
                this.NotificationMessage = result.Data;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Handed to each reading model in UpdateReadingList. A successful read is handled exactly
        /// like a scanned barcode, and a failed read is ignored.
        /// </summary>
        public async Task OnNfcRead(NfcResult result)
        {
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }

            if (result.Success == true)
            {
                await this.OnBarcodeNFCReadAsync(result.Data);
            }
        }

        /// <summary>
        /// Checks the selected reading's parent asset barcode first, then its indicator barcode.
        /// Any other value shows an error alert containing the scanned text.
        /// </summary>
        public async Task OnBarcodeNFCReadAsync(string barcode)
        {
            this.Trace.TrackEvent<IndicatorDetailPageModel>("Scanned Barcode");

            if (this.Checksheet?.SelectedReading?.IndicatorToRead?.ParentAsset?.BarCode?.BarCodeString == barcode)
            {
                // Turns on data entry for every reading on the checksheet whose parent asset has
                // this barcode. If three indicators sit on the scanned asset, all three unlock,
                // not just the selected one.
                this.Checksheet.Readings
                    .Where(reading =>
                    {
                        return reading?.IndicatorToRead?.ParentAsset?.BarCode?.BarCodeString == barcode;
                    })
                    .ForEach(match => match.DataEntryAllowed = true);

                // DataEntryAllowed gates most commands, so CanExecute is refreshed at once.
                this.Commands.ForEach(cmd => cmd.ChangeCanExecute());
            }
            else if (this.Checksheet?.SelectedReading?.IndicatorToRead?.IndicatorBarCode?.BarCodeString == barcode)
            {
                // Indicator barcodes are matched the same way, unlocking every reading whose own
                // indicator carries this barcode.
                this.Checksheet.Readings
                    .Where(reading =>
                    {
                        return reading?.IndicatorToRead?.IndicatorBarCode?.BarCodeString == barcode;
                    })
                    .ForEach(match => match.DataEntryAllowed = true);

                this.Commands.ForEach(cmd => cmd.ChangeCanExecute());
            }
            else
            {
                await this.DisplayAlert(
                    Resources.IndicatorReadingBarcodeErrorTitle,
                    string.Format(CultureInfo.InvariantCulture, Resources.IndicatorReadingBarcodeErrorMessage, barcode),
                    null,
                    Resources.IndicatorReadingBarcodeOk);
            }
        }

        /// <summary>
        /// Logs the push and wraps the data with this page as caller. The page is then pushed
        /// through IBarcodeListener.CoreMethods, so the navigation it uses depends on the screen
        /// mode.
        /// </summary>
        Task IBarcodeListener.PushPageModel<T, TI>(TI data, bool modal, bool animate)
        {
            this.Trace.TrackEvent<IndicatorDetailPageModel>(
                "Pushed Page Model",
                new Dictionary<string, string>
                {
                    { "Pushed Page Model", typeof(T).Name },
                    { "Data", data.ToString()},
                    { "Calling Page Model", this.GetType().Name }
                });

            var pageData = new BasePageModelData<TI>(data, this);

            return ((IBarcodeListener)this).CoreMethods.PushPageModel<T>(pageData, modal, animate);
        }

        /// <summary>
        /// Single-screen mode uses this page's own navigation. Otherwise the parent's is used when
        /// present, falling back to this page's own.
        /// </summary>
        IPageModelCoreMethods IBarcodeListener.CoreMethods => this.UserSettings.UseSingleScreen ? this.CoreMethods : this.ParentCoreMethods ?? this.CoreMethods;

        /// <summary>
        /// Releases the reading models and the checksheet subscription once the page has been
        /// popped.
        /// </summary>
        public override void OnPageWasPopped(object sender, EventArgs e)
        {
            base.OnPageWasPopped(sender, e);

            this.Cleanup();
        }

        public async Task AddIndicatorReading()
        {
            if (this.ServerFlags.SupportAddIndicatorReading)
            {
                await this.PushPageModel<AddIndicatorReadingPageModel, CheckSheet>(this.Checksheet, false, true);
            }
        }

        /// <summary>
        /// Unsubscribes from the checksheet and clears the selection field directly, which skips
        /// the setter's notifications. It then disposes the reading models and leaves an empty
        /// list. Running it again, after a pop and then Dispose, finds nothing left to dispose, and
        /// removing an unattached event handler does nothing.
        /// </summary>
        private void Cleanup()
        {
            this.Trace.TrackEvent<IndicatorDetailPageModel>("Disposing");
            if (this.Checksheet != null)
            {
                this.Checksheet.PropertyChanged -= this.OnChecksheetPropertyChanged;
            }

            this._selectedItem = null;
            this.ReadingList?.ForEach(rm => rm.Dispose());
            this.ReadingList = new List<IndicatorReadingPageModel>();
            this.ReadingList?.ForEach(rm => rm.Dispose());
        }

        /// <summary>
        /// Cleanup runs only when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(true);

            if (disposing)
            {
                this.Cleanup();
            }
        }

        /// <summary>
        /// Exposes the base platform to barcode code that works through the IBarcodeListener
        /// interface.
        /// </summary>
        IPlatform IBarcodeListener.Platform => this.Platform;
    }
}
