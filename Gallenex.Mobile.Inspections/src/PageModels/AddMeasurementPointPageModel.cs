/*
 * Lets the user add one or more new measurement point readings to an indicator reading and save
 * them into its check sheet. Initialize keeps the indicator reading page model it is given and
 * seeds one blank reading. Each further add appends to MPRList and rebuilds the bound
 * MeasurementPointReadings collection from it. Saving checks the names, renumbers the new readings
 * after the existing ones, attaches each one to the indicator reading's item and page list, saves
 * the check sheet and pops the page. Exiting pops without writing anything back, and popping or
 * disposing clears both lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Collections;
using Gallenex.Mobile.Core.Extensions;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Inspections.Extensions;
using Gallenex.Mobile.Inspections.Model;
using FreshMvvm;

namespace Gallenex.Mobile.Inspections.PageModels
{
    public class AddMeasurementPointPageModel : BaseInspectionsPageModel<BaseIndicatorReadingPageModel, object>
    {
        #region CommandProperties
        public IAsyncCommand ExitMeasurementPointCommand { get; }
        public IAsyncCommand SaveAndExitMeasurementPointCommand { get; }
        public IAsyncCommand AddAdditionalMeasurementPointsCommand { get; }
        #endregion

        #region Observed Properties

        /// <summary>
        /// The indicator reading page passed to Initialize; the save writes new readings into its
        /// Item and its MeasurementPointReadings page list.
        /// </summary>
        private BaseIndicatorReadingPageModel indicatorReadingPageModel;
        public BaseIndicatorReadingPageModel IndicatorReadingPageModel
        {
            get { return indicatorReadingPageModel; }
            set
            {
                if (Equals(indicatorReadingPageModel, value)) return;
                indicatorReadingPageModel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Backing list of every reading added on this page; the view binds to
        /// MeasurementPointReadings, which is rebuilt from this list after each add.
        /// </summary>
        private List<MeasurementPointReading> mprList = new List<MeasurementPointReading>();

        public List<MeasurementPointReading> MPRList
        {
            get { return mprList; }
            set
            {
                if (Equals(mprList, value)) return;
                mprList = value;
                OnPropertyChanged();
            }
        }

        private ObservableRangeCollection<MeasurementPointReading> measurementPointReadings =
            new ObservableRangeCollection<MeasurementPointReading>();

        public ObservableRangeCollection<MeasurementPointReading> MeasurementPointReadings
        {
            get { return measurementPointReadings; }
            set
            {
                if (Equals(measurementPointReadings, value)) return;
                measurementPointReadings = value;
                OnPropertyChanged();
            }
        }

        private IMedia media;
        
        public IMedia Media
        {
            get { return media; }
            set
            {
                if (Equals(media, value)) return;
                media = value;
                OnPropertyChanged();
            }
        }
        private IPermissionChecker permissions;

        public IPermissionChecker Permissions
        {
            get { return permissions; }
            set
            {
                if (Equals(permissions, value)) return;
                permissions = value;
                OnPropertyChanged();
            }
        }

        public IServerFlags ServerFlags { get; }
        
        public Model.Settings CurrentSettings { get; }

        public IImageManager ImageManager { get; }
        #endregion

        /// <summary>
        /// Fixed offset of 1 added to the selected reading's point count to give new blank readings
        /// a provisional Sequence.
        /// </summary>
        private readonly int _sequenceCounter = 1;

        public IFile File { get; }
        
        public AddMeasurementPointPageModel(ILoginProvider loginProvider, ISQLiteInstance db, IEventTrace trace,
            IUsageTimer usageTimer, IPlatform platform, IUserSettings userSettings, IServerFlags serverFlags,
            IIOC ioc, IMedia media, IPermissionChecker permissions, Model.Settings currentSettings, IImageManager imageManager, IFile file)
            : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc)
        {
            Media = media;
            Permissions = permissions;
            ServerFlags = serverFlags;
            CurrentSettings = currentSettings;
            ImageManager = imageManager;
            File = file;

            // Each command is registered under its property name through the base AddCommand.
            ExitMeasurementPointCommand = AddCommand(ExitMeasurementPoint, nameof(ExitMeasurementPointCommand));
            SaveAndExitMeasurementPointCommand = AddCommand(SaveAndExitMeasurementPoint, nameof(SaveAndExitMeasurementPointCommand));
            AddAdditionalMeasurementPointsCommand = AddCommand(AddAdditionalMeasurementPoints, nameof(AddAdditionalMeasurementPointsCommand));
        }

        protected Task ExitMeasurementPoint()
        {
            // Nothing added here has been attached to the indicator reading yet, so popping
            // discards the new rows.
            return PopPageModel();      
        }

        protected async Task SaveAndExitMeasurementPoint()
        {
            // Duplicates are checked before empty names, so two readings left with the same blank
            // name raise the duplicate alert rather than the empty-name one.
            if (MeasurementPointReadings.DistinctBy(x=>x.MeasurementPointName).Count() != MeasurementPointReadings.Count)
            {
                Trace.TrackEvent<AddMeasurementPointPageModel>("Cannot add two measurement point readings of the same name");
                await DisplayAlert(Resources.AddMeasurementPointTitle, Resources.AddMeasurementPointDuplicate, Resources.AddMeasurementPointOk);
                return;
            }
            
            // Names are compared with ordinary string equality against the selected reading's
            // points, so a difference in case is not a clash. A reading with no point list has
            // nothing to clash with.
            if (IndicatorReadingPageModel.CurrentCheckSheet.SelectedReading.MeasurementPointReadings?.Any(x=> MeasurementPointReadings.Any(y=> x.MeasurementPointName == y.MeasurementPointName)) == true)
            {
                Trace.TrackEvent<AddMeasurementPointPageModel>("Cannot add measurement point with the same name as an existing measurement point");
                await DisplayAlert(Resources.AddMeasurementPointTitle, Resources.AddMeasurementPointExisting, Resources.AddMeasurementPointOk);
                return;
            }
            
            // Any single reading with a null or empty name blocks the whole save.
            if (MeasurementPointReadings.Any(x=> string.IsNullOrEmpty(x.MeasurementPointName)))
            {
                Trace.TrackEvent<AddMeasurementPointPageModel>("Cannot add measurement point with empty name");
                await DisplayAlert(Resources.AddMeasurementPointTitle, Resources.AddMeasurementPointEmpty, Resources.AddMeasurementPointOk);
                return;
            }
            
            // Numbering continues after the indicator reading's existing page list: if the highest
            // ReliableSequence there is 4, the new readings get 5, 6 and so on. When that list is
            // null, the lifted + 1 stays null and ?? starts at 0.
            var reliableSequence =
                IndicatorReadingPageModel?.MeasurementPointReadings?.Max(m => m.ReliableSequence) + 1 ?? 0;
            // Sequence is derived the same way but separately, from the page models' Sequence
            // values, so the two numbers can differ.
            var sequence = IndicatorReadingPageModel?.MeasurementPointReadings?.Max(m => m.Sequence) + 1 ?? 0;
            // The new readings all carry the same provisional Sequence, and OrderBy is stable, so
            // they are renumbered in the order they were added.
            foreach (var mpr in MeasurementPointReadings.OrderBy(x => x.Sequence))
            {
                mpr.Sequence = sequence;
                IndicatorReadingPageModel.Item.IsChanged = true;
                (IndicatorReadingPageModel.Item.MeasurementPointReadings ??= new List<MeasurementPointReading>()).Add(mpr);
                
                // The wrapper page model shares mpr and takes the parent's unit of measure;
                // ReliableSequence is set only on the wrapper, not on mpr.
                IndicatorReadingPageModel.MeasurementPointReadings.Add(new MeasurementPointReadingPageModel(LoginProvider, SQL, Trace, UsageTimer, Platform, UserSettings, ServerFlags, IOC, Media, Permissions, mpr, IndicatorReadingPageModel, CoreMethods, ImageManager, File, CurrentSettings)
                {
                    ReliableSequence = reliableSequence,
                    UnitOfMeasure = IndicatorReadingPageModel.UnitOfMeasure,
                });
                
                reliableSequence++;
                sequence++;
            }

            // The check sheet is saved only after every new reading has been attached to both the
            // item and the page list, and the page pops only once that save has finished.
            IndicatorReadingPageModel.RefreshMMPToShow();
            await SQL.SaveCheckSheetAsync(ServerFlags.SupportsChecksheetDownload,
                ServerFlags.AutoAssignChecksheetLoggedinUser,
                IndicatorReadingPageModel.CurrentCheckSheet, CurrentSettings?.CurrentEmployee, ImageManager,
                UserSettings?.MaximumPhotoSize, File, Trace);
            await PopPageModel();
        }


        public void AddAdditionalMeasurementPoints()
        {
            // The provisional Sequence is the selected reading's point count plus 1: with 3
            // existing points, every blank reading added here gets 4. The save overwrites it, and
            // the reading is linked to the item without yet being added to the item's list.
            MPRList.Add(new MeasurementPointReading()
            {
                Sequence = IndicatorReadingPageModel.CurrentCheckSheet.SelectedReading.MeasurementPointReadings !=
                           null
                    ? IndicatorReadingPageModel.CurrentCheckSheet.SelectedReading.MeasurementPointReadings.Count + _sequenceCounter
                    : _sequenceCounter,
                IndicatorReading = IndicatorReadingPageModel.Item,
                UOMIdentifier = IndicatorReadingPageModel.Item.UOMIdentifier,
                Mandatory = false,
                Loading = false,
                UniversalID = System.Guid.NewGuid(),
                IsNew = true,
                IsChanged = true
            });
            // Setting null first raises a separate change notification before the rebuilt
            // collection, which holds every entry of MPRList, is assigned.
            MeasurementPointReadings = null;

            MeasurementPointReadings =
                new ObservableRangeCollection<MeasurementPointReading>(
                    MPRList);

        }

        public override void Initialize(BaseIndicatorReadingPageModel initData)
        {
            base.Initialize(initData);
           
            // With no init data, IndicatorReadingPageModel stays unset and no blank row is seeded.
            if (initData == null)
            {
                return;
            }

            IndicatorReadingPageModel = initData;
            // Seeds the first blank reading, so the page opens with one row to fill in.
            AddAdditionalMeasurementPoints();
        }

        public override void OnPageWasPopped(object sender, System.EventArgs e)
        {
            base.OnPageWasPopped(sender, e);
            // Both lists are dropped once the page leaves the navigation stack.
            MeasurementPointReadings = null;
            MPRList = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose clears the same two lists as popping, then defers to the base.
                Trace.TrackEvent<AddMeasurementPointPageModel>($"Disposing");

                MeasurementPointReadings = null;
                MPRList = null;
            }
            base.Dispose(disposing);
        }
    }
}
