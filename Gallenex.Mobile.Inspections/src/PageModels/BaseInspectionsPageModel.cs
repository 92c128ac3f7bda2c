/*
 * Supplies the shared base for inspection page models. It holds an optional data repository and
 * passes it to AppResuming each time the view appears. It checks the local SQLite store for
 * indicator readings that have been entered but not uploaded, and clears the cached inspection
 * tables. It also turns a checksheet's percent complete into the 0–1 fraction that progress bars
 * use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Inspections.Interfaces;

using System.Linq;
using SQLite;
using Gallenex.Mobile.Core.Extensions;
using Gallenex.Mobile.Core;
using Gallenex.Mobile.Core.PageModels;
using Gallenex.Mobile.Inspections.Extensions;
using Gallenex.Mobile.Inspections.Model;
using Microcharts;

namespace Gallenex.Mobile.Inspections.PageModels
{
    public class BaseInspectionsPageModel<TINIT, TRINIT> : BasePageModel<TINIT, TRINIT>, INotifyPropertyChanged
    {
        protected const int MinCheckUploadTime = 15;

        /// <summary>
        /// Null when the shorter constructor is used, because that constructor passes null for the
        /// repository.
        /// </summary>
        protected IDataRepository Repository { get; }

        bool _isScrolledToSelected;
        public bool IsScrolledToSelected
        {
            get => _isScrolledToSelected;
            set
            {
                // Skips the assignment and the change notification when the value is unchanged, so
                // bound views do not get redundant updates.
                if (_isScrolledToSelected == value)
                    return;
                
                _isScrolledToSelected = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Chains to the full constructor with null connectivity and null repository.
        /// </summary>
        public BaseInspectionsPageModel(
            ILoginProvider loginProvider,
            ISQLiteInstance db, 
            IEventTrace trace, 
            IUsageTimer usageTimer, 
            IPlatform platform,
            IUserSettings userSettings,
            IIOC ioc)
            : this(loginProvider, db, trace, usageTimer, platform, userSettings, ioc, null, null)
        {
        }

        public BaseInspectionsPageModel(
            ILoginProvider loginProvider,
            ISQLiteInstance db,
            IEventTrace trace,
            IUsageTimer usageTimer,
            IPlatform platform,
            IUserSettings userSettings,
            IIOC ioc,
            IConnection connectivity,
            IDataRepository repository)
            : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc, connectivity)
        {
            Repository = repository;
        }

        public override async Task ViewIsAppearingAsync()
        {
            await base.ViewIsAppearingAsync();

            // Runs only after the base appearing logic has finished, and passes Repository even
            // when it is null.
            await AppResuming(Repository);
        }

        /// <summary>
        /// Check if we have any data collection sets that have readings entered but not uploaded
        /// </summary>
        /// <returns>True if we have data that should be uploaded</returns>
        public override async Task<bool> CheckForDataToUpload()
        {
            IList<DataCollectionSet> dataCollectionSets = await SQL.GetPersistentTable<DataCollectionSet>();

            // no DCSs, so no data to upload
            if (dataCollectionSets == null)
                return false;

            // Becomes true once any checksheet has a pending reading. The loop still visits every
            // remaining set.
            bool dataNotUploaded = false;

            // check if anything has been entered but not uploaded
            foreach (DataCollectionSet dcs in dataCollectionSets)
            {
                // Sets whose checksheet cannot be found are skipped and count as having nothing to
                // upload.
                CheckSheet checksheet = await SQL.Find<CheckSheet>(dcs.ChecksheetId);

                if (checksheet != null)
                {
                    // Loads the checksheet's child rows so that Readings is populated before it is
                    // inspected.
                    await SQL.GetChildren(checksheet, true);

                    // A reading counts as pending if it was entered, has any non-null notes (even
                    // empty ones), or has at least one photo. A null Photos list counts as none.
                    if (checksheet.Readings.OfType<IndicatorReading>().Any(r => r.ReadingEntered || r.Notes != null || r.Photos?.Count > 0))
                        dataNotUploaded = true;
                }
            }

            return dataNotUploaded;
        }

        /// <summary>
        /// Clear all cached data
        /// </summary>
        public override async Task ClearCache()
        {
            // Tables are cleared in order. If one delete throws SQLiteException, the later tables
            // stay intact and the error is shown through ErrorMessage instead of propagating.
            try
            {
                await SQL.DeleteAll<StandardTask>();

                await SQL.DeleteAll<WorkOrderTask>();

                await SQL.DeleteAll<Settings>();

                await SQL.DeleteAll<DataCollectionSet>();
            }
            catch (SQLiteException)
            {
                ErrorMessage = Resources.SQLiteException;
            }
        }

        /// <summary>
        /// Calculate the percent of readings taken for a checksheet
        /// </summary>
        public float CalculateProgressBarPercent(CheckSheet cs)
        {
            // The cast happens before the division, so 75 percent gives 0.75 rather than the
            // integer result 0.
            return (float)cs.CalculatePercentComplete() / 100;
        }
    }
}
