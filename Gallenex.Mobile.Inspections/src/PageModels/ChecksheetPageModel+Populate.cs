/*
 * Builds the page's child view models from the checksheet and the local store. Readings, work
 * requests and documents are each wrapped in page models and swapped into the bound observable
 * collections. The two public static Initialize helpers do the per-item construction and take all
 * their services as arguments, so they need no page instance. The private Set methods gather the
 * source data, call those helpers and replace the collections. Cleanup is reached both from a page
 * pop and from Dispose; it unhooks the checksheet handler, disposes reading page models and resets
 * the lists to empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Collections;
using Gallenex.Mobile.Core.Extensions;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.PageModels;
using Gallenex.Mobile.Core.Services;
using Gallenex.Mobile.Inspections.Collections;
using Gallenex.Mobile.Inspections.Model;
using FreshMvvm;

namespace Gallenex.Mobile.Inspections.PageModels {
	public partial class ChecksheetPageModel {
		/// <summary>
		/// Loads every stored work request and request for work, keeps only those whose
		/// AssetToWorkOn is one of the checksheet's assets, and rebuilds WorkRequests from them.
		/// </summary>
		private async Task SetWorkRequestsToChecksheetWorkRequests() {
            Trace.TrackEvent<ChecksheetPageModel>("Assigning work requests/RFW");

			var workRequestList = await SQL.GetPersistentTable<WorkRequest>();
            var requestsForWork = await SQL.GetPersistentTable<RequestForWork>();
            // Union drops entries that compare equal, so one present in both tables appears once;
            // RequestForWork must be usable as a WorkRequest for this Union to compile.
            var combinedLists = workRequestList.Union(requestsForWork).ToList();

		    //Only show work requests for assets in the checksheet
		    List<Asset> assets;
            // Gives one asset per distinct parent asset id across the readings; if Checksheet or
            // Readings is null the chain yields null and the check below substitutes an empty
            // list.
            assets = Checksheet?.Readings?.DistinctBy(x => x?.IndicatorToRead?.ParentAsset?.UniversalID).Select(y => y?.IndicatorToRead?.ParentAsset)?.ToList();
            if (assets == null)
		        assets = new List<Asset>();
		    // The asset of the task the checksheet was created from is added too, so requests on
		    // it show even when no reading points at it; a duplicate here does not change
		    // Contains.
		    if (Checksheet?.CreatedFromTask?.TaskAsset != null)
		        assets.Add(Checksheet.CreatedFromTask.TaskAsset);

		    // Contains uses Asset equality, so a request matches only when its AssetToWorkOn
		    // equals one of these assets under that equality.
		    var workRequestWithAssetsPresent = combinedLists.Where(x => assets.Contains(x.AssetToWorkOn)).ToList();

            List<WorkRequestsPageModel> workRequests = InitializeWorkRequestsPageModels(Checksheet, LoginProvider, SQL, Trace, UsageTimer, Platform, UserSettings, ServerFlags, IOC, Media, PermissionChecker, CurrentSettings, CurrentMobileComputer, workRequestWithAssetsPresent.ToList(), ImageManager, File);

            // Assigning null first raises a change for null and then for the new list, so bound
            // views drop the old list before the new one arrives.
            WorkRequests = null;
			WorkRequests = new ObservableRangeCollection<WorkRequestsPageModel>(workRequests);
		}

		/// <summary>
		/// Reads the documents stored under this checksheet's id; with no checksheet the query
		/// compares against a null id.
		/// </summary>
		private async Task SetDocumentsToChecksheetDocuments() {
			Trace.TrackEvent<ChecksheetPageModel>("Assigning Checksheet Documents");
			Guid? checksheetId = Checksheet?.UniversalID; 
			IList<ChecksheetDocument> documentList = await SQL.GetPersistentTable<ChecksheetDocument>(x => x.ChecksheetId == checksheetId);
			// When nothing is found the current collection is emptied in place, so bindings keep
			// the same instance.
			if (documentList == null || documentList.Count <= 0) {
				ChecksheetDocuments.ReplaceAll(new List<ChecksheetDocumentPageModel>());
				return;
			}

			var documentPageModelsList = new List<ChecksheetDocumentPageModel>();
			foreach (ChecksheetDocument document in documentList) {
				documentPageModelsList.Add(new ChecksheetDocumentPageModel(document, UserSettings));
			}
			
			ChecksheetDocuments = null;
			ChecksheetDocuments = new ObservableRangeCollection<ChecksheetDocumentPageModel>(documentPageModelsList);
		}

		/// <summary>
		/// Does nothing when there is no checksheet or no readings list, which leaves the current
		/// Readings untouched.
		/// </summary>
		private void SetReadingsToChecksheetReadings() {
			if (Checksheet?.Readings == null) { return; }
            Trace.TrackEvent<ChecksheetPageModel>("Assigning readings");
            List<IndicatorReadingPageModel> readings = InitializeReadingPageModels(Checksheet, ScanBarcodeCommand, LoginProvider, SQL, Trace, UsageTimer, Platform, UserSettings, ServerFlags, IOC, Media, PermissionChecker, CoreMethods, CoreMethods, GetNFCData, ImageManager, File, CurrentSettings);
		    
			foreach (IndicatorReadingPageModel r in readings) {
			    // The row's instruction buttons record themselves as this page's child.
			    r.PreviousPageModel = this;
			    // With route compliance enforced, entry starts locked; FilterBarcode later unlocks
			    // readings whose barcode is scanned.
			    r.Item.DataEntryAllowed = CurrentSettings?.EnforceRouteCompliance != true;
			    // Instructions on the reading take priority; blank ones fall back to the
			    // indicator's text, and the same goes for the HTML form.
			    if (string.IsNullOrWhiteSpace(r.Item.Instructions)) {
			        r.Item.Instructions = r.Item.IndicatorToRead.Instructions;
			    }
			    if (string.IsNullOrWhiteSpace(r.Item.HtmlInstructions)) {
			        r.Item.HtmlInstructions = r.Item.IndicatorToRead.HtmlInstructions;
			    }
                // Reset after the copies above, so the filled-in instructions and entry flag are
                // not counted as user changes.
                r.Item.IsChanged = false;
			}

			// The old page models are disposed before the list is replaced; UpdateReadingsToShow
			// copies the new list into ReadingsToShow right after this call.
			Readings?.ForEach(rm => rm.Dispose());
			Readings = new ObservableRangeCollection<IndicatorReadingPageModel>(readings);
		}

        /// <summary>
        /// Wraps each reading in Sequence order and numbers them 0, 1, 2… in ReliableSequence, so
        /// gaps or repeats in Sequence do not matter; e.g. Sequence 5, 10, 10 becomes 0, 1, 2, with
        /// the two 10s kept in source order because OrderBy is stable.
        /// </summary>
        public static List<IndicatorReadingPageModel> InitializeReadingPageModels(CheckSheet checksheet, IAsyncCommand scanBarcodeCommand, ILoginProvider loginProvider, ISQLiteInstance db, IEventTrace trace, IUsageTimer usageTimer, IPlatform platform, IUserSettings userSettings, IServerFlags serverFlags, IIOC ioc, IMedia media, IPermissionChecker permissions, FreshMvvm.IPageModelCoreMethods coreMethods, IPageModelCoreMethods parentCoreMethods, Func<NfcResult, Task> getNFCData, IImageManager imageManager, IFile file, Settings settings) {
            var readingPageModels = new List<IndicatorReadingPageModel>();
            if (checksheet?.Readings == null) { return readingPageModels; }
		    int sequence = 0;
			foreach (IndicatorReading reading in checksheet.Readings.OrderBy(x => x.Sequence)) {
				var r = new IndicatorReadingPageModel(loginProvider, db, trace, usageTimer, platform, userSettings, serverFlags, ioc, media, permissions, scanBarcodeCommand, getNFCData, imageManager, file, settings);
				var data = new IndicatorReadingInformation(reading, checksheet, coreMethods, parentCoreMethods);
				r.Initialize(data);
			    r.ReliableSequence = sequence++;
				readingPageModels.Add(r);
			}
		    // Clears IsSelected on every item, then marks the one whose ItemGuid equals the
		    // checksheet's selected reading, so only one row ends up selected.
		    if (checksheet.SelectedReading != null) {
		        readingPageModels.ForEach(x => { x.Item.IsSelected = false; });
		        readingPageModels.FirstOrDefault(x => x.ItemGuid == checksheet.SelectedReading.UniversalID).IsSelected = true;
		    }
            return readingPageModels;
		}

	    /// <summary>
	    /// Wraps each request in a page model. The false flag is what CreateWorkRequest also
	    /// passes, while ExistingWorkRequest passes true.
	    /// </summary>
	    public static List<WorkRequestsPageModel> InitializeWorkRequestsPageModels(CheckSheet checksheet, ILoginProvider loginProvider, ISQLiteInstance db, IEventTrace trace, IUsageTimer usageTimer, IPlatform platform, IUserSettings userSettings, IServerFlags serverFlags, IIOC ioc, IMedia media, IPermissionChecker permissions, Settings currentSettings, MobilePC computer, IList<WorkRequest> workRequestList, IImageManager imageManager, IFile file) {
	        var workRequests = new List<WorkRequestsPageModel>();
	        foreach (WorkRequest workRequest in workRequestList) {
	            var r = new WorkRequestsPageModel(loginProvider, db, trace, usageTimer, platform, userSettings, serverFlags, ioc, currentSettings, media, permissions, imageManager, file);
	            var data = new WorkRequestInformation(checksheet, computer, workRequest, false);
	            r.Initialize(data);
	            workRequests.Add(r);
	        }
	        return workRequests;
	    }

		/// <summary>
		/// Opens the add-reading page only when the server supports it; otherwise the command does
		/// nothing.
		/// </summary>
		public async Task AddIndicatorReading() {
			if (ServerFlags.SupportAddIndicatorReading) {
				await PushPageModel<AddIndicatorReadingPageModel, CheckSheet>(Checksheet, false, true);
			}
		}
        
		/// <summary>
		/// A pop runs Cleanup, so the handler and the reading page models are released even if
		/// Dispose is never called.
		/// </summary>
		public override void OnPageWasPopped(object sender, EventArgs e) {
			base.OnPageWasPopped(sender, e);
			Cleanup();
		}

		/// <summary>
		/// Rebuilds Readings and resets ReadingsToShow to the full list, which drops any barcode,
		/// status or search narrowing.
		/// </summary>
		public void UpdateReadingsToShow() {
            SetReadingsToChecksheetReadings();
            ReadingsToShow = new ObservableRangeCollection<IndicatorReadingPageModel>(Readings);
		}

		/// <summary>
		/// Can run twice, on pop and on Dispose; the second run finds empty collections and has
		/// nothing to dispose.
		/// </summary>
		private void Cleanup() {
			if (Checksheet != null) {
				Checksheet.PropertyChanged -= OnChecksheetPropertyChanged;
			}

			// ReadingsToShow usually holds the same objects as Readings, so shared items get
			// Dispose called again.
			Readings?.ForEach(rm => rm.Dispose());
			ReadingsToShow?.ForEach(rm => rm.Dispose());
			Readings = new ObservableRangeCollection<IndicatorReadingPageModel>();
			ReadingsToShow = new ObservableRangeCollection<IndicatorReadingPageModel>();
            WorkRequests = new ObservableRangeCollection<WorkRequestsPageModel>();
        }

		/// <summary>
		/// The trace and Cleanup run only on explicit disposal.
		/// </summary>
		protected override void Dispose(bool disposing) {
			base.Dispose(true);
			if (disposing) {
				Trace.TrackEvent<ChecksheetPageModel>("Disposing");
				Cleanup();
			}
		}
	}
}
