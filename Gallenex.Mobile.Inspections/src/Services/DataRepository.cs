/*
 * Fetches inspection data from a REST service and uploads images and transaction groups, building
 * request paths under "api/v1/", with the mobile device's UniversalID added as a final segment
 * when a device is given. Downloaded task and list items are stamped with LastDownloadedAt in UTC.
 * Single-task downloads are timed, and the elapsed time is logged as a coarse duration bucket.
 * Transaction uploads carry the accumulated usage time, which is cleared only after the server
 * answers true. A separate debouncer class delays a search callback so that only the last call in
 * a burst runs it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Gallenex.Mobile.Core;
using Gallenex.Mobile.Core.Extensions;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Messages;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.Services;
using Gallenex.Mobile.Inspections.Interfaces;
using Gallenex.Mobile.Inspections.Model;
using Xamarin.Forms;
using static Gallenex.Mobile.Core.Model.DataCollectionSetBase;

// ReSharper disable AssignNullToNotNullAttribute

namespace Gallenex.Mobile.Inspections.Services
{
    public sealed class DataRepository : CoreDataRepository, IDataRepository
    {
        #region Overrides of CoreDataRepository

        /// <summary>
        /// Supplies the path segment used by GetList, GetPreviousReadings and
        /// PostUploadTransactions; the task and image methods write "inspections" into their paths
        /// directly.
        /// </summary>
        protected override string RepositoryMidpoint => "inspections";

        public DataRepository(IRestProvider restProvider, IEventTrace trace, IUsageTimer usageTimer, IPlatform platform) : base(restProvider, trace, usageTimer, platform)
        {
        }

        #endregion

        #region Implementation of IDataRepository

        /// <summary>
        /// Picks the endpoint from the set's SourceDocumentType: StandardJob and StandardTask both
        /// download a StandardTask. It returns null when the set is null, when no id can be found,
        /// when the type matches no case, or when the downloaded object is not a T.
        /// </summary>
        public async Task<T> GetDataCollectionSetContent<T>(DataCollectionSet forDataCollectionSet, MobilePC mobile = null) where T : TaskBase
        {
            Trace.TrackEvent<CoreDataRepository>("Network Get",
                new Dictionary<string, string>() {{"Get", forDataCollectionSet?.SourceDocumentType.ToString()}});

            var sw = new Stopwatch();

            switch (forDataCollectionSet?.SourceDocumentType)
            {
                case SourceDataCollectionDocument.StandardJob:
                case SourceDataCollectionDocument.StandardTask:
                    // ReSharper disable once AssignNullToNotNullAttribute
                    var taskUniversalId = forDataCollectionSet?.AssignedStandardTask?.UniversalID ?? forDataCollectionSet?.AssignedStandardTaskId;
                    // The id comes from the loaded assigned task's UniversalID first, falling back
                    // to the stored id. If both are missing, no request is made.
                    if (taskUniversalId is null)
                        return null;
                    var standardTaskUri = mobile is null
                            ? $"api/v1/inspections/standardtask/{taskUniversalId}"
                            : $"api/v1/inspections/standardtask/{taskUniversalId}/{mobile.UniversalID}";

                    sw.Start();
                    // The `as T` cast yields null if StandardTask is not assignable to T, so a
                    // mismatched T returns null even after a successful download.
                    var standardTask = await RestProvider.GetData<StandardTask>(standardTaskUri, true).ConfigureAwait(false) as T;
                    sw.Stop();
                    LogTimeTaken(sw.Elapsed);
                    
                    // Only a non-null result is stamped, so a failed or mismatched download comes
                    // back as plain null.
                    if (standardTask != null)
                        standardTask.LastDownloadedAt = DateTime.UtcNow;
                    return standardTask;

                case SourceDataCollectionDocument.WorkOrderTask:
                    // ReSharper disable once AssignNullToNotNullAttribute
                    var workOrderUniversalId = forDataCollectionSet?.AssignedWorkOrderTask?.UniversalID ?? forDataCollectionSet?.AssignedWorkOrderTaskId;
                    if (workOrderUniversalId is null)
                        return null;
                    var workOrderTaskUri = mobile is null
                            ? $"api/v1/inspections/workordertask/{workOrderUniversalId}"
                            : $"api/v1/inspections/workordertask/{workOrderUniversalId}/{mobile.UniversalID}";
                    sw.Start();
                    var workOrderTask = await RestProvider.GetData<WorkOrderTask>(workOrderTaskUri, true).ConfigureAwait(false) as T;
                    sw.Stop();
                    LogTimeTaken(sw.Elapsed);
                    if (workOrderTask != null)
                        workOrderTask.LastDownloadedAt = DateTime.UtcNow;
                    return workOrderTask;
            }

            return null;
        }
        
        /// <summary>
        /// Buckets are tested in ascending order, so each duration lands in the first bucket whose
        /// upper bound it is below. For example, 5.5 s logs "between 4 and 7", 8 s logs "less than
        /// 10", and exactly 2.0 s logs "between 2 and 4".
        /// </summary>
        private void LogTimeTaken(TimeSpan ts)
        {
            if (ts.TotalSeconds < 2)
                Trace.TrackEvent<DataRepository>("Get took less than 2 seconds");
            else if (ts.TotalSeconds < 4)
                Trace.TrackEvent<DataRepository>("Get took between 2 and 4 seconds");
            else if (ts.TotalSeconds < 7)
                Trace.TrackEvent<DataRepository>("Get took between 4 and 7 seconds");
            else if (ts.TotalSeconds < 10)
                Trace.TrackEvent<DataRepository>("Get took less than 10 seconds");
            else if (ts.TotalSeconds < 30)
                Trace.TrackEvent<DataRepository>("Get took between 10 and 30 seconds");
            else if (ts.TotalSeconds < 60)
                Trace.TrackEvent<DataRepository>("Get took between 30 and 60 seconds");
            else
                Trace.TrackEvent<DataRepository>("Get took longer than 60 seconds");
        }

        /// <summary>
        /// With no mobile, the path ends in a bare trailing slash; otherwise the device id is
        /// appended after it.
        /// </summary>
        public async Task<bool?> PostImage(Model.Image toPost, MobilePC mobile = null)
        {
            Trace.TrackEvent<DataRepository>("Network Upload Image");
            return mobile is null
                ? await RestProvider.PostData<bool?>("api/v1/inspections/addimage/",
                        toPost, true, true, false)
                    .ConfigureAwait(false)
                : await RestProvider.PostData<bool?>($"api/v1/inspections/addimage/{mobile.UniversalID}",
                        toPost, true, true, false)
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Rejects the login when the inspection endpoint list is null or empty. It broadcasts
        /// LoginFailed through MessagingCenter under Resources.LoginFailed and returns false.
        /// </summary>
        protected override bool VerifySupportedFunctionality(SupportedFunctionality functionality)
        {
            if (functionality?.MobileInspectionEndpoints is null ||
                (functionality is not null && functionality.MobileInspectionEndpoints.Count() == 0))
            {
                MessagingCenter.Send(new LoginFailed(LoginFailedReason.HardwareEndpointsNotDefined, ""),
                    Resources.LoginFailed);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The endpoint is the type name plus "s". For example, T named Asset gives
        /// "api/v1/inspections/Assets". Nulls are dropped, each item has StopLoading called and is
        /// stamped, and then afterDownloadAction runs per item. A null response becomes an empty
        /// list, so callers never get null.
        /// </summary>
        public async Task<IList<T>> GetList<T>(MobilePC mobile = null, Action<T> afterDownloadAction = null)
            where T : Persistent, new()
        {
            var whichType = typeof(T).Name;

            Trace.TrackEvent<DataRepository>("Network Get",
                new Dictionary<string, string>() {{"Get", typeof(T).Name}, {"Endpoint", whichType}});

            var uri = mobile is null
                ? $"api/v1/{RepositoryMidpoint}/{whichType}s"
                : $"api/v1/{RepositoryMidpoint}/{whichType}s/{mobile.UniversalID}";

            var items = await RestProvider.GetData<IList<T>>(uri, true);

            items = items?.Where(x => x != null).ToList();

            items?.ForEach(x =>
            {
                x.StopLoading();
                x.LastDownloadedAt = DateTime.UtcNow;
            });

            if (afterDownloadAction != null && items != null)
                items.ForEach(x => { afterDownloadAction(x); });

            return items ?? new List<T>();
        }

        /// <summary>
        /// Unlike GetList, this returns null when the service returns null and does not filter null
        /// entries or stamp download times.
        /// </summary>
        public async Task<IList<IndicatorReading>> GetPreviousReadings(MobilePC mobile = null)
        {
            Trace.TrackEvent<DataRepository>("Network Get",
                new Dictionary<string, string>() {{"Get", "previousindicatorreadings"}});

            var uri = mobile is null
                ? $"api/v1/{RepositoryMidpoint}/previousindicatorreadings"
                : $"api/v1/{RepositoryMidpoint}/previousindicatorreadings/{mobile.UniversalID}";
            
            var items = await RestProvider.GetData<IList<IndicatorReading>>(uri, true);
            items?.ForEach(x => { x.StopLoading(); });
            return items;
        }

        /// <summary>
        /// A null group returns false without any request. When UsageTimer is absent,
        /// UsageTimeInSeconds is set to null.
        /// </summary>
        public async Task<bool?> PostUploadTransactions(UploadTransactionGroup @group, MobilePC mobile = null)
        {
            Trace.TrackEvent<DataRepository>("Network Upload",
                new Dictionary<string, string>() {{"Upload", "UploadTransactionGroup"}});
            
            if (group is null)
                return false;

            group.UsageTimeInSeconds =
                UsageTimer is not null ? await UsageTimer.GetAccumulatedTimeAsync() : null;
            
            // When mobile is null, the interpolated path ends with "uploadtransactions/" and an
            // empty segment. A missing RestProvider yields null instead of a request.
            var res = RestProvider is not null
                ? await RestProvider.PostData<bool?>($"api/v1/{RepositoryMidpoint}/uploadtransactions/{mobile?.UniversalID}",
                    group, true, true, false)
                : (bool?) null;

            // The timer is cleared only on an explicit true, so a false or null result keeps the
            // accumulated time for the next upload.
            if (res == true && UsageTimer is not null) await UsageTimer.ClearAccumulatedTimeAsync();

            return res;
        }

        #endregion
    }
    
    /// <summary>
    /// Debounces calls. Each SearchAsync cancels the source of the previous pending call, and after
    /// Delay milliseconds a call runs the callback only if nothing cancelled it. With Delay 300 and
    /// calls at 0 and 100 ms, the first wakes at 300, sees cancellation and returns, while the
    /// second runs the callback at 400.
    /// </summary>
    public class DelayedIncrementalSearcher : IDisposable
    {
        private CancellationTokenSource TokenSource { get; set; }
        private object TokenSourceLock { get; } = new();   
        private readonly int Delay;
        private readonly Func<Task> SearchCallback;
        
        public DelayedIncrementalSearcher(int delay, Func<Task> searchCallback) 
        {
            Delay = delay;
            SearchCallback = searchCallback;
        }

     
        public async Task SearchAsync()
        {
            var currentSource = new CancellationTokenSource();
            lock (TokenSourceLock)
            {
                TokenSource?.Cancel();
                TokenSource = currentSource;
            }

            // The token is not passed to Task.Delay, so a superseded call still waits the full
            // delay before noticing cancellation.
            await Task.Delay(Delay);

            lock (TokenSourceLock)
            {
                if (currentSource.IsCancellationRequested)
                {
                    currentSource.Dispose();
                    return;
                }
                else
                {
                    // Reaching here means no later call replaced the source, so TokenSource is
                    // still currentSource. Nulling it stops a later call from cancelling a
                    // disposed source.
                    TokenSource.Dispose();
                    TokenSource = null;
                }
            }

            // The callback runs outside the lock and holds no token, so a new SearchAsync neither
            // waits for it nor cancels it.
            await SearchCallback();
        }

        protected virtual void Dispose(bool disposing)
        {
            // Disposes the source of any call still waiting. The waiting call is not cancelled by
            // this.
            TokenSource?.Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
