using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Gallenex.Mobile.Core.Extensions;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.Model.Attributes;
using Gallenex.Mobile.Inspections.Interfaces;
using Gallenex.Mobile.Inspections.Model;
using Gallenex.Mobile.Inspections.PageModels;
using SQLiteNetExtensions.Attributes;
using SQLiteNetExtensions.Extensions;
using Xamarin.Forms;
using Image = Gallenex.Mobile.Inspections.Model.Image;

namespace Gallenex.Mobile.Inspections.Extensions
{
	public static class CacheExtensions
	{
		/// <summary>
		/// What it does is that it will make sure if any of the objects in the checksheet 
		/// is marked as dirty then it will send up, Every item in the checksheet no matter
		/// how deep because we can't currently figure out how to access just a subset of the
		/// database so we aren't "Saving" rather "Merging" the data.
		/// </summary>
		public static async Task SaveCheckSheetAsync(
			this ISQLiteInstance sql,
			bool supportsChecksheetDownload,
			bool autoAssignLoggedinUser,
			CheckSheet checksheet,
			Employee currentEmployee,
			IImageManager imageManager,
			SettingsBase.MaximumPhotoSize? maximumPhotoSize,
			IFile file,
			IEventTrace trace)
		{
			// Nothing is saved when there is no set, no change or no database.
			if (checksheet?.CollectedForDataCollectionSet != null && checksheet.IsChanged && sql != null)
			{
				// This runs before the changed flags are read for transactions, so changed
				// readings are serialized with the current employee as CollectedBy.
				AutoAssignLoggedinUserToIndicator(autoAssignLoggedinUser, checksheet, currentEmployee);
				checksheet.CollectedByEmployee = currentEmployee;
				// Checksheets that were downloaded are sent as upload transactions. Local ones
				// only get their photo references set.
				if (supportsChecksheetDownload && checksheet.CreatedLocally == false)
				{
					/*
					 * First thing, if we are checked in then we only need to sync the DCS, there is no need to do
					 * anything else for the local checksheet because it is not authoritative, we upload all
					 * changes as we go in here now after all.
					 */
					var cacheDcs = checksheet.CollectedForDataCollectionSet;

					// Only the UniversalID is kept on the set while transactions are built, so
					// walking relationships and serializing stop at the set instead of pulling in
					// its whole graph. The full set is put back in the finally block.
					if (cacheDcs != null)
						checksheet.CollectedForDataCollectionSet = new DataCollectionSet
						{ UniversalID = cacheDcs.UniversalID };

					try
					{
						// Start by getting all persistent objects which are non images
						var changedObjects = GetChanged(checksheet);
						// Now get any changed objects in the list
						var changedImages = GetChangedImages(checksheet, imageManager, maximumPhotoSize ?? 0, file);

						// Next create a single list we can insert
						var transactions = changedObjects.Concat(changedImages);
						// ToList forces the sequence once, so files are read and photos resized
						// only one time. Distinct removes an object reached through two
						// relationships, using the equality Persistent defines.
						transactions = transactions.Distinct().ToList();
						// Now create and save transactions
						await CreateAndSaveUploadTransactionsAsync(sql, transactions, checksheet.UniversalID.Value, currentEmployee);

						trace.TrackEvent<ChecksheetPageModel>("Saving checksheet");
					}
					catch (SerializationException ser)
					{
						trace.TrackException(ser);
						// Thrown on like the other failures here: the checksheet is then not saved
						// below, so its readings stay changed and the next save makes their
						// transactions.
						throw;
					}
					finally
					{
						// This restore runs whether serialization succeeds or throws, so the
						// in-memory checksheet always gets its full set back.
						checksheet.CollectedForDataCollectionSet = cacheDcs;
					}
				}
				else
				{
					// Looks like we are going to be responsible for both
					UpdateChangedImages(checksheet);
				}

				// The checksheet is saved locally in both branches, after its set has been
				// restored.
				await sql.InsertOrReplaceChanged(checksheet);
			}
		}


		/// <summary>
		/// Saves up all the data to be uploaded and associates it with the checksheet, This data will get uploaded on the next check sheet upload.
		/// </summary>
		public static async Task SaveWorkRequestAsync(
			this ISQLiteInstance sql,
			WorkRequest workRequest,
			CheckSheet checksheet,
			Employee currentEmployee,
			IImageManager imageManager,
			SettingsBase.MaximumPhotoSize? maximumPhotoSize,
			IFile file,
			IEventTrace trace)
		{
			// A checksheet is required even when nothing has changed, because its UniversalID
			// groups the transactions.
			if (checksheet == null)
			{
				throw new ArgumentNullException(nameof(checksheet));
			}

			if (workRequest != null && workRequest.IsChanged && sql != null)
			{
				// Start by getting all persistent objects which are non images
				var changedObjects = GetChanged(workRequest);
				// Now get any changed objects in the list
				var changedImages = GetChangedWorkRequestImages(workRequest, imageManager, maximumPhotoSize, file);

				// Next create a single list we can insert
				var transactions = changedObjects.Concat(changedImages);
				// This sequence is still deferred, so photo loading and resizing happen when the
				// transactions are enumerated.
				transactions = transactions.Distinct();

				await CreateAndSaveUploadTransactionsAsync(sql, transactions, checksheet.UniversalID.Value, currentEmployee);
				await sql.InsertOrReplaceChanged(workRequest);
				trace.TrackEvent<WorkRequestsPageModel>("Saving work request");
			}
		}


		/// <summary>
		/// Removes the item, along with all of its transactions if it was only added locally.
		/// </summary>
		public static async Task DeleteItemAndTransactionsAsync<T>(
			this ISQLiteInstance sql,
			T objectToDelete,
			Guid? groupId,
			Employee currentEmployee)
			where T : Persistent
		{
			if (sql == null)
			{
				throw new ArgumentNullException(nameof(sql));
			}

			if (objectToDelete == null)
			{
				throw new ArgumentNullException(nameof(objectToDelete));
			}

			if (groupId == null)
			{
				throw new ArgumentNullException(nameof(groupId));
			}

			if (currentEmployee == null)
			{
				throw new ArgumentNullException(nameof(currentEmployee));
			}

			var id = objectToDelete.UniversalID.ToString();

			// If the item was added locally then remove every transaction for it
			var addTransactions = await sql.GetTable<UploadTransaction>(
				i =>
					i.UniversalIDOfTheInstance == id &&
					i.TransactionType == UploadTransaction.TransactionTypes.Creation);
			// An Add transaction means the server has not seen the item yet, so every transaction
			// for it, edits included, is discarded rather than uploaded.
			if (addTransactions.Any())
			{
				await sql.RemoveAll(await sql.GetTable<UploadTransaction>(i => i.UniversalIDOfTheInstance == id));
			}

			// Remove the actual item
			await sql.Remove<T>(objectToDelete.UniversalID);
		}


		/// <summary>
		/// Useful if we have other changed objects that we wish to send in one go/hit
		/// </summary>
		static IEnumerable<Persistent> GetChanged<T>(T item) where T : Persistent
		{
			// Unchanged items and everything beneath them are skipped, so an untouched subtree
			// adds nothing.
			if (item != null && !item.IsChanged)
			{
				return new List<Persistent>(0);
			}

			// We will use reflection to get all properties including the item itself and create upload transactions for them
			// as required. It's actually not too daft at all.
			var type = item.GetType();
			var attribute = type?.GetAttribute<CreatesUploadTransactionAttribute>();

			if (attribute == null)
			{
				return new List<UploadTransaction>(0);
			}

			var persistents = new List<Persistent>(1);
			// Images are left out here because GetChangedImages adds them after loading and
			// resizing their photo bytes.
			if (item is Image)
			{
				return persistents;
			}

			// Include the actual item
			persistents.Add(item);

			// Now add in any changed related items
			var properties = type?.GetProperties<RelationshipAttribute>();
			if (properties != null)
				foreach (var pi in properties)
				{
					var result = pi.GetValue(item);
					if (result is IEnumerable<Persistent> list)
					{
						foreach (var toPost in list)
						{
							persistents.AddRange(GetChanged(toPost));
						}
					}
					else
					{
						if (result is Persistent persistent)
						{
							persistents.AddRange(GetChanged(persistent));
						}
					}
				}

			return persistents;
		}

		/// <summary>
		/// Finds all the photos associated with this item.
		/// 
		/// We'll have to do this selectively as, save calls, save everything, where as in this case we are only after what can change.
		/// </summary>
		static IEnumerable<Persistent> GetChangedImages(CheckSheet checkSheet, IImageManager imageManager, SettingsBase.MaximumPhotoSize? maximumPhotoSize, IFile file)
		{
			// Find all the photos in the list that are part of this checksheet:
			var changedItems = new List<Persistent>();

			var filteredCheckSheetReadings = checkSheet?.Readings.Where(r => r.Photos != null && r.Photos.Count > 0).Select(r => new ReadingWrapper(r));
			var multiPointReadings = checkSheet?.Readings.Where(x => x.IndicatorToRead.HasMultipleMeasurementPoints == true).SelectMany(y => y.MeasurementPointReadings.Where(z => z.Photos != null && z.Photos.Count > 0).Select(mpr => new ReadingWrapper(y, mpr)));

			if (filteredCheckSheetReadings != null && multiPointReadings != null)
				foreach (var reading in filteredCheckSheetReadings.Union(multiPointReadings).ToList())
				{
					foreach (var p in reading.Photos)
					{
						AddToChangedItems(imageManager, maximumPhotoSize, file, changedItems, p, reading);
					}
				}

			return changedItems;
		}

		public static void AddToChangedItems(IImageManager imageManager, SettingsBase.MaximumPhotoSize? maximumPhotoSize,
			IFile file, List<Persistent> changedItems, Image toPost, ReadingWrapper readingWrapper)
		{
			// Photos whose file is missing are skipped without error.
			if (!file.Exists(toPost.FileName))
			{
				return;
			}

			if (toPost.IsChanged == false)
			{
				return;
			}

			using (var stream = file.OpenRead(toPost.FileName))
			{
				toPost.Photo = new byte[stream.Length];
				stream.Read(toPost.Photo, 0, toPost.Photo.Length);
			}

			// A null size is stored back as 0 before the comparison. Only Original skips resizing.
			if ((maximumPhotoSize ??= 0) != SettingsBase.MaximumPhotoSize.evOriginalSize)
			{
				toPost.Photo = ResizeImage(imageManager, maximumPhotoSize, toPost);
			}

			// With no image manager the size stays 0 x 0, so Height and Width are stored as 0.
			Size size = new Size();
			if (imageManager != null)
			{
				size = imageManager.GetDimensions(toPost.Photo);
			}

			toPost.Height = (int)size.Height;
			toPost.Width = (int)size.Width;
			toPost.Size = toPost.Photo.Length;
			toPost.PhotoName = Path.GetFileNameWithoutExtension(toPost.FileName);
			// The thumbnail starts as a copy of the possibly resized photo and is then shrunk from
			// it.
			toPost.Thumbnail = toPost.Photo;
			toPost.Thumbnail = ResizeThumbnail(imageManager, toPost);
			AssignPhotoReferences(toPost, readingWrapper);

			// Clearing the flag means a later save will not load and send this photo again.
			toPost.IsChanged = false;
			changedItems.Add(toPost);
		}

		private static IEnumerable<Persistent> GetChangedWorkRequestImages(WorkRequest wr, IImageManager imageManager, SettingsBase.MaximumPhotoSize? maximumPhotoSize, IFile file)
		{
			// Find all the photos in the list that are part of this work request:
			var changedItems = new List<Persistent>();

			if (wr.Photos == null)
			{
				return changedItems;
			}

			var wrapperReading = new ReadingWrapper(wr);
			foreach (var p in wrapperReading.Photos)
			{
				AddToChangedItems(imageManager, maximumPhotoSize, file, changedItems, p, wrapperReading);
			}

			return changedItems;
		}

		private static byte[] ResizeThumbnail(IImageManager imageManager, Image toPost)
		{
			// With no image manager the thumbnail is returned full size.
			if (imageManager == null)
				return toPost.Thumbnail;

			Size size = imageManager.GetDimensions(toPost.Thumbnail);
			// Fits the photo inside a 100 x 100 box and keeps its aspect ratio. For example, 4000
			// x 3000 gives ratio min(100/3000, 100/4000) = 0.025, which makes 100 x 75.
			double ratioH = 100.0 / size.Height;
			double ratioW = 100.0 / size.Width;
			double ratio = Math.Min(ratioH, ratioW);

			int newWidth = (int)(size.Width * ratio);
			int newHeight = (int)(size.Height * ratio);
			return imageManager.Resize(toPost.Thumbnail, newHeight, newWidth);
		}

		/// <summary>
		/// Resizes the image so it fits within the maximum photo size.
		/// </summary>
		/// <param name="imageManager">Image Manager for resizing</param>
		/// <param name="maximumPhotoSize">Maximum resulting image size</param>
		/// <param name="toPost">Image being resized</param>
		public static byte[] ResizeImage(this IImageManager imageManager, SettingsBase.MaximumPhotoSize? maximumPhotoSize,
			Image toPost)
		{
			if (toPost == null)
				throw new ArgumentNullException(nameof(toPost));

			// With no image manager the photo is returned unresized.
			if (imageManager == null)
				return toPost.Photo;

			Size size = imageManager.GetDimensions(toPost.Photo);
			bool isLandscape = false;

			// A square image counts as portrait.
			if (size.Width > size.Height)
			{
				isLandscape = true;
			}

			int maxWidth = 0;
			int maxHeight = 0;

			if (maximumPhotoSize != null)
				switch (maximumPhotoSize)
				{
					case SettingsBase.MaximumPhotoSize.evSmaller:
						maxHeight = isLandscape ? 480 : 640;
						maxWidth = isLandscape ? 640 : 480;
						break;
					case SettingsBase.MaximumPhotoSize.evSmall:
						maxHeight = isLandscape ? 600 : 800;
						maxWidth = isLandscape ? 800 : 600;
						break;
					case SettingsBase.MaximumPhotoSize.evMedium:
						maxHeight = isLandscape ? 768 : 1024;
						maxWidth = isLandscape ? 1024 : 768;
						break;
					case SettingsBase.MaximumPhotoSize.evLarge:
						maxHeight = isLandscape ? 1024 : 1280;
						maxWidth = isLandscape ? 1280 : 1024;
						break;
					case SettingsBase.MaximumPhotoSize.evLarger:
						maxHeight = isLandscape ? 1080 : 1920;
						maxWidth = isLandscape ? 1920 : 1080;
						break;
				}

			Size newSize = ScaleImage(size, maxWidth, maxHeight);
			// The resize runs only when the image would shrink. Smaller images are returned
			// unchanged.
			if ((size.Height > newSize.Height) || (size.Width > newSize.Width))
			{
				return imageManager.Resize(toPost.Photo, (int)newSize.Height, (int)newSize.Width);
			}

			return toPost.Photo;
		}


		/// <summary>
		/// Scales a size to fit the target bounds while preserving the aspect ratio.
		/// http://stackoverflow.com/questions/1940581/c-sharp-image-resizing-to-different-size-while-preserving-aspect-ratio
		/// </summary>
		public static Size ScaleImage(Size originalSize, int targetWidth, int targetHeight)
		{
			// Both ratios are taken against the target and the larger one wins, so the result fits
			// both bounds. For example, 4000 x 3000 with targets 1000 and 750 gives ratio 4, which
			// makes 1000 x 750.
			double imageWidthRatio = originalSize.Width / targetWidth;
			double imageHeightRatio = originalSize.Height / targetHeight;
			double biggestAspectRatio = Math.Max(imageWidthRatio, imageHeightRatio);

			// The result is floored and clamped to at least 1 pixel on each side.
			double newImageWidth = Math.Max((int)Math.Floor((originalSize.Width / biggestAspectRatio)), 1);
			double newImageHeight = Math.Max((int)Math.Floor((originalSize.Height / biggestAspectRatio)), 1);

			return new Size(newImageWidth, newImageHeight);
		}

		private static void UpdateChangedImages(CheckSheet checkSheet)
		{
			if (checkSheet == null)
			{
				return;
			}

			foreach (var reading in checkSheet.Readings)
			{
				if (reading.IsChanged)
				{
					if (reading.Photos != null && reading.Photos.Count > 0)
					{
						foreach (var photo in reading.Photos)
						{
							if (photo.IsChanged)
							{
								var readingWrapper = new ReadingWrapper(reading);
								AssignPhotoReferences(photo, readingWrapper);
							}
						}
					}

					// Measurement point photos get references to both the reading and the
					// measurement point reading.
					if (reading.IndicatorToRead?.HasMultipleMeasurementPoints == true)
					{
						foreach (var mpr in reading.MeasurementPointReadings)
						{
							if (mpr.IsChanged && mpr.Photos != null && mpr.Photos.Count > 0)
							{
								foreach (var photo in mpr.Photos)
								{
									if (photo.IsChanged)
									{
										var readingWrapper = new ReadingWrapper(reading, mpr);
										AssignPhotoReferences(photo, readingWrapper);
									}
								}
							}
						}
					}
				}
			}
		}

		private static void AssignPhotoReferences(Image photo, ReadingWrapper readingWrapper)
		{
			photo.ForIndicatorReading = readingWrapper.IndicatorReading;
			photo.ForChecksheet = readingWrapper.Checksheet;
			photo.ForIndicator = readingWrapper.Indicator;
			photo.ForAsset = readingWrapper.Asset;
			photo.ForMeasurementPoint = readingWrapper.MeasurementPoint;
			photo.ForMeasurementPointReading = readingWrapper.MeasurementPointReading;
			photo.ForWorkRequest = readingWrapper.WorkRequest;
			photo.ForSite = readingWrapper.Site;
		}


		static void AutoAssignLoggedinUserToIndicator(bool autoAssignLoggedinUser, CheckSheet checkSheet, Employee currentEmployee)
		{
			// Only readings that changed get the current employee as CollectedBy.
			if (!autoAssignLoggedinUser)
				return;

			if (checkSheet == null)
			{
				return;
			}

			foreach (var reading in checkSheet.Readings)
			{
				if (reading.IsChanged)
				{
					reading.CollectedBy = currentEmployee;
				}
			}
		}


		/// <summary>
		/// Transaction types we need to create
		/// </summary>
		public static IEnumerable<Type> TransactionTypes
		{
			get
			{
				yield return typeof(CheckSheet);
				yield return typeof(IndicatorReading);
				yield return typeof(MeasurementPointReading);
				yield return typeof(WorkRequest);
				yield return typeof(RequestForWork);
				yield return typeof(DataCollectionSet);
				yield return typeof(Image);
			}
		}

		/// <summary>
		/// Returns the transaction types in a map of class name to type.
		/// </summary>
		public static Dictionary<string, System.Type> ClassMap =>
			TransactionTypes.ToDictionary(t => t.GetAttribute<CreatesUploadTransactionAttribute>().ClassName);

		/// <summary>
		/// Applies all pending edit transactions to the local data.
		/// </summary>
		public static async Task ApplyChanges(this ISQLiteInstance sql, IEventTrace trace)
		{
			if (sql == null)
			{
				throw new ArgumentNullException(nameof(sql));
			}

			var transactions = await sql.GetTable<UploadTransaction>(t => t.TransactionType == UploadTransaction.TransactionTypes.Modification);
			// Edits are applied oldest first, so the most recent edit to a field is the one that
			// remains.
			foreach (var transaction in transactions.OrderBy(t => t.DateAndTime))
			{
				await sql.ApplyChange(transaction, ClassMap, trace);
			}
		}

		public static async Task ApplyChange(this ISQLiteInstance sql, UploadTransaction trans, Dictionary<string, Type> typeMap, IEventTrace trace)
		{
			if (sql == null)
			{
				throw new ArgumentNullException(nameof(sql));
			}

			if (trans == null)
			{
				throw new ArgumentNullException(nameof(trans));
			}

			if (typeMap == null)
			{
				throw new ArgumentNullException(nameof(typeMap));
			}

			Type typeToModify;
			try
			{
				// A class name missing from the map is recorded and skipped, so the other
				// transactions still apply.
				typeToModify = typeMap[trans.ClassName];
			}
			catch (KeyNotFoundException knf)
			{
				trace.TrackException(knf);
				return;
			}

			var serializer = new DataContractSerializer(typeToModify);
			Persistent modifiedObjectCopy;
			using (var sr = new StringReader(trans.XML))
			using (var xmlReader = new XmlTextReader(sr) { DtdProcessing = DtdProcessing.Prohibit })
			{
				modifiedObjectCopy = serializer.ReadObject(xmlReader) as Persistent;
			}

			// Objects no longer in the database are skipped silently.
			var objectToModify = await sql.FindWithChildren(Guid.Parse(trans.UniversalIDOfTheInstance), typeToModify);

			if (objectToModify != null)
			{
				CopyDataMembers(typeToModify, modifiedObjectCopy, objectToModify);
				await sql.InsertOrReplaceWithReferencesOne(objectToModify);
				// The flag is cleared only after the write, so re-applying an edit does not itself
				// count as a new change.
				objectToModify.IsChanged = false;
			}
		}

		private static void CopyDataMembers(Type copyType, Persistent modifiedObjectCopy, Persistent objectToModify)
		{
			if (modifiedObjectCopy == null)
			{
				throw new ArgumentNullException(nameof(modifiedObjectCopy));
			}

			if (objectToModify == null)
			{
				throw new ArgumentNullException(nameof(objectToModify));
			}

			if (modifiedObjectCopy.GetType() != copyType)
			{
				throw new ArgumentException(
					"modifiedObjectCopy is " + modifiedObjectCopy.GetType().FullName + " and we expected " +
					copyType.FullName);
			}

			if (objectToModify.GetType() != copyType)
			{
				throw new ArgumentException(
					"objectToModify is " + objectToModify.GetType().FullName + " and we expected " +
					copyType.FullName);
			}

			// Every DataMember property is copied between Loading = true and StopLoading, and both
			// objects must be exactly the mapped type.
			objectToModify.Loading = true;
			var properties = copyType.GetProperties<DataMemberAttribute>();
			foreach (var pi in properties)
			{
				var valueToUpdateTo = pi.GetValue(modifiedObjectCopy);
				pi.SetValue(objectToModify, valueToUpdateTo);
			}

			objectToModify.StopLoading();
		}

		private static async Task CreateAndSaveUploadTransactionsAsync<T>(
			ISQLiteInstance sql,
			IEnumerable<T> items,
			Guid groupId,
			Employee currentEmployee)
			where T : Persistent
		{
			// The selected MobilePC may be absent. In that case the transactions carry no computer
			// and no site.
			var currentComputer = (await sql.GetPersistentTable<MobilePC>(x => x.Selected)).FirstOrDefault();
			var transactions = await CreateUploadTransactionsAsync(items, groupId, currentEmployee, currentComputer);
			await sql.InsertOrReplaceAllWithReferencesOne(transactions);
		}

		private static Task<IEnumerable<UploadTransaction>> CreateUploadTransactionsAsync<T>(
			IEnumerable<T> items,
			Guid groupId,
			Employee currentEmployee,
			MobilePC currentComputer)
			where T : Persistent
		{
			// Reading and serializing run on a worker thread.
			return Task.Run(() =>
			{
				// Go through all the changed items and create an upload transaction for it
				return CreateUploadTransactions(items, groupId, currentEmployee, currentComputer);
			});
		}

		private static IEnumerable<UploadTransaction> CreateUploadTransactions<T>(
			IEnumerable<T> items,
			Guid groupId,
			Employee currentEmployee, // we take these in as it's possible the caller has the correct items (i.e. if they are in memory) but not in the DB
			MobilePC currentComputer)
			where T : Persistent
		{
			var transactions = new List<UploadTransaction>();
			foreach (var toPost in items)
			{
				var utMetaData = toPost.GetType()?.GetAttribute<CreatesUploadTransactionAttribute>();
				if (utMetaData != null)
				{
					var serializer = new DataContractSerializer(toPost?.GetType());
					transactions.Add(CreateUploadTransaction(toPost, groupId, currentEmployee, currentComputer, serializer, utMetaData));

					// We need to make sure nothing adds in another
					toPost.IsNew = false;
				}
			}

			return transactions;
		}

		public static UploadTransaction CreateUploadTransaction<T>(this T item, Guid groupId, Employee currentEmployee, MobilePC currentComputer) where T : Persistent
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item));
			}

			var utMetaData = item.GetType().GetAttribute<CreatesUploadTransactionAttribute>() ??
							 throw new ArgumentException(string.Format("{0} does not have the attribute {1}",
								 item.GetType(), nameof(CreatesUploadTransactionAttribute)));
			var serializer = new DataContractSerializer(item.GetType());
			return CreateUploadTransaction(item, groupId, currentEmployee, currentComputer, serializer, utMetaData);
		}

		private static UploadTransaction CreateUploadTransaction<T>(T item, Guid groupId, Employee currentEmployee,
			MobilePC currentComputer, DataContractSerializer serializer,
			CreatesUploadTransactionAttribute utMetaData) where T : Persistent
		{
			var generated = false;
			if (item is MeasurementPointReading measurementPointReading)
			{
				generated = measurementPointReading.Generated;
			}

			var processLast = false;
			// Readings with several measurement points are flagged ProcessLast.
			if (item is IndicatorReading ir &&
				ir.IndicatorToRead?.HasMultipleMeasurementPoints == true)
			{
				processLast = true;
			}

			var ut = new UploadTransaction
			{
				UniversalID = Guid.NewGuid(),
				ActionTakenByEmployee = currentEmployee,
				ClassName = utMetaData.ClassName,
				DateAndTime = DateTime.UtcNow,
				LastUpdatedOn = DateTime.UtcNow,
				GroupId = groupId,
				MobileComputer = currentComputer,
				Site = currentComputer?.Site,
				TransactionType =
					item.IsNew ? UploadTransaction.TransactionTypes.Creation : UploadTransaction.TransactionTypes.Modification,
				UniversalIDOfTheInstance = item.UniversalID.ToString(),
				Generated = generated,
				ProcessLast = processLast
			};

			var document = Serialize(item, serializer);

			if (item is IndicatorReading indicatorReading)
			{
				if (indicatorReading.UOMIdentifier != null)
				{
					// When a UOM is chosen but no value has been collected, an empty
					// ValueCollectedQuantity element is added to the XML.
					if (!indicatorReading.ValueCollected.HasValue)
					{
						// They have chosen UOM's so we need to add in the value collected quantity as we don't hold it
						document.Root.Add(new XElement("ValueCollectedQuantity"));
					}
				}

				// The children of FluidSampleInfo are moved into a new DotNetFluidSampleInfo
				// element marked AddOrUpdate. They are copied to a list first because they are
				// removed before being re-added.
				var fluidSampleInfo = document.Descendants().FirstOrDefault(element => element.Name == "FluidSampleInfo");
				if (fluidSampleInfo != null)
				{
					var descendants = fluidSampleInfo.Descendants().ToList();
					fluidSampleInfo.Descendants().Remove();
					fluidSampleInfo.Add(new XElement("DotNetFluidSampleInfo"));
					var renameElement =
						document.Descendants().FirstOrDefault(element => element.Name == "DotNetFluidSampleInfo");
					renameElement.SetAttributeValue("Action", "AddOrUpdate");
					foreach (var descendant in descendants)
					{
						renameElement.Add(descendant);
					}
				}
			}

			ut.XML = document.ToString();
			return ut;
		}

		private static XDocument Serialize<T>(T item, DataContractSerializer serializer) where T : Persistent
		{
			XDocument document;
			using (MemoryStream ms = new MemoryStream())
			{
				using (XmlDictionaryWriter dictionaryWriter =
					XmlDictionaryWriter.CreateTextWriter(ms, System.Text.Encoding.UTF8, false))
				{
					serializer.WriteObject(dictionaryWriter, item);
				}

				// The stream is rewound so XDocument reads from the start of what was just
				// written.
				ms.Position = 0;
				document = XDocument.Load(ms);
			}

			// Only the root is marked AddOrUpdate here. Nested elements get the mark only where it
			// is added explicitly.
			document.Root.SetAttributeValue("Action", "AddOrUpdate");
			return document;
		}


		/// <summary>
		/// Clears a downloaded checksheet down to reading values so it's closer to what it was initially.
		/// </summary>
		public static async Task ClearDownloadedChecksheet(this ISQLiteInstance sql, CheckSheet checksheet, IEventTrace trace)
		{
			if (sql == null)
			{
				throw new ArgumentNullException(nameof(sql));
			}

			if (checksheet == null)
			{
				throw new ArgumentNullException(nameof(checksheet));
			};

			foreach (var reading in checksheet.Readings)
			{
				// Photos are deleted before the loop below sets Photos to null, which would
				// otherwise lose the references to them.
				await DeletePhotosFromDatabase(sql, reading.Photos);
				foreach (var measurementPointReading in reading.MeasurementPointReadings)
				{
					await DeletePhotosFromDatabase(sql, measurementPointReading.Photos);
				}
			}

			checksheet.Readings.ForEach(x =>
			{
				x.ValueCollected = null;
				x.CurrentState = null;
				x.Notes = null;
				x.CollectedBy = null;
				x.DateAndTimeCollected = null;
				x.Fixed = null;
				x.Photos = null;
				// Readings are marked changed so InsertOrReplaceChanged writes the cleared values.
				x.IsChanged = true;
				x.IsSelected = false;

				x.MeasurementPointReadings?.ForEach(m =>
				{
					m.ValueCollected = null;
					m.State = null;
					m.Notes = null;
					m.DateCollected = null;
					m.Fixed = null;
					m.Photos = null;
					m.IsChanged = true;
				});
			});

			// Every pending transaction in this checksheet's group is dropped, so none of the
			// cleared work is uploaded.
			var transactions = await sql.GetPersistentTable<UploadTransaction>(x => x.GroupId == checksheet.UniversalID);
			await sql.RemoveAll(transactions);
			await sql.InsertOrReplaceChanged(checksheet);
			trace.TrackEvent<IUploadsChecksheets>("Clearing checksheet");
		}

		/// <summary>
		/// Clears a local checksheet down to it's default for date collected.
		/// </summary>
		public static async Task ClearLocalChecksheet(this ISQLiteInstance sql, CheckSheet checksheet, IEventTrace trace)
		{
			if (sql == null)
			{
				throw new ArgumentNullException(nameof(sql));
			}

			if (checksheet == null)
			{
				throw new ArgumentNullException(nameof(checksheet));
			}

			// Delete the measurement point readings and indicator readings
			var mpr = checksheet.Readings.Where(x => x.MeasurementPointReadings != null && x.MeasurementPointReadings.Count > 0).SelectMany(y => y.MeasurementPointReadings);
			// Measurement point readings are removed first, and then their indicator readings.
			await sql.RemoveAll(mpr);
			await sql.RemoveAll(checksheet.Readings);

			if (checksheet?.CollectedForDataCollectionSet?.LocalChecksheet != null)
			{
				// The set's link to this checksheet is cleared before the set is saved, so the
				// saved set no longer points to the removed checksheet.
				checksheet.CollectedForDataCollectionSet.LocalChecksheet = null;
			}

			await sql.Remove<CheckSheet>(checksheet.UniversalID);
			await sql.InsertOrReplaceWithReferencesOne(checksheet.CollectedForDataCollectionSet);
			trace.TrackEvent<IUploadsChecksheets>("Clearing checksheet");
		}

		/// <summary>
		/// Remove a list of photos including photos stored as DB instances.  
		/// </summary>
		public static async Task DeletePhotosFromDatabase(this ISQLiteInstance sql, ObservableCollection<Image> photos)
		{
			if (photos == null)
			{
				return;
			}

			foreach (var photo in photos)
			{
				var photoID = photo.UniversalID.ToString();
				var transaction =
					(await sql.GetPersistentTable<UploadTransaction>(x => x.UniversalIDOfTheInstance == photoID))
					.FirstOrDefault();
				if (transaction != null)
				{
					await sql.Remove<UploadTransaction>(transaction.UniversalID);
				}
				await sql.Remove<Image>(photo.UniversalID);
			}
		}
	}
}
