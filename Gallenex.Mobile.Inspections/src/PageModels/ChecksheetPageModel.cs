/*
 * Drives work on a single checksheet. On appearing it loads or creates the checksheet for its
 * DataCollectionSet and builds the reading page models. It also wires up selection, barcode and
 * NFC scanning, text search and read-status filtering, which narrow Readings into ReadingsToShow.
 * Full and partial uploads validate readings, confirm with the user and post through
 * PostChecksheetAsync, and a throttled background partial upload runs on leave. The static members
 * download the data lists into SQLite with bounded parallelism, purge expired rows and fetch
 * document files; a shared one-slot semaphore lets only one download run at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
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
using Gallenex.Mobile.Inspections.Model;
using Gallenex.Mobile.Inspections.Services;
using Nito.AsyncEx;
using Xamarin.Essentials;
using Xamarin.Forms;
using IIOC = Gallenex.Mobile.Core.Interfaces.IIOC;
using IPlatform = Gallenex.Mobile.Core.Interfaces.IPlatform;

namespace Gallenex.Mobile.Inspections.PageModels {
	public partial class ChecksheetPageModel : BaseInspectionsPageModel<ChecksheetInformation, object>, IUploadsChecksheets, IBarcodeListener, IFlyoutPageModel {
		/// <summary>
		/// Static, so it is shared by every instance: only one GetAllChecksheetChildrenData
		/// download can hold it at a time.
		/// </summary>
		private static AsyncSemaphore DownloadSemaphore { get; } = new AsyncSemaphore(1);

		private DataCollectionSet dataCollectionSet;
		private CheckSheet checkSheet;
		private ObservableRangeCollection<IndicatorReadingPageModel> readings;
		private ObservableRangeCollection<WorkRequestsPageModel> workRequests;
		private ObservableRangeCollection<IndicatorReadingPageModel> readingsToShow;
		private ObservableRangeCollection<ChecksheetDocumentPageModel> checksheetDocuments;
		private bool scanned;
		private string scannedBarcode;
		private string searchText;
		private IAsyncCommand scanBarcodeCommand;
		private ProgressPageModel progressModel;
		private IBarcodeReader barcodeReader;
		private IServerFlags serverFlags;
		private bool hasReadings;
		private FontImageSource noReadingsIconSource;
		private FontImageSource workRequestIconSource;
		private FontImageSource documentIconSource;
		private MobilePC mobilePc;
		private ReadStatus currentReadStatus;
		private IndicatorReadingPageModel _selectedItem;
		private WorkRequestsPageModel _selectedRequest;
		private ChecksheetDocumentPageModel _selectedDocument;
		private string description;
		private float? percentage;
		private Color percentageColour;
		private bool refreshEnabled;
		private bool refreshing;
		private bool workRequestEnabled;
		private IPermissionChecker permissionChecker;
		private bool instructionsAboveIndicatorList;
		private HtmlWebViewSource htmlWeb;
		private Action viewAppearingCompleteCallback;

		/// <summary>
		/// The numeric values are explicit; a freshly created page model starts with All, the
		/// unfiltered list, until toggled.
		/// </summary>
		public enum ReadStatus {
			All = 2,
			Read = 1,
			Unread = 0,
		}

		/// <summary>
		/// Satisfies IBarcodeListener by forwarding to this page model's own CoreMethods and
		/// Platform.
		/// </summary>
		FreshMvvm.IPageModelCoreMethods IBarcodeListener.CoreMethods => CoreMethods;
		IPlatform IBarcodeListener.Platform => Platform;

	    /// <summary>
	    /// The first callback turns the refresh indicators on and the second turns them off.
	    /// FlagMaintainer is disposed on every exit from the using block, including the early
	    /// return after a handled link.
	    /// </summary>
	    public override async Task ViewIsAppearingAsync() {
            using (FlagMaintainer fm = new FlagMaintainer(() => {
                RefreshEnabled = true;
                Refreshing = true;
                return true;
            }, () => {
                Refreshing = false;
                RefreshEnabled = false;
                return true;
            })) {    
                await base.ViewIsAppearingAsync();

                // Registered before link handling so scans reach this page while it is shown;
                // ViewIsDisappearingAsync unregisters it.
                BarcodeReader.RegisterBarcodeListener(this);

                // A handled link (pop to root, or a jump to an indicator) ends appearance here; no
                // link, or a plain checksheet link, lets loading continue.
                if (await CheckLinkLocation()) { return; }

                await WrapInIsBusy(async () => {
                    // The checksheet is loaded only when none is assigned, for example on first
                    // appearance or after a local checksheet was cleared.
                    if (Checksheet == null) { await AssignChecksheet(); }
                    Description = Checksheet?.CreatedFromTask?.TaskDescription;
                    HtmlWeb = new HtmlWebViewSource {
                        Html = Description
                    };
                    // Instructions sit above the list only for the readings-with-instructions
                    // style when split screen is on.
                    InstructionsAboveIndicatorList = Checksheet?.ChecksheetReadingsEntryStyle == CheckSheet.ReadingsEntryStyle.ReadingsWithInstructions && UserSettings.SplitScreenEnabled;
                    UpdateSelectedItem();
                    // Raises a BorderColour change on every row so bound borders read it again on
                    // each appearance.
                    foreach (IndicatorReadingPageModel r in Readings) {
                        r.OnPropertyChanged(nameof(IndicatorReadingPageModel.BorderColour));
                    }
                    // Removed again in Cleanup; CheckLinkLocation subscribes on its own path,
                    // which returns before this point.
                    if (Checksheet != null) {
                        Checksheet.PropertyChanged += OnChecksheetPropertyChanged;
                    }

                    // Work requests and documents load after the checksheet, since their filters
                    // read its readings and its id.
                    await SetWorkRequestsToChecksheetWorkRequests();
                    await SetDocumentsToChecksheetDocuments();

                    // Runs last, after all loading, so the caller's action sees a fully populated
                    // page.
                    ViewAppearingCompleteCallback?.Invoke();
                });
            }
        }

        /// <summary>
        /// Pushes a new, locally created request with the false flag; ExistingWorkRequest passes
        /// true for a stored one.
        /// </summary>
        protected async Task CreateWorkRequest() {
		    WorkRequestInformation workRequestInformation = new WorkRequestInformation(Checksheet, CurrentMobileComputer, new WorkRequest { CreatedLocally = true }, false);
            await PushPageModel<WorkRequestsPageModel, WorkRequestInformation>(workRequestInformation, false, true);
        }

        /// <summary>
        /// Drops the barcode narrowing and restores the full list; the read-status and search
        /// filters are not reapplied here.
        /// </summary>
        protected void ClearBarcodeScanned() {
            Scanned = false;
            ScannedBarcode = "";
            ReadingsToShow.ReplaceAll(Readings);
        }

        /// <summary>
        /// The NFC page calls GetNFCData with its result, which then takes the same path as a
        /// barcode scan.
        /// </summary>
        protected Task ScanNFCAsync() {
		    return PushPageModel<NfcReadPageModel, NfcReadPageModelData>(new NfcReadPageModelData { PostProcessFxn = GetNFCData});
        }

        /// <summary>
        /// Starts with empty collections, the All filter and a searcher built with a delay value of
        /// 250 that calls SearchAsync.
        /// </summary>
        public ChecksheetPageModel(ILoginProvider loginProvider, ISQLiteInstance db, IEventTrace trace, IUsageTimer usageTimer, IPlatform platform, IUserSettings userSettings, IServerFlags serverFlags, IIOC ioc, IConnection connectivity, IDataRepository repository, IMedia media, IPermissionChecker permissions, Settings currentSettings, IBarcodeReader barcodeReader, IImageManager imageManager, IFile file)
			: base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc, connectivity, repository) {
			ServerFlags = serverFlags;
			Media = media;
			PermissionChecker = permissions;
			CurrentSettings = currentSettings;
			BarcodeReader = barcodeReader;
			ImageManager = imageManager;
			File = file;
			currentReadStatus = ReadStatus.All;
			Readings = new ObservableRangeCollection<IndicatorReadingPageModel>();
			ReadingsToShow = new ObservableRangeCollection<IndicatorReadingPageModel>();
			WorkRequests = new ObservableRangeCollection<WorkRequestsPageModel>();
			ChecksheetDocuments = new ObservableRangeCollection<ChecksheetDocumentPageModel>();
			Searcher = new DelayedIncrementalSearcher(250, SearchAsync);
			ClearChecksheetCommand = AddCommand(ClearChecksheet, nameof(ClearChecksheetCommand));
			ItemClickedCommand = AddCommand<IndicatorReadingPageModel>(ItemClicked, nameof(ItemClickedCommand));
			// CanExecute depends on BarcodeReader being set; OnScannedChanged asks for it to be
			// evaluated again.
			ScanBarcodeCommand = AddCommand(this.ScanBarcode, nameof(ScanBarcodeCommand), () => BarcodeReader != null);
			AddIndicatorReadingCommand = AddCommand(AddIndicatorReading, nameof(AddIndicatorReadingCommand));
			ScanNFCCommand = AddCommand(ScanNFCAsync, nameof(ScanNFCCommand));
			// The lambda fixes partial to false for the full upload;
			// PartialUploadChecksheetCommand passes true.
			UploadChecksheetCommand = AddCommand(() => UploadChecksheet(), nameof(UploadChecksheetCommand));
			DefaultToNormalCommand = AddCommand(DefaultToNormal, nameof(DefaultToNormalCommand));
			FilterCommand = AddCommand(ToggleOnFilterIndicators, nameof(FilterCommand));
			ClearScannedCommand = AddCommand(ClearBarcodeScanned, nameof(ClearScannedCommand));
			WorkRequestCommand = AddCommand(CreateWorkRequest, nameof(WorkRequestCommand));
			PartialUploadChecksheetCommand = AddCommand(() => UploadChecksheet(true), nameof(PartialUploadChecksheetCommand));
			WorkRequestClickedCommand = AddCommand<WorkRequestsPageModel>(ExistingWorkRequest, nameof(WorkRequestClickedCommand));
			ChecksheetDocumentClickedCommand = AddCommand<ChecksheetDocumentPageModel>(OpenDocument, nameof(ChecksheetDocumentClickedCommand));
			NoReadingsIconSource = new FontImageSource { FontFamily = "FontAwesomeRegular", Glyph = "\uF317", Color = UserSettings.CurrentTheme.BodyIconButtonColour, Size = 128 };
			WorkRequestIconSource = new FontImageSource { FontFamily = "FontAwesomeSolid", Glyph = "\uF0AD", Color = UserSettings.CurrentTheme.BodyIconButtonColour };
			DocumentIconSource = new FontImageSource { FontFamily = "FontAwesomeSolid", Glyph = "\uF0C6", Color = UserSettings.CurrentTheme.BodyIconButtonColour };
		}

        /// <summary>
        /// Throws on null only after base.Initialize has already run with it; the title comes from
        /// the set, and the checksheet itself loads later, on appearing.
        /// </summary>
        public override void Initialize(ChecksheetInformation initData) {
			base.Initialize(initData);
			if (initData == null) { throw new ArgumentNullException(nameof(initData)); }
			DataCollectionSet = initData.DataCollectionSet;
			CurrentMobileComputer = initData.MobilePC;
			Title = DataCollectionSet?.Title;
		}

        /// <summary>
        /// SelectedItem is set even with no checksheet. Otherwise SelectedReading is updated, which
        /// fires the handler that re-syncs selection and progress, and in single-screen mode the
        /// detail page is pushed with no error.
        /// </summary>
        private async Task ItemClicked(IndicatorReadingPageModel reading) {
	        SelectedItem = reading;
	        if (Checksheet == null) { return; }
            Checksheet.SelectedReading = reading.Item;
            if (UserSettings.UseSingleScreen) {
                await PushPageModel<IndicatorDetailPageModel, IndicatorDetailInformation>(GetDetailPageInitializeData(string.Empty));
            }
        }

	    /// <summary>
	    /// Existing requests open with the flag set to true, unlike the ones CreateWorkRequest
	    /// makes.
	    /// </summary>
	    public async Task ExistingWorkRequest(WorkRequestsPageModel request) {
			SelectedRequest = request;
            WorkRequestInformation workRequestInformation = new WorkRequestInformation(Checksheet, CurrentMobileComputer, request.Item, true);
            await PushPageModel<WorkRequestsPageModel, WorkRequestInformation>(workRequestInformation, false, true);
		}

	    /// <summary>
	    /// A local copy is preferred and the remote path is used only when no local path is set;
	    /// with neither, nothing opens.
	    /// </summary>
	    public static async Task OpenDocument(ChecksheetDocumentPageModel request) {
		    if (!string.IsNullOrWhiteSpace(request?.Item?.DocumentLocalPath)) {
			    await Launcher.OpenAsync(new OpenFileRequest {File = new ReadOnlyFile(request.Item.DocumentLocalPath)});
		    } else if (!string.IsNullOrWhiteSpace(request?.Item?.DocumentRemotePath)) {
			    await Launcher.OpenAsync(request.Item.DocumentRemotePath);
            }
	    }

        /// <summary>
        /// Confirmation is asked only when at least one reading is entered. A local checksheet is
        /// cleared and detached so the next appearance builds a new one; a downloaded one is
        /// cleared but stays assigned, and then the page is popped.
        /// </summary>
        protected async Task ClearChecksheet() {
            if (AnyReadingsEntered && !await DisplayAlert(Resources.ClearChecksheetWarning, Resources.ClearChecksheetMessage, Resources.ClearChecksheetYes, Resources.ClearChecksheetNo)) { return; }
		    if (Checksheet.CreatedLocally) {
			    await SQL.ClearLocalChecksheet(Checksheet, Trace);
			    Checksheet = null;
		    } else {
		        await SQL.ClearDownloadedChecksheet(Checksheet, Trace);
            }
            await PopPageModel();
        }

	    /// <summary>
	    /// Only a successful read is searched; a failed read is ignored.
	    /// </summary>
	    public async Task GetNFCData(NfcResult outcome) {
		    if (outcome == null) throw new ArgumentNullException(nameof(outcome));

		    if (outcome.Success) {
			    await OnBarcodeNFCReadAsync(outcome.Data);
		    }
	    }

	    /// <summary>
	    /// Stores the scan and reruns the whole filter chain, where FilterBarcode reads
	    /// ScannedBarcode.
	    /// </summary>
	    public async Task OnBarcodeNFCReadAsync(string barcode) {
		    Trace.TrackEvent<ChecksheetPageModel>("Scanned Barcode");
            ScannedBarcode = barcode;
		    await SearchAsync();
	    }

        /// <summary>
        /// Called from the Scanned setter; CanExecute is refreshed on the main thread without being
        /// awaited.
        /// </summary>
        protected void OnScannedChanged() {
		    Trace.TrackEvent<ChecksheetPageModel>("Barcode scanned changed");
            Platform.InvokeOnMainThreadAsync(() => ScanBarcodeCommand.ChangeCanExecute());
        }

		/// <summary>
		/// When offline it stops with a message. Otherwise it clears barcode narrowing and saves
		/// the current employee. A full upload then needs valid indicators, user agreement when
		/// readings are missing, and the minimum percent; a partial upload needs only confirmation.
		/// </summary>
		protected async Task UploadChecksheet(bool partial = false) {
			using (new FlagMaintainer(() => {
				RefreshEnabled = true;
				Refreshing = true;
				return true;
			}, () => {
				Refreshing = false;
				RefreshEnabled = false;
				return true;
			})) {
				if (!Connectivity.IsConnected) {
					await DisplayAlert(Resources.UploadChecksheetTitle, Resources.UploadChecksheetNoConnection, Resources.UploadChecksheetOk);
					return;
				}
				if (Checksheet != null) {
					ClearBarcodeScanned();
					if (CurrentSettings?.CurrentEmployee != null) {
						await SQL.InsertOrReplaceWithReferencesOne(CurrentSettings.CurrentEmployee);
					}

					if (!partial) {
						if (!await EnsureIndicatorsValid()) { return; }
						// AllReadingsEntered short-circuits, so the incomplete warning is shown
						// only when some readings are missing.
						bool uploadConfirmed = AllReadingsEntered || await DisplayAlert(Resources.UploadChecksheetTitle, Resources.UploadChecksheetIncompleteMessage, Resources.UploadChecksheetYes, Resources.UploadChecksheetNo);
						// Percent complete is written to the set before the check, even when the
						// upload then does not happen.
						DataCollectionSet.PercentComplete = Checksheet.CalculatePercentComplete();
						// PercentMinimum is a fraction, so it is scaled back to percent:
						// MinPercent 80 gives 0.8, compared as 80. PercentComplete 75 or null then
						// fails and cancels even an upload the user confirmed.
						if (DataCollectionSet?.PercentComplete == null || DataCollectionSet.PercentComplete < PercentMinimum * 100) {
							await DisplayAlert(Resources.UploadChecksheetTitle, string.Format(CultureInfo.CurrentCulture, Resources.UploadChecksheetMinimumPercentageNotMet, DataCollectionSet?.PercentComplete, PercentMinimum * 100), Resources.UploadChecksheetOk);
							uploadConfirmed = false;
						}
						if (uploadConfirmed) {
							await UploadOk(false);
						}
					} else {
						if (await DisplayAlert(Resources.UploadPartialChecksheetTitle, Resources.UploadPartialChecksheetMessage, Resources.UploadChecksheetYes, Resources.UploadChecksheetNo)) {
							await UploadOk(true);
						}
					}
				}
			}
		}

	    /// <summary>
	    /// The checks run in order and stop at the first failure: exceeded limits, an invalid
	    /// reason for a lower reading, missing mandatory notes, then incomplete fluid samples. The
	    /// first offending reading becomes SelectedReading. Its message goes to a pushed detail
	    /// page in single-screen mode, or to ErrorMessage otherwise.
	    /// </summary>
	    private async Task<bool> EnsureIndicatorsValid() {
			if (Checksheet.Readings.Any(r => r.LimitExceeded == true)) {
				Checksheet.SelectedReading = Checksheet.Readings.First(r => r.LimitExceeded == true);
				if (UserSettings.UseSingleScreen) {
                    await PushPageModel<IndicatorDetailPageModel, IndicatorDetailInformation>(GetDetailPageInitializeData(Resources.LimitExceededWarning));
                } else {
                    ErrorMessage = Resources.LimitExceededWarning;
                }
                return false;
            }

            if (Checksheet.Readings.Any(r => !r.ReasonForLowerReadingValid)) {
                Checksheet.SelectedReading = Checksheet.Readings.First(r => !r.ReasonForLowerReadingValid);
                if (UserSettings.UseSingleScreen) {
                    await PushPageModel<IndicatorDetailPageModel, IndicatorDetailInformation>(GetDetailPageInitializeData(Resources.IndicatorReadingReasonForLowerReadingIsInvalidError));
                } else {
                    ErrorMessage = Resources.IndicatorReadingReasonForLowerReadingIsInvalidError;
                }
                return false;
            }

            var notesMandatoryAndNotProvided = Checksheet.Readings.Where(r => r.CurrentState?.CollectorsNoteMandatory == true && String.IsNullOrWhiteSpace(r.Notes));
			if (notesMandatoryAndNotProvided.Any()) {
				Checksheet.SelectedReading = notesMandatoryAndNotProvided.First();
				if (UserSettings.UseSingleScreen) {
				    await PushPageModel<IndicatorDetailPageModel, IndicatorDetailInformation>(GetDetailPageInitializeData(Resources.IndicatorNotesMandatory));
			    } else {
                    ErrorMessage = Resources.IndicatorNotesMandatory;
                }
				return false;
			}

			// Fluid-sample data is checked only on downloaded checksheets, for readings whose
			// state asks for it and whose indicator supports it; ValidateSavedBarCodes decides
			// completeness. This check sets no ErrorMessage outside single-screen mode.
			var fluidSampleNotFullyEntered = Checksheet.Readings?.Where(r => r.CurrentState?.IncludeFluidSampleInformation == true && r.IndicatorToRead?.SupportsFluidSample == true && !Checksheet.CreatedLocally && !FluidSamplePageModel.ValidateSavedBarCodes(out _, out _, CurrentSettings, r));
			var fluidSampleNotFullyEnteredList = fluidSampleNotFullyEntered?.ToList();
			if (fluidSampleNotFullyEnteredList?.Any() ?? false) {
				Checksheet.SelectedReading = fluidSampleNotFullyEnteredList.First();
				if (UserSettings.UseSingleScreen) {
					await PushPageModel<IndicatorDetailPageModel, IndicatorDetailInformation>(GetDetailPageInitializeData(Resources.FluidSampleMandatory));
				}
				return false;
			}

            return true;
		}

		/// <summary>
		/// Shows the progress popup with this page as uploader and a count of one of one. On
		/// success the popup and the page are popped with a message and a local checksheet is
		/// dropped; on failure nothing more happens here.
		/// </summary>
		private async Task UploadOk(bool partial) {
			await PushPopupPageModel<ProgressPageModel, IUploadsChecksheets>(this);
			ChildPageModel = null;
			ProgressModel.UploadedChecksheets = 1;
			ProgressModel.NumberOfChecksheets = 1;
			Trace.TrackEvent<ChecksheetPageModel>("Checks succeeded, uploading checksheet");
			if (await this.PostChecksheetAsync(DataCollectionSet, Checksheet, CurrentMobileComputer, CurrentSettings?.InspectionPhotoMaxSize, Trace, partial)) {
				await IOC.PopPopup();
				await PopPageModel(string.Format(CultureInfo.CurrentCulture, Resources.UploadChecksheetSuccess, 1));
                if (Checksheet.CreatedLocally) { Checksheet = null; }
			}
		}

        /// <summary>
        /// A silent partial upload. It is skipped when offline, when the checksheet is missing or
        /// local, or when background upload is off, and it is throttled by the time since the last
        /// background upload.
        /// </summary>
        public async Task BackgroundUploadChecksheet() {
            if (!Connectivity.IsConnected) { return; }
	        if (Checksheet?.CreatedLocally ?? true) { return; }
            if (!ServerFlags.BackgroundUpload) { return; }
	        if (CurrentSettings?.CurrentEmployee != null) {
		        await SQL.InsertOrReplaceWithReferencesOne(CurrentSettings.CurrentEmployee);
	        }
            // A null last-upload time counts as MinValue, which makes the elapsed time millennia
            // long, so a first attempt is sent. With a limit of 5 minutes and a last upload 3
            // minutes ago, 3 > 5 is false and nothing is sent.
            if ((DateTime.UtcNow - (Checksheet.LastBackgroundUpload ?? DateTime.MinValue)).TotalMinutes > MinCheckUploadTime) {
                await WrapInIsBusy(async () => {
	                // Posts against the checksheet's own CollectedForDataCollectionSet, as a
	                // partial upload, inside the busy wrapper.
	                await this.PostChecksheetAsync(Checksheet.CollectedForDataCollectionSet, Checksheet, CurrentMobileComputer, CurrentSettings?.InspectionPhotoMaxSize, Trace, true);
                });
            }
        }

		/// <summary>
		/// Gives each unentered descriptive reading its indicator's default-normal state. This
		/// happens only when the indicator has no alarm and allows defaulting, the asset is not
		/// marked unavailable and entry is allowed; the checksheet is then saved.
		/// </summary>
		protected async Task DefaultToNormal() {
			await Task.Run(() => {
                Checksheet?.Readings?.Where(r => r.IndicatorToRead?.TypeOfValueMeasured == Indicator.MeasurementValueType.Descriptive && r.IndicatorToRead?.HasAnAlarm != true && r.IndicatorToRead?.DefaultToNormalAllowed == true && r.CurrentState == null && r.AssetUnavailable != true && r.DataEntryAllowed).ForEach(r => r.CurrentState = r.IndicatorToRead.DefaultToNormalState);
			});
            await SQL.SaveCheckSheetAsync(ServerFlags.SupportsChecksheetDownload, ServerFlags.AutoAssignChecksheetLoggedinUser, Checksheet, CurrentSettings?.CurrentEmployee, ImageManager, CurrentSettings?.InspectionPhotoMaxSize, File, Trace);
		}

		/// <summary>
		/// With no checksheet the chain yields null, and null &gt; 0 is false.
		/// </summary>
		public bool AnyReadingsEntered => Checksheet?.CompletedReadings.Count() > 0;
		/// <summary>
		/// Has no null guard, so it is read only once a checksheet is assigned.
		/// </summary>
		public bool AllReadingsEntered => !Checksheet.IncompleteReadings.Any();

		public Type DetailPageModelType => typeof(IndicatorDetailPageModel);
		/// <summary>
		/// Detail page data built with the given message; DetailPageInitData uses an empty message.
		/// </summary>
		public IndicatorDetailInformation GetDetailPageInitializeData(string errorMessage) {
			return new IndicatorDetailInformation(Checksheet, errorMessage, CoreMethods, CurrentMobileComputer);
		}
		public object DetailPageInitData => GetDetailPageInitializeData(string.Empty);
        public Action ViewAppearingCompleteCallback {
            get => viewAppearingCompleteCallback;
            set {
                if (Equals(viewAppearingCompleteCallback, value)) { return; }
                viewAppearingCompleteCallback = value;
                OnPropertyChanged();
            }
        }

		/// <summary>
		/// Returns true when a link was handled and appearance must stop; with no link it returns
		/// false. PopToRoot pops this page, and a "checksheet" link is consumed while loading
		/// continues. Any other link loads the checksheet, selects the reading whose indicator id
		/// matches the link's indicator guid, then pushes the detail page or clears the link.
		/// </summary>
		public async Task<bool> CheckLinkLocation() {
			if (Platform.LinkLocation == null) { return false; }
			if (Platform.PopToRoot) {
				await PopPageModel();
				return true;
			}
			if (Platform.LinkLocation.Equals("checksheet", StringComparison.CurrentCultureIgnoreCase)) {
				Platform.LinkLocation = null;
				Platform.LinkQueries?.Clear();
			} else {
				await WrapInIsBusy(async () => {
					Trace.TrackEvent<ChecksheetPageModel>("Navigating  to indicator from link");
					await AssignChecksheet();
					if (Checksheet != null) {
						Checksheet.PropertyChanged += OnChecksheetPropertyChanged;
						DataCollectionSet.PercentComplete = Checksheet?.CalculatePercentComplete();
					}

					Guid guidToMatch = Platform.GetLinkGuid("indicator");
					// With no matching indicator the current selection is kept.
					IndicatorReading indicatorReading = Checksheet?.Readings.FirstOrDefault(x => x.IndicatorToRead.UniversalID == guidToMatch);
					if (indicatorReading != null) {
						Checksheet.SelectedReading = indicatorReading;
					}

					// In single-screen mode the link is left in place and handled by the detail
					// page, so it is not cleared here; without a checksheet there is no detail page.
					if (UserSettings.UseSingleScreen && Checksheet != null) {
						IndicatorDetailInformation data = GetDetailPageInitializeData(string.Empty);
						await PushPageModel<IndicatorDetailPageModel, IndicatorDetailInformation>(data);
						return;
					}

					Platform.LinkLocation = null;
					Platform.LinkQueries?.Clear();
					ViewAppearingCompleteCallback?.Invoke();
				});
				return true;
			}

			return false;
		}

        protected async Task AssignChecksheet() {
	        Trace.TrackEvent<ChecksheetPageModel>("Assigning checksheet");
	        // A stored checksheet is kept only if it was downloaded within 30 days. One downloaded
	        // 31 days ago is older than now minus 30 days, so expired rows are purged and the data
	        // is fetched again.
	        CheckSheet checksheet = DataCollectionSet?.ChecksheetId != null ? await SQL.GetResultWithChildren<CheckSheet>(DataCollectionSet.ChecksheetId) : null;
            if (checksheet != null && checksheet.LastDownloadedAt < DateTime.UtcNow - TimeSpan.FromDays(30.0)) {
	            await RemoveExpired(SQL);
	            checksheet = null;
            }
            if (checksheet == null) {
	            TaskBase task = null;
	            try {
                    // The fetch is given a one-day window and returns the task to build from; a
                    // NotSupportedException leaves task null and shows an error, so no local
                    // checksheet is made.
                    task = await GetData(DataCollectionSet, CurrentMobileComputer, SQL, Repository, CurrentSettings, UserSettings, ServerFlags, DateTime.UtcNow, TimeSpan.FromDays(1), Connectivity, Trace, File);
	            } catch (NotSupportedException) {
		            ErrorMessage = Resources.InvalidSourceTypeDocument;
	            }
	            // Looked up again because the fetch may have stored a checksheet under
	            // ChecksheetId.
	            checksheet = DataCollectionSet?.ChecksheetId != null ? await SQL.GetResultWithChildren<CheckSheet>(DataCollectionSet.ChecksheetId) : null;
	            if (checksheet == null && task != null) {
		            Trace.TrackEvent<ChecksheetPageModel>("Creating a local checksheet");
		            // A local checksheet is built only when none is stored and a task exists.
		            // Entry starts open unless route compliance is enforced, and generated point
		            // names use the default format with the index.
		            checksheet = await task.CreateChecksheetAsync(DataCollectionSet, CurrentSettings, CurrentSettings.EnforceRouteCompliance != true, ServerFlags.SupportsMultipleMeasurementPoints, i => string.Format(CultureInfo.CurrentCulture, Resources.DefaultMeasurementPointNameFormat, i));
		            checksheet.StopLoading();
		            // The new readings and points end loading too, so entries derive state and entry info.
		            checksheet.Readings.ForEach(r => { r.StopLoading(); r.MeasurementPointReadings?.ForEach(p => p.StopLoading()); });
		            // Linked to the set, and both are saved so later appearances find the stored
		            // checksheet.
		            DataCollectionSet.LocalChecksheet = checksheet;
		            await SQL.InsertOrReplaceWithChildren(checksheet);
		            await SQL.InsertOrReplaceWithReferencesOne(DataCollectionSet);
	            }
	            else {
		            Trace.TrackEvent<ChecksheetPageModel>("Found an existing checksheet");
	            }
            }

            // Order matters: Checksheet is set before readings are built, and measurement points
            // are named after that.
            Checksheet = checksheet;
            SetReadingsToChecksheetReadings();

            await AssignMeasurementPoints(i => string.Format(CultureInfo.CurrentCulture, Resources.DefaultMeasurementPointNameFormat, i));

	        IChecksheetPage checksheetPage = CurrentPage as IChecksheetPage;
			// The permission is checked even when the current page is not an IChecksheetPage, in
			// which case no map tab is rendered.
			bool isPermissionGranted = await PermissionChecker.CheckPermissionsAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>(CoreMethods, Platform);
			checksheetPage?.RenderMapTab(isPermissionGranted);

            // An active barcode narrowing keeps ReadingsToShow as it is.
            if (!Scanned) {
		        Trace.TrackEvent<ChecksheetPageModel>("Reload readings");
                ReadingsToShow.ReplaceAll(Readings);
            }
        }

	    /// <summary>
	    /// Processes only readings whose indicator has multiple points and at least one unnamed
	    /// point. Each point takes its name and Mandatory flag from the stored MeasurementPoint.
	    /// Failing that, a still-unnamed point gets a generated name when more than zero points are
	    /// expected. Every point takes the reading's UOM, or the indicator's if the reading has
	    /// none.
	    /// </summary>
	    private async Task AssignMeasurementPoints(Func<int, string> createMeasurementPointName) {
		    if (Checksheet == null) { return; }

		    Trace.TrackEvent<ChecksheetPageModel>("Assigning MMP");
		    IEnumerable<IndicatorReading> readingsWithMpr = Checksheet.Readings.Where(x => x.IndicatorToRead?.HasMultipleMeasurementPoints == true && x.MeasurementPointReadings.Any(y => y.MeasurementPointName == null));
		    foreach (IndicatorReading ir in readingsWithMpr) {
		        int counter = 0;
		        foreach (MeasurementPointReading mpr in ir.MeasurementPointReadings) {
			        MeasurementPoint measurementPoint = await SQL.Find<MeasurementPoint>(mpr.MeasurementPointId ?? mpr.MeasurementPoint?.UniversalID);
		            mpr.UOMIdentifier = ir.UOMIdentifier ?? ir?.IndicatorToRead?.UOMIdentifier;
		            if (measurementPoint != null) {
			            mpr.MeasurementPointName = measurementPoint.MeasurementPointName;
			            mpr.Mandatory = measurementPoint.Mandatory;
		            } else if (string.IsNullOrEmpty(mpr.MeasurementPointName) && ir.IndicatorToRead.MeasurementPointsExpected?.CompareTo(0) > 0) {
		                // The counter counts only generated names: for points named, unnamed,
		                // unnamed, the two generated ones get indices 0 and 1.
		                mpr.MeasurementPointName = IndicatorReading.GenerateMeasurementPointName(createMeasurementPointName, counter, ir.MeasurementPointReadings);
		                mpr.Generated = true;
		                counter++;
		            }
	            }
		        // Saved and then marked unchanged, so these derived values are not treated as user
		        // edits.
		        await SQL.UpdateAll(ir.MeasurementPointReadings);
		        ir.MeasurementPointReadings.ForEach(x => x.IsChanged = false);
		    }
	    }

		/// <summary>
		/// Offline it only purges expired rows. Online, under the shared semaphore, it skips when
		/// the last download is no older than attemptToFetchAfter, using the mobile PC's time when
		/// one is given and the server flags' time otherwise. A download 20 hours before startedAt
		/// with a one-day window returns early; otherwise it downloads, purges, applies changes and
		/// records the time.
		/// </summary>
		public static async Task GetAllChecksheetChildrenData(ISQLiteInstance sql, IDataRepository repository, MobilePC mobile, IServerFlags serverFlags, Settings settings, IUserSettings userSettings, DateTime startedAt, TimeSpan attemptToFetchAfter, IConnection connectivity, IEventTrace trace, IFile file) {
			if (serverFlags == null) throw new ArgumentNullException(nameof(serverFlags));
			if (connectivity == null) throw new ArgumentNullException(nameof(connectivity));
			if (!connectivity.IsConnected) {
				await RemoveExpired(sql);
				return;
			}
            using (await DownloadSemaphore.LockAsync()) {
				// <= means a download exactly one window old is still skipped.
				if (mobile != null && mobile.LastDownloadedChecksheetDataAt != null && (startedAt - mobile.LastDownloadedChecksheetDataAt) <= attemptToFetchAfter) { return; }
				if (mobile == null && serverFlags.LastDownloadedChecksheetDataAt != null && (startedAt - serverFlags.LastDownloadedChecksheetDataAt) <= attemptToFetchAfter) { return; }
				await DownloadLists(sql, repository, mobile, settings, userSettings, serverFlags, file, trace);
				await RemoveExpired(sql);
				await sql.ApplyChanges(trace);
				if (mobile != null) {
					mobile.LastDownloadedChecksheetDataAt = DateTime.UtcNow;
					await sql.Update(mobile);
				} else {
					serverFlags.LastDownloadedChecksheetDataAt = DateTime.UtcNow;
					// Server flags are stored as one row and replaced whole.
					await sql.DeleteAll<ServerFlags>();
					await sql.Insert(serverFlags);
				}
            }
        }

	    /// <summary>
	    /// Keeps at most three removals in flight: once three are started it waits for any one to
	    /// finish before starting the next, then awaits the rest.
	    /// </summary>
	    public static async Task RemoveExpired(ISQLiteInstance sql) {
		    List<Func<Task>> taskList = new List<Func<Task>> {
			    async () => { await sql.RemoveExpired<CheckSheet>(); },
			    async () => { await sql.RemoveExpired<Indicator>(); },
			    async () => { await sql.RemoveExpired<BarCode>(); },
			    async () => { await sql.RemoveExpired<MeasurementPointReading>(); },
			    async () => { await sql.RemoveExpired<IndicatorState>(); },
			    async () => { await sql.RemoveExpired<MeasurementPoint>(); },
			    async () => { await sql.RemoveExpired<WorkOrderTask>(); },
			    async () => { await sql.RemoveExpired<StandardTask>(); },
			    async () => { await sql.RemoveExpired<IndicatorReading>(); },
			    async () => { await sql.RemoveExpired<Employee>(); },
			    async () => { await sql.RemoveExpired<AssetOperatingCondition>(); },
			    async () => { await sql.RemoveExpired<Asset>(); },
			    async () => { await sql.RemoveExpired<FluidSampleInfo>(); },
			    async () => { await sql.RemoveExpired<FluidSampleBottleLabel>(); },
			    async () => { await sql.RemoveExpired<FluidSampleSyringeLabel>(); },
			    async () => { await sql.RemoveExpired<Site>(); },
			    async () => { await sql.RemoveExpired<WorkRequest>(); },
			    async () => { await sql.RemoveExpired<Favorite>(); }
		    };
		    List<Task> startedTasks = new List<Task>();
		    const int MAX_CONCURRENCY = 3;
		    foreach (Func<Task> taskToExecute in taskList) {
			    Task innerTask;
			    if (startedTasks.Count >= MAX_CONCURRENCY) {
				    Task completedTask = await Task.WhenAny(startedTasks);
				    startedTasks.Remove(completedTask);
			    }
			    // Calling the delegate starts the work, so the list holds only tasks that are
			    // running.
			    innerTask = taskToExecute();
			    startedTasks.Add(innerTask);
		    }

		    await startedTasks.WhenAll();
	    }

		/// <summary>
		/// Builds one download per entity type, adding the optional ones by server flag. They run
		/// with a parallelism limit from user settings, each writing its list to SQLite, and
		/// document files are fetched at the end.
		/// </summary>
		private static async Task DownloadLists(ISQLiteInstance sql, IDataRepository repository, MobilePC mobile, Settings settings, IUserSettings userSettings, IServerFlags serverFlags, IFile file, IEventTrace trace) {
			List<Func<MobilePC, Task>> taskList = new List<Func<MobilePC, Task>> {
				async (computer) => {
					IList<CheckSheet> checkSheets = await repository.GetList<CheckSheet>(computer);
					await sql.InsertOrReplaceAllWithReferencesOne(checkSheets);
				},
				async (computer) => {
					IList<Indicator> indicators = await repository.GetList<Indicator>(computer);
					await sql.InsertOrReplaceAllWithReferencesOne(indicators);
				},
				async (computer) => {
					IList<BarCode> barCodes = await repository.GetList<BarCode>(computer);
					await sql.InsertOrReplaceAllWithReferencesOne(barCodes);
				},
				async (computer) => {
					IList<IndicatorState> indicatorStates = await repository.GetList<IndicatorState>(computer);
					await sql.InsertOrReplaceAllWithReferencesOne(indicatorStates);
				},
				async (computer) => {
					IList<WorkOrderTask> workOrderTasks = await repository.GetList<WorkOrderTask>(computer);
					await sql.InsertOrReplaceAllWithReferencesOne(workOrderTasks);
				},
				async (computer) => {
					// Readings are stamped with the route-compliance entry flag as they arrive,
					// before they are stored.
					IList<IndicatorReading> indicatorReadings = await repository.GetList<IndicatorReading>(computer, ir => { ir.DataEntryAllowed = settings?.EnforceRouteCompliance != true; });
					await sql.InsertOrReplaceAllWithReferencesOne(indicatorReadings);
				},
				async (computer) => {
					IList<StandardTask> standardTasks = await repository.GetList<StandardTask>(computer);
					await sql.InsertOrReplaceAllWithReferencesOne(standardTasks);
				},
				async (computer) => {
					IList<AssetOperatingCondition> assetOperatingConditions = await repository.GetList<AssetOperatingCondition>(computer);
					await sql.InsertOrReplaceAllWithReferencesOne(assetOperatingConditions);
				},
				async (computer) => {
					IList<Asset> assets = await repository.GetList<Asset>(computer);
					await sql.InsertOrReplaceAllWithReferencesOne(assets);
				},
				async (computer) => {
					IList<Employee> employees = await repository.GetList<Employee>(computer);
					await sql.InsertOrReplaceAllWithReferencesOne(employees);
				},
				async (computer) => {
					IList<IndicatorReading> previousIndicatorReadings = await repository.GetPreviousReadings(computer);
					await sql.InsertOrReplaceAllWithReferencesOne(previousIndicatorReadings);
				}
			};
			if (serverFlags.SupportsWorkRequests) {
				taskList.Add(async (computer) => {
					IList<WorkRequest> workRequests = await repository.GetList<WorkRequest>(computer);
					await sql.InsertOrReplaceAllWithReferencesOne(workRequests);
				});
				taskList.Add(async (computer) => {
					IList<Site> sites = await repository.GetList<Site>(computer);
					await sql.InsertOrReplaceAllWithReferencesOne(sites);
				});
			}
			if (serverFlags.SupportsFluidSamples) {
				taskList.Add(async (computer) => {
					IList<FluidSampleInfo> fluidSampleInfos = await repository.GetList<FluidSampleInfo>(computer);
					await sql.InsertOrReplaceAllWithReferencesOne(fluidSampleInfos);
				});
				taskList.Add(async (computer) => {
					IList<FluidSampleBottleLabel> fluidSampleBottleLabels = await repository.GetList<FluidSampleBottleLabel>(computer);
					await sql.InsertOrReplaceAllWithReferencesOne(fluidSampleBottleLabels);
				});
				taskList.Add(async (computer) => {
					IList<FluidSampleSyringeLabel> fluidSampleSyringeLabels = await repository.GetList<FluidSampleSyringeLabel>(computer);
					await sql.InsertOrReplaceAllWithReferencesOne(fluidSampleSyringeLabels);
				});
			}
			if (serverFlags.SupportsMultipleMeasurementPoints) {
				taskList.Add(async (computer) => {
					IList<MeasurementPoint> measurementPoints = await repository.GetList<MeasurementPoint>(computer);
					await sql.InsertOrReplaceAllWithReferencesOne(measurementPoints);
				});
				taskList.Add(async (computer) => {
					IList<MeasurementPointReading> measurementPointReadings = await repository.GetList<MeasurementPointReading>(computer);
					await sql.InsertOrReplaceAllWithReferencesOne(measurementPointReadings);
				});
			}
			// Documents are replaced whole. The table is emptied first, and only entries with a
			// well-formed absolute remote URI are stored; if none qualify the table stays empty.
			if (serverFlags.SupportsChecksheetDocuments) {
				taskList.Add(async (computer) => {
					await sql.DeleteAll<ChecksheetDocument>();
					IList<ChecksheetDocument> checksheetDocuments = await repository.GetList<ChecksheetDocument>(mobile);
					List<ChecksheetDocument> checksheetDocumentsToAdd = new List<ChecksheetDocument>();
					foreach (ChecksheetDocument checksheetDocument in checksheetDocuments) {
						if (Uri.IsWellFormedUriString(checksheetDocument.DocumentRemotePath, UriKind.Absolute)) {
							checksheetDocumentsToAdd.Add(checksheetDocument);
						}
					}

					if (!checksheetDocumentsToAdd.Any()) {
						return;
					}

					await sql.InsertOrReplaceAllWithReferencesOne(checksheetDocumentsToAdd);
				});
			}

			int? NUMBER_OF_PARALLEL_TASKS_TO_RUN = userSettings.NumberOfConcurrentDownloads;
			// Values of zero or less, or above 64, fall back to 3: 0 → 3, 100 → 3, while 10 stays
			// 10.
			if (NUMBER_OF_PARALLEL_TASKS_TO_RUN is <= 0 or > 64) {
				NUMBER_OF_PARALLEL_TASKS_TO_RUN = 3;
			}

			// The process-wide connection limit is raised, never lowered, so that many requests
			// can run at once.
			if (ServicePointManager.DefaultConnectionLimit < NUMBER_OF_PARALLEL_TASKS_TO_RUN) {
				ServicePointManager.DefaultConnectionLimit = (int)NUMBER_OF_PARALLEL_TASKS_TO_RUN;
			}

			List<Task> startedTasks = new List<Task>();
			foreach (Func<MobilePC, Task> taskToExecute in taskList) {
				if (startedTasks.Count >= NUMBER_OF_PARALLEL_TASKS_TO_RUN) {
					Task completedTask = await Task.WhenAny(startedTasks);
					startedTasks.Remove(completedTask);
				}

				startedTasks.Add(taskToExecute(mobile));
			}

			await startedTasks.WhenAll();
			// Files are fetched only after every list, including documents, has been stored.
			await GetDocuments(sql, file, trace);
		}

        /// <summary>
        /// Downloads each document whose remote path is set and whose local file is missing. The
        /// local file is named from the remote path under the app data directory, and redirects are
        /// not followed. A failed download clears the local path and traces the error; all
        /// documents are then saved back with their paths.
        /// </summary>
        public static async Task GetDocuments(ISQLiteInstance sql, IFile file, IEventTrace trace) {
	        IList<ChecksheetDocument> documents = await sql.GetPersistentTable<ChecksheetDocument>(null, true);
	        foreach (ChecksheetDocument doc in documents) {
		        if (!string.IsNullOrWhiteSpace(doc.DocumentRemotePath)) {
			        string fileName = file.GetFileName(doc.DocumentRemotePath);
			        doc.DocumentLocalPath = file.Combine(file.AppDataDirectory, fileName);
			        if (!file.Exists(doc.DocumentLocalPath)) {
				        try {
					        using HttpClient client = new HttpClient(new HttpClientHandler {
						        AllowAutoRedirect = false
					        });
					        byte[] content = await client.GetByteArrayAsync(doc.DocumentRemotePath);
					        System.IO.File.WriteAllBytes(doc.DocumentLocalPath, content);
				        } catch (Exception e) {
					        doc.DocumentLocalPath = null;
					        trace.TrackException(e);
				        }
			        }
		        }
            }
	        await sql.InsertOrReplaceAllWithChildren(documents);
        }

        /// <summary>
        /// The setter refreshes the scan command before notifying.
        /// </summary>
        public bool Scanned {
		    get => scanned;
		    set {
		        if (scanned == value) { return; }
		        scanned = value;
		        OnScannedChanged();
                OnPropertyChanged();
		    }
		}

        public string ScannedBarcode {
		    get => scannedBarcode;
		    set {
		        if (String.Equals(scannedBarcode, value, StringComparison.Ordinal)) { return; }
		        scannedBarcode = value;
		        OnPropertyChanged();
		    }
		}

		public string SearchText {
			get => searchText;
			set {
				if (String.Equals(searchText, value, StringComparison.Ordinal)) { return; }
				searchText = value;
				OnPropertyChanged();
			}
		}

	    /// <summary>
	    /// Read keeps readings with ReadingEntered true and Unread keeps those with false; All
	    /// returns the input as it is.
	    /// </summary>
	    public IEnumerable<IndicatorReadingPageModel> FilterIndicators(IEnumerable<IndicatorReadingPageModel> readings) {
	        if (CurrentReadStatus != ReadStatus.All) {
	            return readings.Where(x => x?.Item.ReadingEntered == (CurrentReadStatus == ReadStatus.Read)).ToList();
	        }
	        return readings;
	    }

	    /// <summary>
	    /// Cycles All → Read → Unread → All, shows the new mode and reruns the search.
	    /// </summary>
	    public async Task ToggleOnFilterIndicators() {
	        if (CurrentReadStatus == ReadStatus.All) {
	            CurrentReadStatus = ReadStatus.Read;
	            NotificationMessage = Resources.IndicatorFilterRead;
	        } else if (CurrentReadStatus == ReadStatus.Read) {
	            CurrentReadStatus = ReadStatus.Unread;
	            NotificationMessage = Resources.IndicatorFilterUnread;
	        } else if (CurrentReadStatus == ReadStatus.Unread) {
	            CurrentReadStatus = ReadStatus.All;
	            NotificationMessage = Resources.IndicatorFilterAll;
	        }
	        await SearchAsync();
	    }

	    /// <summary>
	    /// Always starts from the full Readings and applies the barcode, status and text filters in
	    /// that order. If a scan matches 4 readings, 1 of them read, and Unread is selected, 3
	    /// remain before the text filter.
	    /// </summary>
	    public async Task SearchAsync() {
			Trace.TrackEvent<ChecksheetPageModel>("Search indicators");
			IEnumerable<IndicatorReadingPageModel> filtered = Readings;
			filtered = await FilterBarcode(filtered);
	        filtered = FilterIndicators(filtered);
	        filtered = FilterSearchText(filtered);
	        ReadingsToShow = new ObservableRangeCollection<IndicatorReadingPageModel>(filtered);
		}

	    /// <summary>
	    /// Matches on the parent asset's barcode or the indicator's own. With no match it shows an
	    /// alert, returns the list unfiltered and leaves Scanned unchanged. Matches are opened for
	    /// entry both on the page models and on the checksheet readings.
	    /// </summary>
	    private async Task<IEnumerable<IndicatorReadingPageModel>> FilterBarcode(IEnumerable<IndicatorReadingPageModel> readings) {
		    if (string.IsNullOrWhiteSpace(ScannedBarcode)) { return readings; }
		    List<IndicatorReadingPageModel> list = readings.Where(x => ScannedBarcode == x?.Item.IndicatorToRead?.ParentAsset?.BarCode?.BarCodeString || ScannedBarcode == x?.Item.IndicatorToRead?.IndicatorBarCode?.BarCodeString).ToList();
		    if (list.Count == 0) {
			    await DisplayAlert(Resources.ChecksheetBarcodeErrorTitle, Resources.ChecksheetBarcodeErrorMessage, Resources.ChecksheetBarcodeOk);
			    return readings;
		    }
		    Trace.TrackEvent<ChecksheetPageModel>("Barcode scanned and filtered");
		    Scanned = true;
		    list.ForEach(reading => {
			    reading.Item.DataEntryAllowed = true;
		    });
		    Checksheet.Readings.Where(x => ScannedBarcode == x?.IndicatorToRead?.ParentAsset?.BarCode?.BarCodeString || ScannedBarcode == x?.IndicatorToRead?.IndicatorBarCode?.BarCodeString).ForEach(reading => {
			    reading.DataEntryAllowed = true;
		    });
		    return list;
	    }

	    private IEnumerable<IndicatorReadingPageModel> FilterSearchText(IEnumerable<IndicatorReadingPageModel> readings) {
	        if (string.IsNullOrWhiteSpace(SearchText)) { return readings; }
			Trace.TrackEvent<ChecksheetPageModel>("Search text filtering");
            return readings?.Where(x => (x?.Item?.IndicatorToRead?.IndicatorName?.Contains(SearchText, StringComparison.CurrentCultureIgnoreCase) == true) ||
                                        (x?.Item?.IndicatorToRead?.ParentAsset?.AssetNumber?.Contains(SearchText, StringComparison.CurrentCultureIgnoreCase) == true) ||
                                        (x?.Item?.IndicatorToRead?.ParentAsset?.AssetTitle?.Contains(SearchText, StringComparison.CurrentCultureIgnoreCase) == true));
        }

		/// <summary>
		/// Set only in Initialize.
		/// </summary>
		public DataCollectionSet DataCollectionSet {
			get => dataCollectionSet;
			private set {
				if (Equals(dataCollectionSet, value)) { return; }
				dataCollectionSet = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Raises changes for every computed property that reads Checksheet, so bindings refresh
		/// when it is replaced or cleared.
		/// </summary>
		public CheckSheet Checksheet {
			get => checkSheet;
			set {
				if (Equals(checkSheet, value)) { return; }
				checkSheet = value;
                OnPropertyChanged(nameof(EstimatedDurationString));
                OnPropertyChanged(nameof(PercentMinimum));
                OnPropertyChanged(nameof(IsCreatedLocally));
                OnPropertyChanged(nameof(WorkRequestVisibility));
                OnPropertyChanged(nameof(ChecksheetDocumentVisibility));
                OnPropertyChanged(nameof(AnyReadingsEntered));
                OnPropertyChanged(nameof(AllReadingsEntered));
                OnPropertyChanged(nameof(DetailPageInitData));
                OnPropertyChanged();
			}
		}

		/// <summary>
		/// Replaced only from within this class, never edited item by item from outside.
		/// </summary>
		public ObservableRangeCollection<IndicatorReadingPageModel> Readings {
			get => readings;
		    private set {
				if (Equals(readings, value)) { return; }
				readings = value;
				OnPropertyChanged();
			}
		}

		public ObservableRangeCollection<WorkRequestsPageModel> WorkRequests {
			get => workRequests;
			set {
				if (Equals(workRequests, value)) { return; }
				workRequests = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// The filtered view the list binds to; SearchAsync, UpdateReadingsToShow and Cleanup
		/// replace it, while ClearBarcodeScanned and AssignChecksheet refill it in place.
		/// </summary>
		public ObservableRangeCollection<IndicatorReadingPageModel> ReadingsToShow {
			get => readingsToShow;
		    private set {
				if (Equals(readingsToShow, value)) { return; }
				readingsToShow = value;
				OnPropertyChanged();
			}
		}

		public ObservableRangeCollection<ChecksheetDocumentPageModel> ChecksheetDocuments {
			get => checksheetDocuments;
			set {
				if (Equals(checksheetDocuments, value)) { return; }
				checksheetDocuments = value;
				OnPropertyChanged();
			}
		}

		public DelayedIncrementalSearcher Searcher { get; }

		public IAsyncCommand ClearChecksheetCommand { get; }
		public IAsyncCommand ItemClickedCommand { get; }

		public IAsyncCommand ScanBarcodeCommand {
			get => scanBarcodeCommand;
			set {
			    if (Equals(scanBarcodeCommand, value)) { return; }
			    scanBarcodeCommand = value;
                OnPropertyChanged();
			}
		}

		public IEnumerable<IAsyncCommand> ScanBarcodeCommands {
			get {
				yield return ScanBarcodeCommand;
			}
		}

		public IAsyncCommand AddIndicatorReadingCommand { get; }

	    public IAsyncCommand ScanNFCCommand { get; }

		public IAsyncCommand UploadChecksheetCommand { get; }

		public IAsyncCommand DefaultToNormalCommand { get; }

		public IAsyncCommand FilterCommand { get; }

		public IAsyncCommand ClearScannedCommand { get; }

		public IAsyncCommand WorkRequestCommand { get; }
		
		public IAsyncCommand PartialUploadChecksheetCommand { get; }

		public IAsyncCommand WorkRequestClickedCommand { get; }
		
		public IAsyncCommand ChecksheetDocumentClickedCommand { get; }

		public ProgressPageModel ProgressModel {
			get => progressModel;
		    set {
			    if (Equals(progressModel, value)) { return; }
		        progressModel = value;
                OnPropertyChanged();
			}
		}

		public IBarcodeReader BarcodeReader {
			get => barcodeReader;
		    set {
		        if (Equals(barcodeReader, value)) { return; }
		        barcodeReader = value;
                OnPropertyChanged();
		    }
		}

		/// <summary>
		/// Also raises changes for the two visibility properties, which depend on server flags.
		/// </summary>
		public IServerFlags ServerFlags {
			get => serverFlags;
		    set {
		        if (Equals(serverFlags, value)) { return; }
		        serverFlags = value;
                OnPropertyChanged(nameof(WorkRequestVisibility));
                OnPropertyChanged(nameof(ChecksheetDocumentVisibility));
                OnPropertyChanged();
		    }
		}

		public bool HasReadings {
			get => hasReadings;
		    private set {
		        if (hasReadings == value) { return; }
		        hasReadings = value;
                OnPropertyChanged();
		    }
		}

		public FontImageSource NoReadingsIconSource {
			get => noReadingsIconSource;
		    set {
		        if (Equals(noReadingsIconSource, value)) { return; }
		        noReadingsIconSource = value;
                OnPropertyChanged();
		    }
		}

		public FontImageSource WorkRequestIconSource {
			get => workRequestIconSource;
		    set {
		        if (Equals(workRequestIconSource, value)) { return; }
		        workRequestIconSource = value;
                OnPropertyChanged();
		    }
		}

		public FontImageSource DocumentIconSource {
			get => documentIconSource;
		    set {
		        if (Equals(documentIconSource, value)) { return; }
		        documentIconSource = value;
                OnPropertyChanged();
		    }
		}

		/// <summary>
		/// Also raises DetailPageInitData, since the detail data includes the mobile PC.
		/// </summary>
		public MobilePC CurrentMobileComputer {
			get => mobilePc;
		    protected set {
		        if (Equals(mobilePc, value)) { return; }
		        mobilePc = value;
                OnPropertyChanged(nameof(DetailPageInitData));
                OnPropertyChanged();
		    }
		}

		public ReadStatus CurrentReadStatus {
			get => currentReadStatus;
		    set {
		        if (currentReadStatus == value) { return; }
		        currentReadStatus = value;
                OnPropertyChanged();
		    }
		}

        /// <summary>
        /// Has no equality check, so every set notifies. UpdateSelectedItem on the new value
        /// receives the old one and returns the selected item; setting null clears the selection.
        /// </summary>
        public IndicatorReadingPageModel SelectedItem {
            get => _selectedItem;
            set {
                _selectedItem = (IndicatorReadingPageModel)value?.UpdateSelectedItem(_selectedItem);
                OnPropertyChanged();
            }
        }

        public WorkRequestsPageModel SelectedRequest {
			get => _selectedRequest;
            set {
				if (Equals(_selectedRequest, value)) { return; }
                _selectedRequest = (WorkRequestsPageModel)value?.UpdateSelectedItem(_selectedRequest);
                OnPropertyChanged();
            }
        }

		public ChecksheetDocumentPageModel SelectedDocument {
			get => _selectedDocument;
            set {
				if (Equals(_selectedDocument, value)) { return; }
                _selectedDocument = (ChecksheetDocumentPageModel)value?.UpdateSelectedItem(_selectedDocument);
                OnPropertyChanged();
            }
        }

	    public string EstimatedDurationString {
		    get {
			    // The quantity is rounded to Precision decimal places: 1.256 with Precision 1 and
			    // UomText "h" gives "1.3 h".
			    if(Checksheet?.CreatedFromTask?.EstimatedDuration != null) {
				    double roundedDuration = Math.Round(Checksheet.CreatedFromTask.EstimatedDuration.Quantity, Checksheet.CreatedFromTask.EstimatedDuration.Precision);
				    return $"{roundedDuration} {Checksheet.CreatedFromTask.EstimatedDuration.UomText}";
			    }
			    return null;
		    }
	    }

		public string Description {
			get => description;
		    set {
		        if (String.Equals(description, value, StringComparison.Ordinal)) { return; }
		        description = value;
                OnPropertyChanged();
		    }
		}

		public float? Percentage {
			get => percentage;
		    set {
		        if (Equals(percentage, value)) { return; }
		        percentage = value;
                OnPropertyChanged();
		    }
		}

		public Color PercentageColour {
			get => percentageColour;
		    set {
		        if (percentageColour == value) { return; }
		        percentageColour = value;
                OnPropertyChanged();
		    }
		}

	    /// <summary>
	    /// MinPercent 75 gives 0.75; a null MinPercent gives 0.
	    /// </summary>
	    public double PercentMinimum => (Checksheet?.MinPercent != null ? Checksheet.MinPercent.Value : 0) / 100.0;

		public bool RefreshEnabled {
			get => refreshEnabled;
		    set {
		        if (refreshEnabled == value) { return; }
		        refreshEnabled = value;
                OnPropertyChanged();
		    }
		}

	    public bool Refreshing {
			get => refreshing;
		    set {
		        if (refreshing == value) { return; }
		        refreshing = value;
                OnPropertyChanged();
		    }
		}

	    public bool IsCreatedLocally => Checksheet?.CreatedLocally == true;

	    /// <summary>
	    /// Shown only for a downloaded checksheet; with no checksheet or a local one it is hidden
	    /// whatever the server flags say.
	    /// </summary>
	    public bool WorkRequestVisibility => Checksheet?.CreatedLocally == false ? ServerFlags?.SupportsWorkRequests == true : false;

        public bool ChecksheetDocumentVisibility => Checksheet?.CreatedLocally == false ? ServerFlags?.SupportsChecksheetDocuments == true : false;

	    public bool WorkRequestEnabled {
		    get => workRequestEnabled;
		    set {
			    if (workRequestEnabled == value) { return; }
			    workRequestEnabled = value;
			    OnPropertyChanged();
		    }
	    }

        public IImageManager ImageManager { get; }
        public IFile File { get; }
        public IMedia Media { get; }

        public IPermissionChecker PermissionChecker {
		    get => permissionChecker;
		    set {
		        if (Equals(permissionChecker, value)) { return; }
		        permissionChecker = value;
                OnPropertyChanged();
		    }
		}

	    public Settings CurrentSettings { get; }

	    /// <summary>
	    /// Explicit IUploadsChecksheets members give the upload extensions this page's repository,
	    /// database and image manager.
	    /// </summary>
	    IDataRepository IUploadsChecksheets.Repository => Repository;
	    ISQLiteInstance IUploadsChecksheets.SQL => base.SQL;
        IImageManager IUploadsChecksheets.ImageManager => ImageManager;
        public bool InstructionsAboveIndicatorList {
		    get => instructionsAboveIndicatorList;
		    set {
		        if (instructionsAboveIndicatorList == value) { return; }
		        instructionsAboveIndicatorList = value;
                OnPropertyChanged();
		    }
		}

		public HtmlWebViewSource HtmlWeb {
			get => htmlWeb;
			set {
				if (Equals(htmlWeb, value)) { return; }
				htmlWeb = value;
				OnPropertyChanged();
			}
		}
	}
}
