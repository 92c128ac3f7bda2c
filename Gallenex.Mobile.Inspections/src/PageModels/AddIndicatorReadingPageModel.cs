/*
 * Lets the user add one new indicator reading to a check sheet. Initialize stores the check sheet
 * and hides the indicator and reading sections. On appearing, the page takes the site of the first
 * reading that has one, then lists that site's assets from the persistent tables. Picking an asset
 * fills the indicator list, and picking an indicator builds an unsaved reading with a child
 * IndicatorReadingPageModel to edit it. OkAsync adds that reading to the check sheet with the next
 * sequence number, saves the check sheet and pops back, refreshing the checksheet page's readings.
 */
using Gallenex.Mobile.Core.Collections;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Inspections.Collections;
using Gallenex.Mobile.Inspections.Extensions;
using Gallenex.Mobile.Inspections.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Gallenex.Mobile.Inspections.PageModels
{
	public class AddIndicatorReadingPageModel : BaseInspectionsPageModel<CheckSheet, bool>
	{
		#region Properties

		private CheckSheet _checkSheet;

		public CheckSheet CheckSheet
		{
			get => _checkSheet;
			set
			{
				if (object.Equals(_checkSheet, value))
					return;

				_checkSheet = value;
				OnPropertyChanged(nameof(CheckSheet));
			}
		}

		private Asset _selectedAsset;

		public Asset SelectedAsset
		{
			get => _selectedAsset;
			set
			{
				if (object.Equals(_selectedAsset, value))
					return;

				_selectedAsset = value;
				OnPropertyChanged(nameof(SelectedAsset));

				// Runs only when the asset really changes, after the change notification, so the
				// indicator list is rebuilt once for each new pick.
				SelectedAssetChanged();
			}
		}

		public ObservableRangeCollection<Asset> Assets { get; } = new ObservableRangeCollection<Asset>();

		/// <summary>
		/// Starts as an empty list, so picking an asset before ViewIsAppearingAsync has loaded
		/// indicators just gives an empty Indicators list.
		/// </summary>
		private List<Indicator> _totalIndicators = new List<Indicator>();

		public List<Indicator> TotalIndicators
		{
			get => _totalIndicators;
			set
			{
				if (object.Equals(_totalIndicators, value))
					return;

				_totalIndicators = value;
				OnPropertyChanged(nameof(TotalIndicators));
			}
		}

		public ObservableRangeCollection<Indicator> Indicators { get; } = new ObservableRangeCollection<Indicator>();

		private Indicator _selectedIndicator;

		public Indicator SelectedIndicator
		{
			get => _selectedIndicator;
			set
			{
				if (object.Equals(_selectedIndicator, value))
					return;

				_selectedIndicator = value;
				OnPropertyChanged(nameof(SelectedIndicator));

				// SelectedAssetChanged sets this to null, which also runs SelectedIndicatorChanged
				// and hides the reading section of the previous pick.
				SelectedIndicatorChanged();
			}
		}

		private bool _viewIndicator = false;

		public bool ViewIndicator
		{
			get => _viewIndicator;
			set
			{
				if (_viewIndicator == value)
					return;

				_viewIndicator = value;
				OnPropertyChanged(nameof(ViewIndicator));
			}
		}

		private IndicatorReading _indicatorReading;

		public IndicatorReading IndicatorReading
		{
			get => _indicatorReading;
			set
			{
				if (object.Equals(_indicatorReading, value))
					return;

				_indicatorReading = value;
				OnPropertyChanged(nameof(IndicatorReading));
			}
		}

		private bool _viewIndicatorReading = false;

		public bool ViewIndicatorReading
		{
			get => _viewIndicatorReading;
			set
			{
				if (_viewIndicatorReading == value)
					return;

				_viewIndicatorReading = value;
				OnPropertyChanged(nameof(ViewIndicatorReading));
			}
		}

		/// <summary>
		/// Child page model that edits the new reading; OkAsync reads its Item and ReadingEntered
		/// to decide whether the reading can be added.
		/// </summary>
		private IndicatorReadingPageModel _indicatorReadingPM;

		public IndicatorReadingPageModel IndicatorReadingPM
		{
			get => _indicatorReadingPM;
			set
			{
				if (object.Equals(_indicatorReadingPM, value))
					return;

				_indicatorReadingPM = value;
				OnPropertyChanged(nameof(IndicatorReadingPM));
			}
		}

		public IAsyncCommand OkCommand { get; }

		public IAsyncCommand CancelCommand { get; }

		private IServerFlags _serverFlags;

		public IServerFlags ServerFlags
		{
			get => _serverFlags;
			set
			{
				if (object.Equals(_serverFlags, value))
					return;

				_serverFlags = value;
				OnPropertyChanged(nameof(ServerFlags));
			}
		}

		private IMedia _media;

		public IMedia Media
		{
			get => _media;
			set
			{
				if (object.Equals(_media, value))
					return;

				_media = value;
				OnPropertyChanged(nameof(Media));
			}
		}

		private IPermissionChecker _permissions;

		public IPermissionChecker Permissions
		{
			get => _permissions;
			set
			{
				if (object.Equals(_permissions, value))
					return;

				_permissions = value;
				OnPropertyChanged(nameof(Permissions));
			}
		}

		private Settings _currentSettings;

		public Settings CurrentSettings
		{
			get => _currentSettings;
			set
			{
				if (object.Equals(_currentSettings, value))
					return;

				_currentSettings = value;
				OnPropertyChanged(nameof(CurrentSettings));
			}
		}

		private IImageManager _imageManager;

		public IImageManager ImageManager
		{
			get => _imageManager;
			set
			{
				if (object.Equals(_imageManager, value))
					return;

				_imageManager = value;
				OnPropertyChanged(nameof(ImageManager));
			}
		}

		private IFile _file;

		public IFile File
		{
			get => _file;
			set
			{
				if (object.Equals(_file, value))
					return;

				_file = value;
				OnPropertyChanged(nameof(File));
			}
		}

		#endregion

		#region Constructors

		public AddIndicatorReadingPageModel(
			ILoginProvider loginProvider,
			ISQLiteInstance db,
			IEventTrace trace,
			IUsageTimer usageTimer,
			IPlatform platform,
			IUserSettings userSettings,
			IIOC ioc,
			IServerFlags serverFlags,
			IMedia media,
			IPermissionChecker permissionChecker,
			Settings currentSettings,
			IImageManager imageManager,
			IFile file
			)
			: base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc)
		{
			Title = Resources.AddIndicatorReading;

			ServerFlags = serverFlags;

			Media = media;

			Permissions = permissionChecker;

			CurrentSettings = currentSettings;

			ImageManager = imageManager;

			File = file;

			// Both commands are made through AddCommand from the base class rather than built
			// directly.
			OkCommand = AddCommand(OkAsync);
			CancelCommand = AddCommand(CancelAsync);
		}

		#endregion

		#region Methods

		public override void Initialize(CheckSheet initData)
		{
			base.Initialize(initData);

			// Only the visibility flags are reset here; Assets and the current selections are left
			// as they are.
			ViewIndicator = false;

			ViewIndicatorReading = false;

			CheckSheet = initData;
		}

		public override async Task ViewIsAppearingAsync()
		{
			await base.ViewIsAppearingAsync();

			if (CheckSheet != null)
			{
				await WrapInIsBusy(async () =>
				{
					// The null-conditional chain skips readings with no indicator, asset or site.
					// If no reading yields a site, only an error is shown and Assets stays empty.
					var site = CheckSheet.Readings.Select(x => x?.IndicatorToRead?.ParentAsset?.Site).FirstOrDefault(y => y != null);

					if (site == null)
					{
						ErrorMessage = Resources.AddIndicatorReadingNoSite;
					}
					else
					{
						IList<Asset> assets = await SQL.GetPersistentTable<Asset>();
						IList<Indicator> indicators = await SQL.GetPersistentTable<Indicator>();

						// The != true test keeps every indicator whose
						// HasMultipleMeasurementPoints is not true.
						TotalIndicators = indicators.Where(x => x.HasMultipleMeasurementPoints != true).ToList();

						// An asset is listed only if it is on the same site (matched by
						// UniversalID) and has at least one indicator that passes the same filter,
						// so no listed asset leads to an empty indicator list.
						var siteAssets = assets.Where(x => x?.Site?.UniversalID == site.UniversalID && x.Indicators.Any(y => y.HasMultipleMeasurementPoints != true)).OrderBy(x => x.NumberAndTitle).ToList();

						// Assets is filled on the first appearance only, so a later appearance
						// keeps the list and the picked asset instead of listing each asset again.
						if (Assets.Count == 0)
							Assets.AddRange(siteAssets);
					}
				});
			}
		}

		public async Task OkAsync()
		{
			// With the server flag off, Ok does nothing: it shows no message, saves nothing and
			// does not pop.
			if (ServerFlags.SupportAddIndicatorReading)
			{
				// The == true test also covers a missing child page model or item, which count as
				// no reading entered.
				if (SelectedAsset != null && SelectedIndicator != null && (IndicatorReadingPM?.Item?.ReadingEntered == true))
				{
					ErrorMessage = null;

					var previousReading = CheckSheet.Readings.OrderByDescending(x => x.Sequence).FirstOrDefault();

					// The new sequence is one more than the highest existing sequence, or 0 when
					// the check sheet has no readings. For example, existing sequences 0, 1 and 4
					// give 5.
					IndicatorReadingPM.Item.Sequence = previousReading?.Sequence + 1 ?? 0;
					CheckSheet.Readings.Add(IndicatorReadingPM.Item);

					// The reading is already in CheckSheet.Readings at this point, so the
					// refreshed list on the checksheet page includes it.
					if (PreviousPageModel is ChecksheetPageModel checksheetPM)
						checksheetPM.UpdateReadingsToShow();

					CheckSheet.SelectedReading = IndicatorReadingPM.Item;
					// The new reading is marked as changed before the check sheet is saved.
					CheckSheet.SelectedReading.IsChanged = true;

					await SQL.SaveCheckSheetAsync(ServerFlags.SupportsChecksheetDownload, ServerFlags.AutoAssignChecksheetLoggedinUser, CheckSheet, CurrentSettings?.CurrentEmployee, ImageManager, UserSettings?.MaximumPhotoSize, File, Trace);

					// When this page was opened from an indicator detail page, the checksheet page
					// behind that page is refreshed and the pop is made through the detail page
					// model.
					if (PreviousPageModel is IndicatorDetailPageModel indicatorDetailPM)
					{
						if (indicatorDetailPM.PreviousPageModel is ChecksheetPageModel checksheetPM2)
							checksheetPM2.UpdateReadingsToShow();

						await indicatorDetailPM.PopPageModel(false, true);
					}
					else
						await PopPageModel(false, true);
				}
				else
				{
					// Any one of asset, indicator or entered reading being missing gives this
					// error, and the page stays open.
					ErrorMessage = Resources.AddIndicatorReadingMissingFieldError;
				}
			}
		}

		public async Task CancelAsync()
		{
			// Nothing has been added to the check sheet yet, so popping the page throws away any
			// reading in progress.
			await PopPageModel(false, true);
		}

		private void SelectedAssetChanged()
		{
			// Clearing the indicator first hides and drops the reading of the previous indicator
			// before the new list is shown.
			SelectedIndicator = null;

			IndicatorReading = null;

			ViewIndicator = true;

			ViewIndicatorReading = false;

			// Indicators are matched to the asset by UniversalID and sorted by IndicatorName.
			List<Indicator> indicators = TotalIndicators?.Where(x => x.ParentAsset?.UniversalID == SelectedAsset?.UniversalID).OrderBy(x => x.IndicatorName).ToList();

			Indicators.ReplaceAll(indicators);
		}

		private void SelectedIndicatorChanged()
		{
			ViewIndicatorReading = false;

			// The old child page model is dropped before a new one is built, so it is never paired
			// with the newly picked indicator.
			IndicatorReadingPM = null;

			if (SelectedIndicator != null)
			{
				// SetupIndicatorReading also sets IndicatorReadingPM as a side effect.
				IndicatorReading = SetupIndicatorReading();

				ViewIndicatorReading = true;
			}
		}

		/// <summary>
		/// Builds a new reading with a fresh UniversalID, linked to the check sheet and the picked
		/// indicator, and copies the check sheet's standard task and work order task links when
		/// they are set. The reading is not added to CheckSheet.Readings until OkAsync.
		/// </summary>
		public IndicatorReading SetupIndicatorReading()
		{
			var indicatorReading = new IndicatorReading
			{
				DataEntryAllowed = true,

				CollectedOnChecksheet = CheckSheet,

				IndicatorToRead = SelectedIndicator,

				Loading = false,

				UniversalID = Guid.NewGuid(),

				IsNew = true,
			};

			if (CheckSheet.CreatedFromStandardTask != null)
			{
				indicatorReading.CreatedFromStandardTask = CheckSheet.CreatedFromStandardTask;
			}

			if (CheckSheet.CreatedFromWorkOrderTask != null)
			{
				indicatorReading.CreatedFromWorkOrderTask = CheckSheet.CreatedFromWorkOrderTask;
			}

			var info = new IndicatorReadingInformation(indicatorReading, CheckSheet, null, null);

			// The child page model gets the same services as this page, so the reading is edited
			// with the same database, media and file handling.
			IndicatorReadingPM = new IndicatorReadingPageModel(LoginProvider, SQL, Trace, UsageTimer, Platform, UserSettings, ServerFlags, IOC, Media, Permissions, null, null, ImageManager, File, CurrentSettings);

			IndicatorReadingPM.Initialize(info);

			IndicatorReadingPM.IsSelected = true;

			return indicatorReading;
		}

		#endregion
	}
}
