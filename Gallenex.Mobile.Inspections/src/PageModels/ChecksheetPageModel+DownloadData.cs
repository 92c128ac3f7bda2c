/*
 * Downloads or reuses the task behind a data collection set. GetData checks its dependencies and
 * keeps the set's Downloading flag raised for the call. It then optionally refreshes the shared
 * checksheet lists and resolves the task by source type. A task is read from local storage and
 * fetched from the repository only when it is missing, has no asset, or is stale, and only while
 * connected. A fetched task is stored with its children, and its indicators' previous readings are
 * re-linked and saved as history. Null comes back when no usable task can be found or fetched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Controls;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Inspections.Interfaces;
using Gallenex.Mobile.Inspections.Model;
using Nito.AsyncEx;

namespace Gallenex.Mobile.Inspections.PageModels {
	public partial class ChecksheetPageModel {
		/// <summary>
		/// Downloaded flag stays set for the whole call, including on exceptions. Throws
		/// NotSupportedException for unknown source types.
		/// </summary>
		public static async Task<TaskBase> GetData(DataCollectionSet dcs, MobilePC mobile, ISQLiteInstance SQL, IDataRepository repository, Settings currentSettings, IUserSettings userSettings, IServerFlags serverFlags, DateTime startedAt, TimeSpan attemptFetchAfter, IConnection connectivity, IEventTrace trace, IFile file) {
			// Logged before the argument checks, so a call that fails validation still leaves this
			// event.
			trace.TrackEvent<ChecksheetPageModel>("Getting data");
			if(serverFlags == null) throw new ArgumentNullException(nameof(serverFlags));
			if (connectivity == null) throw new ArgumentNullException(nameof(connectivity));
			if (SQL == null) throw new ArgumentNullException(nameof(SQL));
			if (repository == null) throw new ArgumentNullException(nameof(repository));
			if (file == null) throw new ArgumentNullException(nameof(file));
			// The set is checked last and gets its own trace event before the throw.
			if (dcs == null) {
				trace.TrackEvent<ChecksheetPageModel>("Null DCS");
				throw new ArgumentNullException(nameof(dcs));
			}
			using (new FlagMaintainer(() => dcs.Downloading = true, () => dcs.Downloading = false)) {
				// Shared lists are downloaded only when the server supports checksheet download;
				// the task itself is always resolved.
				if (serverFlags.SupportsChecksheetDownload) { await GetAllChecksheetChildrenData(SQL, repository, mobile, serverFlags, currentSettings, userSettings, startedAt, attemptFetchAfter, connectivity, trace, file); }
				// Runs after the list download is awaited, so a task that download stored may
				// already be found locally.
				return await GetTaskAndPreviousReadings(dcs, mobile, SQL, repository, startedAt, attemptFetchAfter, connectivity, trace);
			}
		}

		private static async Task<TaskBase> GetTaskAndPreviousReadings(DataCollectionSet dcs, MobilePC mobile, ISQLiteInstance SQL, IDataRepository repository, DateTime startedAt, TimeSpan attemptFetchAfter, IConnection connectivity, IEventTrace trace) {
			// StandardTask and StandardJob share one path, since both resolve to a StandardTask.
			switch (dcs.SourceDocumentType) {
				case DataCollectionSetBase.SourceDataCollectionDocument.WorkOrderTask:
					return await GetWorkOrderTaskAndPreviousReadings(dcs, mobile, SQL, repository, startedAt, attemptFetchAfter, connectivity);
	            case DataCollectionSetBase.SourceDataCollectionDocument.StandardTask:
		        case DataCollectionSetBase.SourceDataCollectionDocument.StandardJob:
                    return await GetStandardTaskAndPreviousReadings(dcs, mobile, SQL, repository, startedAt, attemptFetchAfter, connectivity);
				default:
					NotSupportedException exception = new NotSupportedException(Resources.InvalidSourceType);
					// The type is read with a null-conditional, so a null source type also lands
					// here and is logged with a null value.
					trace.TrackException(exception, new Dictionary<string, string> {{"Source document type", dcs.SourceDocumentType?.ToString()}});
					throw exception;
            }
		}

		private static async Task<TaskBase> GetWorkOrderTaskAndPreviousReadings(DataCollectionSet dcs, MobilePC mobile, ISQLiteInstance SQL, IDataRepository repository, DateTime startedAt, TimeSpan attemptFetchAfter, IConnection connectivity) {
			WorkOrderTask task = await SQL.GetResultWithChildren<WorkOrderTask>(dcs.AssignedWorkOrderTask?.UniversalID);
			// Refetches when the task is missing, has no asset loaded, or is older than
			// attemptFetchAfter.
			if (task == null || task.TaskAssetId == null || task.TaskAsset == null || (startedAt - task.LastDownloadedAt) > attemptFetchAfter) {
				// Offline with stale or missing data returns null, so no local checksheet can be
				// built.
				if (!connectivity.IsConnected) {
					// Expired task rows are pruned even when offline and no task can be returned.
					await SQL.RemoveExpired<WorkOrderTask>();
					return await Task.FromResult<TaskBase>(null);
				}
                // With the one-day window AssignChecksheet passes, a task last downloaded 25 hours
                // before startedAt reaches this fetch. One downloaded 23 hours before is returned
                // from storage instead.
                task = await repository.GetDataCollectionSetContent<WorkOrderTask>(dcs, mobile);
				// If the repository returns null, nothing is stored or pruned, and null is
				// returned.
				if (task != null) {
					await SQL.InsertOrReplaceWithChildren(task);
                    // Indicators with no IndicatorToRead or no previous readings are dropped by
                    // the Where. A null indicator list gives null, which AssignPreviousReadings
                    // treats as nothing to do.
                    List<IndicatorReading> previousReadings = task.WorkOrderTaskIndicators?.Where(x => x.IndicatorToRead?.PreviousReadings != null).SelectMany(x => x.IndicatorToRead?.PreviousReadings)?.ToList();
                    await ChecksheetPageModel.AssignPreviousReadings(SQL, previousReadings);
                    await SQL.RemoveExpired<WorkOrderTask>();
				}
			}
			// When the stored copy is fresh, the fetch block is skipped and that copy is returned
			// unchanged.
			return await Task.FromResult((TaskBase)task);
		}

		private static async Task<TaskBase> GetStandardTaskAndPreviousReadings(DataCollectionSet dcs, MobilePC mobile, ISQLiteInstance SQL, IDataRepository repository, DateTime startedAt, TimeSpan attemptFetchAfter, IConnection connectivity) {
			StandardTask task = await SQL.GetResultWithChildren<StandardTask>(dcs.AssignedStandardTask?.UniversalID);
			// Same refresh rules as for work order tasks.
			if (task == null || task.TaskAssetId == null || task.TaskAsset == null || (startedAt - task.LastDownloadedAt) > attemptFetchAfter) {
				if (!connectivity.IsConnected) {
					await SQL.RemoveExpired<StandardTask>();
					return await Task.FromResult<TaskBase>(null);
				}
                // Fetched through the same repository call as work order tasks, typed as
                // StandardTask.
                task = await repository.GetDataCollectionSetContent<StandardTask>(dcs, mobile);
				if (task != null) {
					await SQL.InsertOrReplaceWithChildren(task);
                    List<IndicatorReading> previousReadings = task.StandardTaskIndicators?.Where(x => x.IndicatorToRead?.PreviousReadings != null).SelectMany(x => x.IndicatorToRead?.PreviousReadings)?.ToList();
                    await ChecksheetPageModel.AssignPreviousReadings(SQL, previousReadings);
                    await SQL.RemoveExpired<StandardTask>();
				}
			}
			return await Task.FromResult((TaskBase)task);
		}

		/// <summary>
		/// Previous readings are re-linked through PreviousReadingOn, so they are stored as history
		/// and not as current readings of the indicator.
		/// </summary>
		private static async Task AssignPreviousReadings(ISQLiteInstance SQL, List<IndicatorReading> previousReadings) {
			// Both null and empty lists return before anything is written.
			if (previousReadings == null || previousReadings?.Count == 0) {
				return;
			}
			// Readings are changed in place, so the caller's task is left holding previous
			// readings whose IndicatorToRead is now null.
			await foreach (IndicatorReading ir in previousReadings.ToAsyncEnumerable()) {
				ir.PreviousReadingOn = ir.IndicatorToRead;
				ir.IndicatorToRead = null;
                // The collector is stored first so each reading's reference to them can be
                // resolved.
                await SQL.InsertOrReplace(ir.CollectedBy);
			}
            // The whole list is saved in one call, after every collector has been stored.
            await SQL.InsertOrReplaceAllWithReferencesOne(previousReadings);
		}
	}
}
