/*
 * Provides the abstract base for pages that mark readings on a checksheet as unavailable.
 * Initialize stores the checksheet and builds a distinct list of its parent assets. The user
 * chooses a scope through AppliesTo. With saveData true, the exit command picks the readings that
 * scope covers, lets the subclass filter them through ApplyAdditionalWhereClauses, and calls the
 * abstract ApplyToReading on each one. It then saves the checksheet and pops the page. Reading and
 * IndicatorName are always derived from the checksheet's SelectedReading.
 */
using Gallenex.Mobile.Core;
using Gallenex.Mobile.Core.Collections;
using Gallenex.Mobile.Core.Extensions;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Inspections.Extensions;
using Gallenex.Mobile.Inspections.Model;
using Gallenex.Mobile.Inspections.Services;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Gallenex.Mobile.Inspections.PageModels
{
    /// <summary>
    /// The init data is the CheckSheet being edited. The return data is untyped.
    /// </summary>
    public abstract class BaseMarkAvailabilityPageModel : BaseInspectionsPageModel<CheckSheet, object>
    {
        CheckSheet _checkSheet;
        public CheckSheet CheckSheet
        {
            get => _checkSheet;
            set
            {
                if (Equals(_checkSheet, value))
                    return;

                _checkSheet = value;
                // Reading and IndicatorName depend on the checksheet, so their change
                // notifications are raised along with CheckSheet's.
                OnPropertyChanged(nameof(Reading));
                OnPropertyChanged(nameof(IndicatorName));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True only for the AllSelectedAssets scope. The AppliesTo setter raises this property's
        /// change notification.
        /// </summary>
        public bool SelectAssets => AppliesTo.AppliesTo == IndicatorReading.UnavailableAppliesTo.AllSelectedAssets;

        ObservableRangeCollection<Asset> _assets = new ObservableRangeCollection<Asset>();
        public ObservableRangeCollection<Asset> Assets
        {
            get => _assets;
            set
            {
                if (Equals(_assets, value))
                    return;

                _assets = value;
                OnPropertyChanged();
            }
        }

        public IServerFlags ServerFlags { get; }
        public Settings CurrentSettings { get; }

        UnavailableAppliesToListItem _appliesTo;
        public UnavailableAppliesToListItem AppliesTo
        {
            get => _appliesTo;
            set
            {
                if (Equals(_appliesTo, value))
                    return;

                _appliesTo = value;
                OnPropertyChanged(nameof(SelectAssets));
                OnPropertyChanged();
            }
        }

        
        AssetOperatingCondition _operatingCondition;
        public AssetOperatingCondition OperatingCondition
        {
            get => _operatingCondition;
            set
            {
                if (Equals(_operatingCondition, value))
                    return;

                _operatingCondition = value;
                OnPropertyChanged();
            }
        }

        public IndicatorReading Reading => _checkSheet?.SelectedReading;

        public string IndicatorName => _checkSheet?.SelectedReading?.IndicatorToRead?.IndicatorName;

        public IAsyncCommand ExitCommand { get; }

        public IImageManager ImageManager { get; }
        public IFile File { get; }

        protected BaseMarkAvailabilityPageModel(ILoginProvider loginProvider, ISQLiteInstance db, IEventTrace trace, IUsageTimer usageTimer,
            IPlatform platform, IUserSettings userSettings, IIOC ioc, Settings currentSettings, IServerFlags serverFlags,
            IImageManager imageManager, IFile file) : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc)
        {
            ServerFlags = serverFlags;
            CurrentSettings = currentSettings;
            ImageManager = imageManager;
            File = file;
            // Defaults to the first scope in AppliesToList, or null if that list is empty.
            AppliesTo = UnavailableAppliesToListItem.AppliesToList.FirstOrDefault();

            // The bool argument chooses between applying and saving the changes, or just leaving
            // the page.
            ExitCommand = AddCommand<bool>(async (saveData) => await Exit(saveData), nameof(ExitCommand));
        }

        public override void Initialize(CheckSheet initData)
        {
            base.Initialize(initData);

            // Set through the property so that the Reading and IndicatorName notifications fire.
            CheckSheet = initData;

            if (CheckSheet != null)
            {
                // Keeps the first reading for each parent asset UniversalID. For example, readings
                // on assets A, A, B produce [A, B]. Every reading must have IndicatorToRead and
                // ParentAsset set.
                var assets = CheckSheet.Readings.DistinctBy(x => x.IndicatorToRead.ParentAsset.UniversalID) // Select readings into new collection, get distinct parentAssets
                    .Select(y => y.IndicatorToRead.ParentAsset) // Pull the asset out of each reading in a new collection.
                    .ToList();

                // Replaces the collection instance, which raises Assets' change notification.
                Assets = new ObservableRangeCollection<Asset>(assets);
            }
        }

        /// <summary>
        /// Apply changes
        /// </summary>
        /// <returns></returns>
        async Task Exit(bool saveData)
        {
            // When saveData is false, nothing is applied or saved and the page is simply popped.
            if (saveData)
            {
                IEnumerable<IndicatorReading> readings = null;

                switch (AppliesTo.AppliesTo)
                {
                    // Matches readings by parent asset UniversalID through null-conditional
                    // access. A reading with a missing asset matches only when the selected
                    // reading's asset ID is also null.
                    case IndicatorReading.UnavailableAppliesTo.AllIndicatorsForThisAsset:
                        // Compares ParentAsset by UniversalID, as the selected-assets case does.
                        readings = CheckSheet?
                            .Readings.Where(reading => reading?.IndicatorToRead?.ParentAsset?.UniversalID == Reading?.IndicatorToRead?.ParentAsset?.UniversalID);

                        Trace.TrackEvent<BaseMarkAvailabilityPageModel>("Asset availability changed for all indicators on this asset");
                        
                        break;
                    case IndicatorReading.UnavailableAppliesTo.AllIndicatorsOnThisChecksheet:
                        // Takes every reading on the checksheet, unfiltered.
                        readings = CheckSheet?.Readings;

                        Trace.TrackEvent<BaseMarkAvailabilityPageModel>("Asset availability changed for all indicators on this checksheet");
                        
                        break;
                    case IndicatorReading.UnavailableAppliesTo.ThisIndicatorOnly:
                        // Matches by reading UniversalID, so it selects the currently selected
                        // reading.
                        readings = CheckSheet?
                            .Readings.Where(reading => reading.UniversalID == Reading.UniversalID);

                        Trace.TrackEvent<BaseMarkAvailabilityPageModel>("Asset availability changed for this indicator");
                        
                        break;
                    case IndicatorReading.UnavailableAppliesTo.AllSelectedAssets:
                        // Iterates over a snapshot of Assets. Each asset's MarkedUnavailable flag
                        // is copied onto the ParentAsset of every reading that shares its
                        // UniversalID.
                        foreach (var asset in Assets.ToList())
                        {
                            CheckSheet?
                                .Readings.Where(reading => reading.IndicatorToRead.ParentAsset.UniversalID == asset.UniversalID)
                                .Select(x => x.IndicatorToRead.ParentAsset)
                                .ForEach(x =>
                                {
                                    x.MarkedUnavailable = asset.MarkedUnavailable;
                                });
                        }

                        // After the flags are copied, only readings whose parent asset is now
                        // marked unavailable are chosen. Assets left available contribute no
                        // readings.
                        readings = CheckSheet
                            ?.Readings.Where(reading => reading.IndicatorToRead.ParentAsset.MarkedUnavailable == true);

                        Trace.TrackEvent<BaseMarkAvailabilityPageModel>("Asset availability changed for all selected assets");
                        
                        break;
                }

                // A subclass hook that can narrow the chosen readings. The default returns them
                // unchanged.
                readings = ApplyAdditionalWhereClauses(readings);

                // Changes are made to the in-memory readings first. The following save then
                // persists the whole checksheet with the current employee and the photo size
                // limit.
                readings.ForEach(reading => ApplyToReading(reading));

                // save checksheet
                await SQL.SaveCheckSheetAsync(ServerFlags.SupportsChecksheetDownload, ServerFlags.AutoAssignChecksheetLoggedinUser, CheckSheet, CurrentSettings?.CurrentEmployee, ImageManager, UserSettings?.MaximumPhotoSize, File, Trace);
            }

            // Runs whether or not data was saved.
            await PopPageModel();
        }

        protected virtual IEnumerable<IndicatorReading> ApplyAdditionalWhereClauses(IEnumerable<IndicatorReading> readings)
        {
            return readings;
        }

        /// <summary>
        /// Subclasses define the change made to each chosen reading. It is called once per reading
        /// after filtering.
        /// </summary>
        protected abstract void ApplyToReading(IndicatorReading reading);
    }
}
