/*
 * Uploads the checksheets behind the activities the user selected. OnOk walks the selected items
 * in order and for each one loads its task, skips it if too few readings are complete, then loads
 * or builds the checksheet. It then runs EnsureIndicatorsValid and posts the checksheet while a
 * progress popup is shown. EnsureIndicatorsValid runs four checks in a fixed order. The first one
 * that fails reopens the checksheet on the offending reading, and OnOk then stops at once. SQL and
 * ImageManager are exposed through IUploadsChecksheets for the upload and progress code that
 * receives this page model.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Collections;
using Gallenex.Mobile.Core.Extensions;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.PageModels;
using Gallenex.Mobile.Core.Services;
using Gallenex.Mobile.Inspections.Collections;
using Gallenex.Mobile.Inspections.Interfaces;
using Gallenex.Mobile.Inspections.Model;
using Gallenex.Mobile.Inspections.Services;
using Gallenex.Mobile.Inspections.Templates;
using FreshMvvm;
using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.PageModels
{
    public class SelectActivitiesPageModel : Core.PageModels.SelectActivitiesPageModel<DataCollectionSet, SelectActivitiesItemTemplate>, IUploadsChecksheets
    {
        private ProgressPageModel _progressModel;
        public IFile File { get; }
        public IImageManager ImageManager { get; }
        public IDataRepository Repository { get; }
        public Settings CurrentSettings { get; }
        public IServerFlags ServerFlags { get; }
        /// <summary>
        /// Raises a property change only when a different instance is assigned, so setting the same
        /// model again does not notify bindings.
        /// </summary>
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
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Explicit implementation that hands the base class's SQL instance to callers that only
        /// see IUploadsChecksheets.
        /// </summary>
        ISQLiteInstance IUploadsChecksheets.SQL => SQL;

        IImageManager IUploadsChecksheets.ImageManager => ImageManager;

        public SelectActivitiesPageModel(
            ILoginProvider loginProvider,
            ISQLiteInstance db,
            IEventTrace trace,
            IUsageTimer usageTimer,
            IPlatform platform,
            IUserSettings userSettings,
            IServerFlags serverFlags,
            IIOC ioc,
            IDataRepository repository,
            IConnection connectivity,
            IFile file,
            Settings currentSettings,
            IImageManager imageManager) : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc, connectivity)
        {
            Title = Resources.UploadChecksheetsTitle;
            File = file;
            Repository = repository;
            CurrentSettings = currentSettings;
            ServerFlags = serverFlags;
            ImageManager = imageManager;
        }

        protected override async Task<bool> OnOk()
        {
            // Uploading needs the server, so with no connection nothing is attempted and the page
            // stays open.
            if (!Connectivity.IsConnected)
            {
                await DisplayAlert(Resources.UploadChecksheetTitle, Resources.UploadChecksheetNoConnection, Resources.UploadChecksheetOk);
                return false;
            }

            var allUploaded = true;
            var minimumPercentageNotMet = false;
            // Counted once before the loop, so the progress total and the success message both use
            // the number selected when Ok was pressed.
            var totalCount = ItemsToSelect.Count(item => item.Selected);
            var checkSheetNumber = 0;
            foreach (var item in ItemsToSelect.Where(item => item.Selected))
            {
                TaskBase task = null;
                try
                {
                    task = await ChecksheetPageModel.GetData(item.Item, CurrentMobileComputer, SQL, Repository, CurrentSettings, UserSettings, ServerFlags, DateTime.UtcNow, TimeSpan.FromDays(365), Connectivity, Trace, File);
                }
                catch (NotSupportedException)
                {
                    // After this error the task stays null, so the null check below marks the run
                    // as failed and moves on to the next item.
                    ErrorMessage = Resources.InvalidSourceTypeDocument;
                }

                // An item without a task is not uploaded, so the run is not reported as a success.
                if (task == null)
                {
                    allUploaded = false;
                    continue;
                }

                // Only a StandardTask carries a minimum. For any other task this is null, and the
                // comparison below with a null minimum is false, so such items pass the check.
                var minimumPercentageOfReadings = (task as StandardTask)?.MinimumPercentageOfReadings;
                // A null PercentComplete always counts as below the minimum. For example, 80
                // against a minimum of 90 skips the item and later raises the single summary
                // alert.
                if ((item?.Item?.PercentComplete == null) ||
                    (item.Item.PercentComplete < minimumPercentageOfReadings))
                {
                    minimumPercentageNotMet = true;
                    continue;
                }

                var checkSheet = await SQL.GetResultWithChildren<CheckSheet>(item.Item.ChecksheetId);
                // When no stored checksheet exists, one is built from the task. The third argument
                // is true whenever EnforceRouteCompliance is false or unset.
                if (checkSheet == null)
                {
                    if (task == null)
                    {
                        checkSheet = null;
                    }
                    else
                    {
                        // The lambda turns a measurement point index into its default display name
                        // using the current culture.
                        checkSheet = await task.CreateChecksheetAsync(item.Item, CurrentSettings, CurrentSettings.EnforceRouteCompliance != true, ServerFlags.SupportsMultipleMeasurementPoints, i => string.Format(CultureInfo.CurrentCulture, Resources.DefaultMeasurementPointNameFormat, i));
                        checkSheet.StopLoading();
                    }
                }

                // Runs for every item, so the employee record is written before each checksheet is
                // posted.
                if (CurrentSettings?.CurrentEmployee != null)
                {
                    await SQL.InsertOrReplaceWithReferencesOne(CurrentSettings.CurrentEmployee);
                }

                // A failed check has already navigated to the offending reading, so the whole run
                // stops here. Earlier items that were uploaded stay deselected, and later items
                // are left untouched.
                if (!await EnsureIndicatorsValid(checkSheet, item.Item))
                {
                    return false;
                }

                // Counts only items that reach the upload stage. Skipped items do not advance the
                // progress number.
                checkSheetNumber++;
                await PushPopupPageModel<ProgressPageModel, IUploadsChecksheets>(this, true);
                ChildPageModel = null;
                ProgressModel.NumberOfChecksheets = totalCount;
                ProgressModel.UploadedChecksheets = checkSheetNumber;
                // Short-circuits on a null checksheet, so nothing is posted and the item counts as
                // failed.
                var checksheetUploaded = checkSheet != null && await this.PostChecksheetAsync(item.Item, checkSheet, CurrentMobileComputer, CurrentSettings?.InspectionPhotoMaxSize, Trace);
                await IOC.PopPopup();
                if (checksheetUploaded)
                {
                    // Deselecting uploaded items means a later Ok only retries the ones that
                    // failed.
                    item.Selected = false;
                }

                // One failure keeps this false for the rest of the run. With three items and one
                // failed post, no success message is set.
                allUploaded &= checksheetUploaded;
            }

            // The alert is shown once after the loop, however many items fell short of their
            // minimum.
            if (minimumPercentageNotMet)
            {
                await DisplayAlert(Resources.UploadChecksheetTitle, Resources.UploadChecksheetAtLeastOneMinimumPercentageNotMet, Resources.UploadChecksheetOk);
                allUploaded = false;
            }

            if (allUploaded)
            {
                UploadMessage = string.Format(CultureInfo.CurrentCulture, Resources.UploadChecksheetSuccess, totalCount);
            }

            return allUploaded;
        }

        /// <summary>
        /// The checks run in a fixed order and stop at the first failure. A null checksheet passes
        /// every check, because each one reaches the readings through null-conditional access.
        /// </summary>
        public async Task<bool> EnsureIndicatorsValid(CheckSheet cs, DataCollectionSet item)
        {
            var checksheetInitObject = new ChecksheetInformation(item, CurrentMobileComputer);
            if (!await CheckForInvalidLowerReasons(cs, checksheetInitObject))
            {
                return false;
            }
            if (!await CheckForLimitExceeded(cs, checksheetInitObject))
            {
                return false;
            }
            if (!await CheckForInvalidMandatoryCollectorsNotes(cs, checksheetInitObject))
            {
                return false;
            }
            return await CheckForInvalidFluidSample(cs, checksheetInitObject);
        }

        public async Task<bool> CheckForInvalidLowerReasons(CheckSheet cs, ChecksheetInformation checksheetInitObject)
        {
            if (cs?.Readings?.Any(r => !r.ReasonForLowerReadingValid) == true)
            {
                // Picks the first reading lacking a valid lower-reading reason, the one the error
                // is about; at least one such reading is known to exist, so First does not throw.
                cs.SelectedReading = cs.Readings.First(r => !r.ReasonForLowerReadingValid);

                // Closes this page before pushing the checksheet, so the user lands on the
                // checksheet in place of the selection list.
                await PopPageModel();
                // In single-screen mode the indicator detail page is pushed on top of the
                // checksheet, and the error text travels in its init object. Otherwise the error
                // is set on the child page model, if one was created.
                if (UserSettings.UseSingleScreen)
                {
                    var errorInitObject = new IndicatorDetailInformation(cs, Resources.IndicatorReadingReasonForLowerReadingIsInvalidError, CoreMethods, CurrentMobileComputer);
                    await PushPageModel<SinglePageChecksheetPageModel, ChecksheetInformation>(checksheetInitObject);
                    await PushPageModel<IndicatorDetailPageModel, IndicatorDetailInformation>(errorInitObject);
                }
                else
                {
                    await PushPageModel<ChecksheetPageModel, ChecksheetInformation>(checksheetInitObject);
                    if (ChildPageModel != null)
                    {
                        ChildPageModel.ErrorMessage = Resources.IndicatorReadingReasonForLowerReadingIsInvalidError;
                    }
                }

                return false;
            }
            return true;
        }

        public async Task<bool> CheckForLimitExceeded(CheckSheet cs, ChecksheetInformation checksheetInitObject)
        {
            // Only exceeded limits trigger this check. The selection below can still land on an
            // earlier reading whose lower-reading reason is invalid.
            if (cs?.Readings?.Any(r => r.LimitExceeded == true) == true)
            {
                // The combined predicate selects a reading with an invalid lower reason ahead of a
                // later one that exceeds its limit.
                cs.SelectedReading = cs.Readings.First(r => !r.ReasonForLowerReadingValid || r.LimitExceeded == true);
                await PopPageModel();
                if (UserSettings.UseSingleScreen)
                {
                    var errorInitObject = new IndicatorDetailInformation(cs, Resources.LimitExceededWarning, CoreMethods, CurrentMobileComputer);
                    await PushPageModel<SinglePageChecksheetPageModel, ChecksheetInformation>(checksheetInitObject);
                    await PushPageModel<IndicatorDetailPageModel, IndicatorDetailInformation>(errorInitObject);
                }
                else
                {
                    await PushPageModel<ChecksheetPageModel, ChecksheetInformation>(checksheetInitObject);
                    if (ChildPageModel != null)
                    {
                        ChildPageModel.ErrorMessage = Resources.LimitExceededWarning;
                    }
                }
                return false;
            }
            return true;
        }

        public async Task<bool> CheckForInvalidMandatoryCollectorsNotes(CheckSheet cs, ChecksheetInformation checksheetInitObject)
        {
            // A reading fails when its current state demands a collector's note and the note is
            // null, empty or only whitespace. The same predicate then picks the first such
            // reading.
            if (cs?.Readings?.Any(r => { return r.CurrentState?.CollectorsNoteMandatory == true && string.IsNullOrWhiteSpace(r.Notes);}) == true)
            {
                cs.SelectedReading = cs.Readings.First(r => { return r.CurrentState?.CollectorsNoteMandatory == true && string.IsNullOrWhiteSpace(r.Notes);});
                await PopPageModel();
                if (UserSettings.UseSingleScreen)
                {
                    var errorInitObject = new IndicatorDetailInformation(cs, Resources.IndicatorNotesMandatory, CoreMethods, CurrentMobileComputer);
                    await PushPageModel<SinglePageChecksheetPageModel, ChecksheetInformation>(checksheetInitObject);
                    await PushPageModel<IndicatorDetailPageModel, IndicatorDetailInformation>(errorInitObject);
                }
                else
                {
                    await PushPageModel<ChecksheetPageModel, ChecksheetInformation>(checksheetInitObject);
                    if (ChildPageModel != null)
                    {
                        ChildPageModel.ErrorMessage = Resources.IndicatorNotesMandatory;
                    }
                }
                return false;
            }
            return true;
        }

        public async Task<bool> CheckForInvalidFluidSample(CheckSheet cs, ChecksheetInformation checksheetInitObject)
        {
            // Checksheets created locally never fail this check. The query is lazy, so Any and
            // First each run the predicate over the readings.
            var invalidFluidSampleReadings = cs?.Readings?.Where(r => !cs.CreatedLocally && HasInvalidFluidSample(r));
            if (invalidFluidSampleReadings?.Any() == true)
            {
                cs.SelectedReading = invalidFluidSampleReadings.First();

                await PopPageModel();
                if (UserSettings.UseSingleScreen)
                {
                    var errorInitObject = new IndicatorDetailInformation(cs, Resources.FluidSampleMandatory, CoreMethods, CurrentMobileComputer);
                    await PushPageModel<SinglePageChecksheetPageModel, ChecksheetInformation>(checksheetInitObject);
                    await PushPageModel<IndicatorDetailPageModel, IndicatorDetailInformation>(errorInitObject);
                }
                else
                {
                    await PushPageModel<ChecksheetPageModel, ChecksheetInformation>(checksheetInitObject);
                    if (ChildPageModel != null)
                    {
                        ChildPageModel.ErrorMessage = Resources.FluidSampleMandatory;
                    }
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// A reading is checked only when its state asks for fluid sample information and its
        /// indicator supports fluid samples. Otherwise it is treated as valid.
        /// </summary>
        private bool HasInvalidFluidSample(IndicatorReading x)
        {
            if (x.CurrentState?.IncludeFluidSampleInformation == true && x.IndicatorToRead?.SupportsFluidSample == true)
            {
                // Only the pass or fail result of the saved barcode validation is used here, and
                // both out values are discarded.
                return !FluidSamplePageModel.ValidateSavedBarCodes(out _, out _, CurrentSettings, x);
            }
            return false;
        }
    }
}
