/*
 * Moves cached entries from a separate SQLite cache file into the app database. It closes the main
 * connection, runs the base transfer, reads every CacheElement with its children from the cache
 * file, deletes that file, then reopens the main database. Entries are grouped by their stored
 * type name. Each value is deserialized through the base class's generic DeserializeObject, and
 * InsertResults writes it according to its shape: a list of Persistent, a single Persistent, or
 * SupportedFunctionality turned into ServerFlags. Any exception is reported to the trace instead
 * of being thrown to the caller.
 */
using Gallenex.Mobile.Core.Database;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.Services;
using Gallenex.Mobile.Inspections.Layout;
using Gallenex.Mobile.Inspections.Model;
using SQLite;
using SQLiteNetExtensionsAsync.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Gallenex.Mobile.Inspections.Services
{
    public class CacheTransfer : CoreCacheTransfer
    {
        public CacheTransfer(ISQLiteInstance sql, ISecure secureStorage, IServerFlags serverFlags, IEventTrace trace) : base(sql, secureStorage, serverFlags, trace)
        {
        }

        /// <summary>
        /// Connection to the cache file. It is opened during TransferCacheToDatabase and closed in
        /// its finally block.
        /// </summary>
        public SQLiteAsyncConnection Akavache { get; set; }

        public override async Task TransferCacheToDatabase()
        {
            try
            {
                // The main connection stays closed while the base transfer runs and the cache file
                // is read, and is reopened only after that file is deleted.
                await SQL.CloseAsync();
                await base.TransferCacheToDatabase();

                var options = new SQLiteConnectionString(AkavacheDatabase, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache, true);
                var entries = new List<CacheElement>();

                // If opening or reading fails with a SQLiteException or TargetInvocationException,
                // the exception is swallowed and entries stays empty, so nothing is inserted
                // afterwards.
                try
                {
                    Akavache = new SQLiteAsyncConnection(options);
                    entries = await Akavache.GetAllWithChildrenAsync<CacheElement>();
                }
                catch (Exception e) when (e is SQLiteException || e is TargetInvocationException)
                {
                }
                finally
                {
                    await Akavache?.CloseAsync();
                    // The cache file is deleted whether or not the read succeeded.
                    if (File.Exists(AkavacheDatabase)) File.Delete(AkavacheDatabase);
                }

                SQL.CreateDatabaseConnection();
                SQL.UpdateTableTypeProvider(new TableTypeProvider());

                // Moving the uploaded sets entry to the end puts it after every other entry of its
                // type within its GroupBy group. For example, [Uploaded, B, C] becomes [B, C,
                // Uploaded].
                var uploadedDCSCache = entries.FirstOrDefault(x => x.Key == "UploadedDataCollectionSets");

                if (uploadedDCSCache != null)
                {
                    var i = entries.FindIndex(x => x.Key == "UploadedDataCollectionSets");
                    entries.RemoveAt(i);
                    entries.Add(uploadedDCSCache);
                }

                foreach (var cacheElementsWithSameType in entries.GroupBy(x => x.TypeName))
                {
                    // A generic call cannot take a type known only at runtime, so reflection
                    // closes DeserializeObject over the resolved type.
                    var typeOfEntry = CoreCacheTransfer.GetType(cacheElementsWithSameType.Key);
                    foreach (var cacheElement in cacheElementsWithSameType)
                    {
                        var result = typeof(CoreCacheTransfer)
                            .GetMethod("DeserializeObject")
                            .MakeGenericMethod(typeOfEntry)
                            .Invoke(this, new object[] { cacheElement.Value });
                        // The full entry list is passed so that InsertResults can look up related
                        // entries by key.
                        await InsertResults(entries, cacheElement, result);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TrackException(e);
            }
        }

        private async Task InsertResults(List<CacheElement> entries, CacheElement entry, object result)
        {
            if (result is IEnumerable<Persistent> listResult)
            {
                // Each set in a regular list gets its checksheet attached when there is a cache
                // entry keyed by that set's UniversalID.
                if (listResult is IEnumerable<DataCollectionSet> dcsList && entry.Key != "UploadedDataCollectionSets")
                {
                    foreach (var dcs in dcsList)
                    {
                        var checksheet = entries.FirstOrDefault(x => x.Key == dcs.UniversalID.ToString());
                        if (checksheet != null)
                        {
                            var loadedChecksheet = DeserializeObject<CheckSheet>(checksheet.Value);
                            dcs.AssignedChecksheet = loadedChecksheet;
                        }
                    }
                }
                else if (entry.Key == "UploadedDataCollectionSets")
                {
                    // Sets from the uploaded list that are already in the table are recorded as
                    // UploadedItem rows.
                    var dcsAll = await SQL.GetPersistentTable<DataCollectionSet>();

                    var dcsTovalidate = dcsAll.Where(tdcs =>
                        listResult.Any(udcs => udcs.UniversalID == tdcs.UniversalID));

                    var uploadCollectSet = dcsTovalidate.Select(tdcs =>
                        new UploadedItem(tdcs));

                    await SQL.InsertAll(uploadCollectSet);
                }

                // This runs for every list result, including the uploaded sets list, after the
                // branch above it.
                await SQL.InsertOrReplaceAllWithChildren(listResult, true);
            }
            else if (result is Persistent persistentResult)
            {
                if (persistentResult is Settings settings)
                {
                    // Takes the first entry whose key contains the current employee's id as that
                    // employee's indicator layout, and stores it tagged with the employee.
                    var indDetFromCache = entries.FirstOrDefault(x => x.Key.Contains(settings.CurrentEmployee.UniversalID.ToString()));
                    if (indDetFromCache != null)
                    {
                        var layout = DeserializeObject<IndicatorDetailLayout>(indDetFromCache.Value);
                        layout.EmployeeID = settings.CurrentEmployee.UniversalID;
                        await SQL.InsertOrReplaceWithChildren(layout);
                    }
                }

                if (persistentResult is CheckSheet checkSheet)
                {
                    checkSheet.CreatedLocally = true;
                }
                else if (persistentResult is MobilePC mobilePC)
                {
                    mobilePC.Selected = true;
                }
                await SQL.InsertOrReplaceWithChildren(result);
            }
            else if (result is SupportedFunctionality supportedFunc)
            {
                // Each boolean flag is true only when the cached value is true. A null value
                // becomes false.
                var serverVers = new ServerFlags
                {
                    ServerVersion = supportedFunc?.ServerVersion,
                    SupportsMultipleMeasurementPoints = supportedFunc?.SupportsMultipleMeasurementPoints == true,
                    SupportsMultipleMeasurementPointPhotos = supportedFunc?.SupportsMultipleMeasurementPointPhotos == true,
                    SupportsChecksheetDownload = supportedFunc?.SupportsChecksheetDownload == true,
                    SwitchMobileComputer = supportedFunc?.SwitchMobileComputer == true,
                    AutoAssignChecksheetLoggedinUser = supportedFunc?.AutoAssignChecksheetLoggedinUser == true
                };
                await SQL.Insert(serverVers);
            }
        }
    }
}
