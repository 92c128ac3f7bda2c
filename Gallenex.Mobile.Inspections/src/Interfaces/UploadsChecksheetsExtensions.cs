/*
 * Uploads a checksheet and its data collection set (DCS) from the device to the server repository,
 * then clears the local copies that were sent. PostChecksheetAsync is the entry point: on a full
 * upload it first prunes unentered generated measurement point readings, then takes one of two
 * paths. Locally created checksheets go up as a mobile activity followed by their image files.
 * Other checksheets go up as queued upload transactions read from local SQL inside a
 * StartHistory/EndHistory pair; a full upload adds method-invocation transactions, and photo
 * transactions follow in small batches. Progress advances by a step kept in static fields, and
 * failed photo batches are saved back as failed so that a later call retries them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Extensions;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.Model.Attributes;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Inspections.Extensions;
using Gallenex.Mobile.Inspections.Model;
using static Gallenex.Mobile.Core.Model.SettingsBase;
using static Gallenex.Mobile.Core.Model.UploadTransaction;
using static Gallenex.Mobile.Core.Model.DataCollectionSetBase;
using SQLiteNetExtensions.Extensions;

namespace Gallenex.Mobile.Inspections.Interfaces
{
    public static class UploadsChecksheetsExtensions
    {
        /// <summary>
        /// Shared by every call and thread. PostUploadTransactions sets them, and both it and
        /// UploadPhotos read them. If no transactions are loaded, they keep the values from the
        /// previous upload.
        /// </summary>
        static double PercentIncrease, TotalUploads;

        /// <summary>
        /// partial marks a background upload. It refuses locally created checksheets and keeps
        /// unentered generated readings. On the transaction path it also drops generated and
        /// work-request transactions and adds no DCS or method-invocation transactions. The result
        /// is true only when the chosen upload path reports success.
        /// </summary>
        public static async Task<bool> PostChecksheetAsync(this IUploadsChecksheets thisInterface, DataCollectionSet dcs, CheckSheet cs, MobilePC mobile, MaximumPhotoSize? maximumPhotoSize, IEventTrace trace, bool partial = false)
        {
            //Get rid of any generated measurement point readings that were not reading entered
            if(partial && cs.CreatedLocally == true)
                return false;

            if(thisInterface is null || dcs is null || cs is null)
                return false;

            if(!partial)
            {
                // cs?.Readings. => the list of all IndicatorReadings.  Then take out the readings that are not Multi-MPT readings
                // then calculate the Readings.MeasurementPointReadings() and filter the ReadingEntered = false
                // convert to list to remove from the original collection to prevent causing an InvalidOperationException
                var multiPointReadings = cs?.Readings?.Where(x => { return x?.IndicatorToRead?.HasMultipleMeasurementPoints == true; });

                if(multiPointReadings != null)
                {
                    // For example, a multi-point reading with one entered measurement point
                    // reading and two generated, unentered ones keeps only the entered one.
                    var generatedMeasurementPointReadings = (multiPointReadings.SelectMany(y => { return y.MeasurementPointReadings; }) ?? Enumerable.Empty<MeasurementPointReading>()).Where(x => { return x.ReadingEntered == false && x.Generated == true; }).ToList();

                    foreach(var toRemove in generatedMeasurementPointReadings)
                    {
                        // multiPointReadings is a deferred query, so it is re-evaluated over
                        // cs.Readings on each pass of this loop.
                        multiPointReadings.ForEach(x => { x.MeasurementPointReadings.Remove(toRemove); }); //remove the generated reading
                    }
                }
            }

            // Locally created checksheets bypass the upload-transaction queue entirely and are
            // posted as a whole activity.
            if(cs.CreatedLocally)
                return await UploadLocallyCreatedChecksheet(thisInterface, dcs, cs, mobile, trace, maximumPhotoSize);
            else
                return await UploadTransactions(thisInterface, dcs, cs, mobile, trace, partial, maximumPhotoSize);
        }

        /// <summary>
        /// Runs the queued transactions. Only on success does it persist the DCS, and on a partial
        /// upload it also stamps the checksheet's LastBackgroundUpload.
        /// </summary>
        private static async Task<bool> UploadTransactions(IUploadsChecksheets thisInterface, DataCollectionSet dcs, CheckSheet cs, MobilePC mobile, IEventTrace trace, bool partial, MaximumPhotoSize? photoSize)
        {
            trace.TrackEvent<IUploadsChecksheets>("Uploading locally created checksheet");
            var uploadResult = await PostUploadTransactions(thisInterface, dcs, cs, mobile, partial, trace, photoSize);
            if(uploadResult)
            {
                trace.TrackEvent<IUploadsChecksheets>("Successfully uploaded checksheet");
                await MarkDcsUploaded(thisInterface, dcs, trace, partial);
                if(partial)
                    cs.LastBackgroundUpload = DateTime.Now;
            }
            return uploadResult;
        }

        /// <summary>
        /// The activity is posted first and the images second. The local checksheet is cleared only
        /// when both succeed, so any failure leaves local data in place. On failure, progress is
        /// set straight to 1, which equals the sum of all the steps, so the progress indicator
        /// reads complete.
        /// </summary>
        private static async Task<bool> UploadLocallyCreatedChecksheet(IUploadsChecksheets thisInterface, DataCollectionSet dcs, CheckSheet cs, MobilePC mobile, IEventTrace trace, MaximumPhotoSize? maximumPhotoSize)
        {
            trace.TrackEvent<IUploadsChecksheets>("Uploading downloaded checksheet");
            if(await thisInterface.Repository.PostMobileActivity(cs, mobile) is true)
            {
                trace.TrackEvent<IUploadsChecksheets>("Successfully uploaded checksheet");
                if(await thisInterface.PostImagesAsync(cs, mobile, maximumPhotoSize) is true)
                {
                    trace.TrackEvent<IUploadsChecksheets>("Successfully uploaded images");
                    await thisInterface.SQL.ClearLocalChecksheet(cs, trace);
                    dcs.PercentComplete = 0;
                    // Only one-time sets are saved and recorded as uploaded on this path.
                    if(dcs.Type == DataCollectionSetType.OneTime)
                        await MarkDcsUploaded(thisInterface, dcs, trace);
                    return true;
                }
            }
            thisInterface.ProgressModel.Progress = 1;
            return false;
        }

        /// <summary>
        /// A full upload records an UploadedItem for the DCS. Both kinds of upload then save the
        /// DCS row, which carries the counters and status set in PostUploadTransactions.
        /// </summary>
        private static async Task MarkDcsUploaded(IUploadsChecksheets thisInterface, DataCollectionSet dcs, IEventTrace trace, bool partial = false)
        {
            if(!partial)
                await thisInterface.SQL.Insert(new UploadedItem(dcs));
            await thisInterface.SQL.InsertOrReplace(dcs);
            trace.TrackEvent<IUploadsChecksheets>("DCS was marked uploaded");
        }

        /// <summary>
        /// A work transaction may belong to either a WorkRequest or a RequestForWork, so both
        /// tables are cleared by the same id. UniversalIDOfTheInstance must parse as a GUID, or the
        /// Guid constructor throws.
        /// </summary>
        private static async Task DeleteUploadedWorkRequests(IUploadsChecksheets thisInterface, List<UploadTransaction> transactions, IEventTrace trace)
        {
            foreach(var transaction in transactions)
            {
                await thisInterface.SQL.Remove<WorkRequest>(new System.Guid(transaction.UniversalIDOfTheInstance));
                await thisInterface.SQL.Remove<RequestForWork>(new System.Guid(transaction.UniversalIDOfTheInstance));
                trace.TrackEvent<IUploadsChecksheets>("WR was uploaded and deleted");
            }
        }

        /// <summary>
        /// Builds one group from the queued non-photo transactions plus, on a full upload, new DCS
        /// and invocation transactions, and posts it. Photos are posted afterwards only if that
        /// main post succeeds. The return value reflects the main group alone.
        /// </summary>
        private static async Task<bool> PostUploadTransactions(IUploadsChecksheets thisInterface, DataCollectionSet dcs, CheckSheet cs, MobilePC mobile, bool partial, IEventTrace trace, MaximumPhotoSize? photoSize)
        {
            var historyId = Guid.NewGuid();
            await thisInterface.Repository.StartHistory(historyId, mobile);

            // OrderBy on a bool puts ProcessLast == false first, and the sort is stable, so
            // transactions flagged ProcessLast move to the end of this checksheet's batch.
            var batchedUTs = (await thisInterface.SQL.GetPersistentTable<UploadTransaction>(x => x.GroupId == cs.UniversalID, true))?.OrderBy(x => x.ProcessLast)?.ToList();

            // Failed transactions from any checksheet are retried with this one.
            var failed = (await thisInterface.SQL.GetPersistentTable<UploadTransaction>(x => x.Succeeded == false, true))?.ToList();

            // Union appends the failed transactions after the ordered batch and drops any it
            // considers already present.
            batchedUTs = batchedUTs?.Union(failed)?.ToList();


            UploadTransactionGroup transactionGroup = new UploadTransactionGroup()
            {
                ForChecksheet = cs.UniversalID,
                ForDataCollectionSet = dcs.UniversalID,
                SynchronizationHistory = historyId
            };

            List<UploadTransaction> photoUTs = new List<UploadTransaction>(), nonPhotoUTs = new List<UploadTransaction>(), workUTs = new List<UploadTransaction>();

            if(batchedUTs != null)
            {
                if(partial)
                    batchedUTs = batchedUTs.Where(x => !x.Generated).ToList();

                // Transactions are classified by comparing their ClassName with the class name
                // declared on each model type's CreatesUploadTransactionAttribute.
                photoUTs = batchedUTs.Where(x => x.ClassName == typeof(Image).GetAttribute<CreatesUploadTransactionAttribute>()?.ClassName)?.ToList();
                var workRequestUTs = batchedUTs.Where(x => x.ClassName == typeof(WorkRequest).GetAttribute<CreatesUploadTransactionAttribute>()?.ClassName)?.ToList();
                var rwfUTs = batchedUTs.Where(x => x.ClassName == typeof(RequestForWork).GetAttribute<CreatesUploadTransactionAttribute>()?.ClassName)?.ToList();
                workUTs = workRequestUTs.Concat(rwfUTs).ToList();

                if(partial)//Background DCS Upload
                    batchedUTs = batchedUTs.Except(workUTs).ToList();//Remove all work requests.  Work requests are not part of the background task transactions

                // On a full upload, workUTs stay in nonPhotoUTs, so they are posted in the main
                // group.
                nonPhotoUTs = (photoUTs?.Count > 0 ? batchedUTs.Except(photoUTs) : batchedUTs)?.ToList();

                // One step is for the main group and one for each photo batch, sized as in
                // UploadPhotos. For example, 3 photos in batches of 2 give TotalUploads 3 and a
                // step of 1/3.
                TotalUploads = 1 + Math.Ceiling(photoUTs.Count / (photoSize == MaximumPhotoSize.evOriginalSize ? 1.0 : 2.0)); //1 for dta
                PercentIncrease = 1.0 / TotalUploads;

                transactionGroup.UploadTransactions = nonPhotoUTs.ToList();
            }

            if(!partial)
            {
                // The Process invocation is skipped only when ProcessReadings is false.
                if(cs.ProcessReadings != false)
                {
                    var mReadings = cs.CreateUploadTransaction(cs.UniversalID.Value, thisInterface.CurrentSettings?.CurrentEmployee, mobile);
                    mReadings.TransactionType = TransactionTypes.MethodInvocation;
                    mReadings.SynchronizationHistoryId = historyId;
                    mReadings.XML = string.Empty;
                    mReadings.MethodName = "Process";
                    transactionGroup.UploadTransactions.Add(mReadings);
                }

                // These DCS changes happen in memory before the post. This method persists them
                // only through MarkDcsUploaded, which UploadTransactions calls after a successful
                // post.
                dcs.TimesUploaded = dcs.TimesUploaded + 1;
                dcs.PercentComplete = cs.CalculatePercentComplete();

                dcs.DateAndTimeLastUploaded = DateTime.UtcNow;
                dcs.Status = DataCollectionSetStatus.Uploaded;

                // The DCS state transaction is queued after the checksheet's Process call and
                // before the DCS method invocations, in the order they are added.
                var transaction = dcs.CreateUploadTransaction(cs.UniversalID.Value, thisInterface.CurrentSettings?.CurrentEmployee, mobile);
                transaction.SynchronizationHistoryId = historyId;
                transactionGroup.UploadTransactions.Add(transaction);

                if(cs.ProcessReadings != false)
                {
                    var mActivity = dcs.CreateUploadTransaction(cs.UniversalID.Value, thisInterface.CurrentSettings?.CurrentEmployee, mobile);
                    mActivity.TransactionType = TransactionTypes.MethodInvocation;
                    mActivity.SynchronizationHistoryId = historyId;
                    mActivity.MethodName = "mProcessActivity";
                    mActivity.XML = string.Empty;
                    transactionGroup.UploadTransactions.Add(mActivity);
                }

                // One-time sets are also closed on the server with an mClose invocation.
                if(dcs.Type == DataCollectionSetType.OneTime)
                {
                    var mActivity = dcs.CreateUploadTransaction(cs.UniversalID.Value, thisInterface.CurrentSettings?.CurrentEmployee, mobile);
                    mActivity.TransactionType = TransactionTypes.MethodInvocation;
                    mActivity.MethodName = "mClose";
                    mActivity.SynchronizationHistoryId = historyId;
                    mActivity.XML = string.Empty;
                    transactionGroup.UploadTransactions.Add(mActivity);
                }
            }


            bool? overallResult = true;
            var result = await thisInterface.Repository.PostUploadTransactions(transactionGroup, mobile);
            // One progress step for the main group, taken whether or not the post succeeds.
            thisInterface.ProgressModel?.Progress += PercentIncrease;
            // Photo batch failures never change overallResult, because they are saved for retry
            // instead.
            overallResult &= (result == true);
            if(result == true)
            {
                // Local transactions are removed only after the server accepts them. On failure
                // they stay queued and are picked up again by the GroupId query on the next call.
                await thisInterface.SQL.RemoveAll(nonPhotoUTs);

                var acceptedPhotoTransactions = await UploadPhotos(thisInterface, dcs, cs, mobile, historyId, photoUTs, trace, photoSize);

                if(acceptedPhotoTransactions.Any())
                    await thisInterface.SQL.RemoveAll(acceptedPhotoTransactions);


                // Local work requests are deleted only on a full upload, since partial uploads
                // never send them.
                if(!partial)
                    await DeleteUploadedWorkRequests(thisInterface, workUTs, trace);

            }
            // The history is closed whatever the main result was.
            await thisInterface.Repository.EndHistory(historyId, mobile);
            return overallResult == true;
        }

        //Returns a list of the successful uploads
        private static async Task<List<UploadTransaction>> UploadPhotos(IUploadsChecksheets thisInterface, DataCollectionSet dcs, CheckSheet cs, MobilePC mobile, Guid historyId, List<UploadTransaction> photoUTs, IEventTrace trace, MaximumPhotoSize? photoSize)
        {
            // Originals go one per batch and resized photos two per batch, matching the
            // TotalUploads formula.
            var photoPartitionSize = photoSize == MaximumPhotoSize.evOriginalSize ? 1 : 2;

            List<UploadTransaction> failedTransactions = new List<UploadTransaction>(), successfulTransactions = new List<UploadTransaction>();
            // For example, 5 photos in batches of 2 give the ranges (0,2), (2,2) and (4,1). The
            // last batch is shortened by Math.Min.
            for(var i = 0; i < photoUTs.Count; i += photoPartitionSize)
            {
                var groupPhotos = photoUTs.GetRange(i, Math.Min(photoPartitionSize, photoUTs.Count - i));
                var photoGroup = new UploadTransactionGroup()
                {
                    ForChecksheet = cs?.UniversalID,
                    ForDataCollectionSet = dcs?.UniversalID,
                    SynchronizationHistory = historyId,
                    UploadTransactions = groupPhotos
                };

                var result = await thisInterface.Repository.PostUploadTransactions(photoGroup, mobile);
                // A null result counts as a failure, the same as false.
                if(result != true)
                    photoGroup.UploadTransactions.ForEach(ut => failedTransactions.Add(ut));
                else
                    photoGroup.UploadTransactions.ForEach(ut => successfulTransactions.Add(ut));

                thisInterface.ProgressModel?.Progress += PercentIncrease;
                trace.TrackEvent<IUploadsChecksheets>("Upload photo result", new Dictionary<string, string>() { { "Result", result?.ToString() } });
            }

            if(failedTransactions.Any())
            {
                // Saving them with Succeeded false lets the next PostUploadTransactions call
                // include them through its failed query.
                failedTransactions.ForEach(ut => ut.Succeeded = false);
                await thisInterface.SQL.InsertOrReplaceAllWithChildren(failedTransactions, true);
            }

            return successfulTransactions;
        }

        /// <summary>
        /// Returns null for a null checksheet. Otherwise it returns the first post result that is
        /// not true, at which point the images not yet posted are left unsent, or true when every
        /// image is posted or there are none.
        /// </summary>
        public static async Task<bool?> PostImagesAsync(this IUploadsChecksheets thisInterface, CheckSheet checkSheet, MobilePC mobile, MaximumPhotoSize? maximumPhotoSize)
        {
            if(checkSheet is null)
                return null;

            // Readings that hold their own photos are joined by measurement point readings with
            // photos on multi-point indicators. Each is wrapped with its parent reading, so both
            // kinds expose the same Photos and context.
            var readings = checkSheet?.Readings?.Where(r => { return r.Photos != null && r.Photos.Count > 0; })?.Select(r => { return new ReadingWrapper(r); });
            readings = readings?.Union(checkSheet?.Readings?.Where(x => { return x?.IndicatorToRead?.HasMultipleMeasurementPoints == true; })?.SelectMany(
                y => y.MeasurementPointReadings?.Where(z => z.Photos != null && z.Photos.Count > 0)?.Select(mpr => new ReadingWrapper(y, mpr)) ?? Enumerable.Empty<ReadingWrapper>()));

            // With no readings the chain above is null and there is nothing to post.
            foreach(var indicatorReadingPair in readings ?? Enumerable.Empty<ReadingWrapper>())
            {
                foreach(var image in indicatorReadingPair.Photos)
                {
                    // Images whose file is reported missing are skipped rather than failing the
                    // upload.
                    if(thisInterface?.File?.Exists(image.FileName) == false)
                        continue;

                    // Each image is linked to its reading, checksheet, indicator, asset,
                    // measurement point and site only for the duration of its own post.
                    image.ForIndicatorReading = indicatorReadingPair.IndicatorReading;
                    image.ForChecksheet = indicatorReadingPair.Checksheet;
                    image.ForIndicator = indicatorReadingPair.Indicator;
                    image.ForAsset = indicatorReadingPair.Asset;
                    image.ForMeasurementPoint = indicatorReadingPair.MeasurementPoint;
                    image.ForMeasurementPointReading = indicatorReadingPair.MeasurementPointReading;
                    image.ForSite = indicatorReadingPair.Asset?.Site;

                    using(var stream = thisInterface.File.OpenRead(image.FileName))
                    {
                        // The whole file is loaded into memory as the photo bytes.
                        image.Photo = new byte[stream.Length];
                        stream.Read(image.Photo, 0, image.Photo.Length);
                    }

                    // This overwrites the parameter, so every later image in the loop also sees
                    // the enum's default value.
                    if(maximumPhotoSize == null)
                        maximumPhotoSize = default(MaximumPhotoSize);

                    // Anything other than original size is resized before posting.
                    if(maximumPhotoSize != MaximumPhotoSize.evOriginalSize)
                        image.Photo = thisInterface.ImageManager.ResizeImage(maximumPhotoSize, image);

                    var success = await thisInterface.Repository.PostImage(image, mobile);

                    // The links and bytes are cleared after the post, so only one image's data is
                    // held at a time and no image keeps the reading graph attached.
                    image.ForIndicatorReading = null;
                    image.ForChecksheet = null;
                    image.ForIndicator = null;
                    image.ForAsset = null;
                    image.ForMeasurementPoint = null;
                    image.ForMeasurementPointReading = null;
                    image.ForSite = null;
                    image.Photo = null;


                    // Images posted before a failure stay posted. The caller then skips clearing
                    // the local checksheet.
                    if(success != true)
                        return success;
                }
            }

            return true;
        }
    }
}
