/*
 * Wraps the core's server calls. Each public method records a trace event, builds its address with
 * Uri and hands it to the rest provider. Downloads pass through Downloaded or DownloadedList,
 * which stamp the time and call StopLoading on each non-null object. CheckSupportedFunctionality
 * turns a missing answer, or a refusal by VerifySupportedFunctionality, into a LoginFailedReason,
 * and GetSupportedFunctionality keeps only the object. PostMobileActivity adds the accumulated
 * usage time before the upload and clears it only after a true reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Messages;
using Gallenex.Mobile.Core.Model;

namespace Gallenex.Mobile.Core.Services
{
    /// <summary>
    /// The core's calls to the server, under <c>api/v1/{RepositoryMidpoint}/</c>; data calls take the selected mobile
    /// PC's UniversalID as the last segment when there is one. Downloaded objects are stamped LastDownloadedAt = now.
    /// </summary>
    public abstract class CoreDataRepository : ICoreDataRepository
    {
        protected CoreDataRepository(IRestProvider restProvider, IEventTrace trace, IUsageTimer usageTimer, IPlatform platform)
        {
            RestProvider = restProvider;
            Trace = trace;
            UsageTimer = usageTimer;
            Platform = platform;
        }

        /// <summary>The app's segment of the API, e.g. "inspections".</summary>
        protected abstract string RepositoryMidpoint { get; }

        protected IRestProvider RestProvider { get; }

        protected IEventTrace Trace { get; }

        protected IUsageTimer UsageTimer { get; }

        protected IPlatform Platform { get; }

        /// <summary>Whether the app can work with a server of these capabilities; false refuses the login.</summary>
        protected virtual bool VerifySupportedFunctionality(SupportedFunctionality functionality) => true;

        public async Task<T> GetSettings<T>(MobilePC mobile = null) where T : SettingsBase
        {
            TraceGet("Settings");
            // A null reply stays null, because Downloaded only stamps a non-null object.
            return Downloaded(await RestProvider.GetData<T>(Uri("settings", mobile)).ConfigureAwait(false));
        }

        public async Task<SupportedFunctionality> GetSupportedFunctionality() =>
            (await CheckSupportedFunctionality().ConfigureAwait(false)).functionality;

        public async Task<(SupportedFunctionality functionality, LoginFailedReason? failure)> CheckSupportedFunctionality()
        {
            TraceGet(nameof(SupportedFunctionality));
            var functionality = await RestProvider.GetData<SupportedFunctionality>(Uri("supportedfunctionality")).ConfigureAwait(false);
            // No answer at all is treated as the server not being found.
            if (functionality == null)
                return (null, LoginFailedReason.ServerNotFound);
            // An answer the app rejects is reported as HardwareEndpointsNotDefined and returns no
            // functionality, so callers never get an unsupported object.
            return VerifySupportedFunctionality(functionality) ? (functionality, (LoginFailedReason?)null) : (null, LoginFailedReason.HardwareEndpointsNotDefined);
        }

        public async Task<IList<MobilePC>> GetMobilePCs()
        {
            TraceGet(nameof(MobilePC));
            // A null list stays null, and null entries are dropped from a non-null list.
            return DownloadedList(await RestProvider.GetData<IList<MobilePC>>(Uri("mobilepcs")).ConfigureAwait(false));
        }

        public async Task<IList<T>> GetActivities<T>(MobilePC mobile = null) where T : DataCollectionSetBase
        {
            TraceGet("Activities");
            // Same handling as GetMobilePCs; with a mobile PC, its id is appended as the last
            // segment of the route.
            return DownloadedList(await RestProvider.GetData<IList<T>>(Uri("activities", mobile)).ConfigureAwait(false));
        }

        public Task StartHistory(PersistentReference<Persistent> synchronizationHistoryId, MobilePC mobile = null) =>
            PostHistory("starthistory", synchronizationHistoryId, mobile);

        public Task EndHistory(PersistentReference<Persistent> synchronizationHistoryId, MobilePC mobile = null) =>
            PostHistory("endhistory", synchronizationHistoryId, mobile);

        /// <summary>Uploads the activity with the usage time accumulated so far, which is cleared once the server accepts it.</summary>
        public async Task<bool?> PostMobileActivity(IMobileActivity activity, MobilePC mobile = null)
        {
            Trace?.TrackEvent<CoreDataRepository>("Network Upload", new Dictionary<string, string> { { "Upload", "MobileActivity" } });
            // A null activity counts as a failed upload, but the trace event above has already
            // been recorded.
            if (activity == null)
                return false;
            // Without a timer, the activity is sent with whatever usage time it already holds.
            if (UsageTimer != null)
                activity.UsageTimeInSeconds = await UsageTimer.GetAccumulatedTimeAsync().ConfigureAwait(false);
            var result = await RestProvider.PostData<bool?>(Uri("mobileactivity", mobile), activity, true, true, false).ConfigureAwait(false);
            // Only an explicit true clears the timer. A false or null reply keeps the time, so it
            // is added to the next activity's upload.
            if (result == true && UsageTimer != null)
                await UsageTimer.ClearAccumulatedTimeAsync().ConfigureAwait(false);
            return result;
        }

        private async Task PostHistory(string route, PersistentReference<Persistent> synchronizationHistoryId, MobilePC mobile)
        {
            // A null reference, or one without a UniversalID, sends nothing. Otherwise the id
            // becomes part of the route, e.g. starthistory/{id}, followed by the mobile PC's id
            // when there is one.
            if (synchronizationHistoryId?.UniversalID is Guid id)
                await RestProvider.PostData<bool?>(Uri($"{route}/{id}", mobile), null, true, false, false).ConfigureAwait(false);
        }

        /// <summary>
        /// E.g. resource "settings" with midpoint "inspections" gives
        /// "api/v1/inspections/settings", or "api/v1/inspections/settings/{pc guid}" for a mobile
        /// PC that has a UniversalID.
        /// </summary>
        private string Uri(string resource, MobilePC mobile = null) =>
            $"api/v1/{RepositoryMidpoint}/{resource}" + (mobile?.UniversalID is Guid pc ? $"/{pc}" : "");

        private void TraceGet(string what) =>
            Trace?.TrackEvent<CoreDataRepository>("Network Get", new Dictionary<string, string> { { "Get", what } });

        private static T Downloaded<T>(T item) where T : Persistent
        {
            if (item != null)
            {
                // The stamp is taken in UTC at the moment of download, before StopLoading is
                // called.
                item.LastDownloadedAt = DateTime.UtcNow;
                item.StopLoading();
            }
            return item;
        }

        /// <summary>
        /// The result is a new list; a null input gives null rather than an empty list.
        /// </summary>
        private static IList<T> DownloadedList<T>(IList<T> items) where T : Persistent =>
            items?.Where(x => x != null).Select(Downloaded).ToList();
    }
}
