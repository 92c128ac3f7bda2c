/*
 * Shows the photos of one inspection item as a list and keeps that list in step with what the
 * photo viewer hands back. Initialize drops photos whose files are gone and wraps the rest in
 * ImagePageModel objects held in PhotosList, with PhotosToDisplay as a separate copy. Tapping a
 * photo records it in SelectedPhoto and pushes PhotoViewerPageModel. When the viewer returns,
 * ReverseInitialize either removes a deleted photo at once and deletes its database rows, or sets
 * PhotoReturned so that the next ViewIsAppearingAsync swaps the old entry for the returned one.
 * The page pops itself once nothing is left to display.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Gallenex.Mobile.Core.Collections;
using Gallenex.Mobile.Core.Interfaces;

using Gallenex.Mobile.Inspections.Interfaces;
using Gallenex.Mobile.Inspections.Collections;
using Gallenex.Mobile.Core.Model;

namespace Gallenex.Mobile.Inspections.PageModels
{
    public sealed class PhotoListPageModel : BaseInspectionsPageModel<IPhotoItemPageModel, ImagePageModel>
    {
        public IAsyncCommand ItemClickedCommand { get; }

        private IPhotoItemPageModel photoItem;
        public IPhotoItemPageModel PhotoItem
        {
            get => photoItem;
            private set
            {
                if (System.Object.Equals(photoItem, value))
                    return;
                photoItem = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Typed as ObservableCollection, but Initialize stores an ObservableRangeCollection here;
        /// this is the working list that removals and replacements act on.
        /// </summary>
        private ObservableCollection<ImagePageModel> photosList = new ObservableCollection<ImagePageModel>();
        public ObservableCollection<ImagePageModel> PhotosList
        {
            get => photosList;
            set
            {
                if (Object.Equals(photosList, value))
                    return;
                photosList = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Rebuilt from PhotosList after each change rather than edited in place, so both lists
        /// hold the same items but are different collections.
        /// </summary>
        private ObservableRangeCollection<ImagePageModel> photosToDisplay = new ObservableRangeCollection<ImagePageModel>();
        public ObservableRangeCollection<ImagePageModel> PhotosToDisplay
        {
            get => photosToDisplay;
            set
            {
                if (Object.Equals(photosToDisplay, value))
                    return;
                photosToDisplay = value;
                OnPropertyChanged();
            }
        }

        public IFile File { get; }

        private bool photoReturned;
        public bool PhotoReturned
        {
            get => photoReturned;
            set
            {
                if (photoReturned == value)
                    return;

                photoReturned = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The entry last tapped; ViewIsAppearingAsync removes it when a replacement comes back, so
        /// it must still be the entry that was opened in the viewer.
        /// </summary>
        private ImagePageModel selectedPhoto;
        public ImagePageModel SelectedPhoto
        {
            get => selectedPhoto;
            set
            {
                if (Object.Equals(selectedPhoto, value))
                    return;
                selectedPhoto = value;
                OnPropertyChanged();
            }
        }

        private ImagePageModel returnedPhoto;
        public ImagePageModel ReturnedPhoto
        {
            get => returnedPhoto;
            set
            {
                if (Object.Equals(returnedPhoto, value))
                    return;
                returnedPhoto = value;
                OnPropertyChanged();
            }
        }

        public PhotoListPageModel(ILoginProvider loginProvider, ISQLiteInstance db, IEventTrace trace, IUsageTimer usageTimer,
            IPlatform platform, IUserSettings userSettings, IIOC ioc, IFile file)
        : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc)
        {
            ItemClickedCommand = AddCommand<ImagePageModel>((photo) => ItemClicked(photo));
            File = file;
        }

        public override void Initialize(IPhotoItemPageModel initData)
        {
            base.Initialize(initData);
            PhotoItem = initData;
            bool notExist = false;
            // Iterating a ToList snapshot lets items be removed from PhotoItem.Photos inside the
            // loop without breaking the enumeration.
            foreach (var item in PhotoItem.Photos.ToList().Where(i => !File.Exists(i.FileName)))
            {
                notExist = true;
                if (PhotoItem.Photos.Contains(item))
                    PhotoItem.Photos.Remove(item);
            }
            // One message covers any number of missing files.
            if (notExist)
                ErrorMessage = Resources.PhotosNotFoundMessage;

            //setup the page with the selected photos
            PhotosList = new ObservableRangeCollection<ImagePageModel>(PhotoItem.Photos.Select(x => new ImagePageModel(x, UserSettings)));
            PhotosToDisplay = new ObservableRangeCollection<ImagePageModel>(PhotosList);
        }

        public override async Task ViewIsAppearingAsync()
        {
            await base.ViewIsAppearingAsync();
            // PhotoReturned is set by ReverseInitialize whenever a photo comes back without being
            // deleted, so this branch swaps the old entry for the returned one after a view,
            // rotate, rename or edit.
            if (PhotoReturned)
            {
                // The returned entry is appended rather than put back at its old index: with [A,
                // B, C] and A returned as A2, the list becomes [B, C, A2].
                PhotosList?.Remove(SelectedPhoto);
                PhotosList?.Add(ReturnedPhoto);

                // PhotoItem.Photos is kept matching PhotosList by swapping the underlying Item
                // objects the same way.
                PhotoItem?.Photos?.Remove(SelectedPhoto.Item);
                PhotoItem?.Photos?.Add(ReturnedPhoto.Item);

                // Setting null first raises a change for an empty binding before the new
                // collection is assigned, so the bound view drops the old collection before it
                // receives the rebuilt one.
                PhotosToDisplay = null;
                PhotosToDisplay = new ObservableRangeCollection<ImagePageModel>(PhotosList);

                // The selection is found again by UniversalID, so it lands on the returned entry.
                SelectedPhoto = PhotosList.FirstOrDefault(x => x.Item.UniversalID == ReturnedPhoto.Item.UniversalID);
                PhotoReturned = false;
            }

            // Cleared on every appearance, whether or not a swap happened.
            ReturnedPhoto = null;

        }
		public override void ReverseInitialize(ImagePageModel returnedData)
        {
            base.ReverseInitialize(returnedData);
            ReturnedPhoto = returnedData;

            // A returned photo is treated as deleted only when it has bytes and IsDeleted is set;
            // any other return sets PhotoReturned for the swap on the next appearance.
            if (ReturnedPhoto?.Item?.Photo != null && ReturnedPhoto.Item.IsDeleted)
            {
                PhotosList.Remove(ReturnedPhoto);
                PhotoItem?.Photos.Remove(ReturnedPhoto.Item);
                PhotosToDisplay = null;
                PhotosToDisplay = new ObservableRangeCollection<ImagePageModel>(PhotosList);
                SelectedPhoto = null;
                // AsyncContext.Run blocks until DeleteFromDatabase finishes, which reads
                // ReturnedPhoto while it is still set here.
                Nito.AsyncEx.AsyncContext.Run(() => DeleteFromDatabase());
            }
            else
                PhotoReturned = true;

            // Runs after either branch, so removing the last photo also closes this page.
            if (!PhotosToDisplay.Any())
                PopPageModel(false, true);
        }

        public async Task DeleteFromDatabase()
        {
            // Loads every UploadTransaction row and compares them with the photo by turning each
            // stored UniversalIDOfTheInstance string into a Guid.
            var trans = (await SQL.GetPersistentTable<UploadTransaction>(null, true)).Where(x=>new Guid(x.UniversalIDOfTheInstance) == ReturnedPhoto.Item.UniversalID);
            // Only the first matching transaction is removed.
            UploadTransaction t = trans.FirstOrDefault();
            if(t != null)
                await SQL.Remove<UploadTransaction>(t.UniversalID);

            if (ReturnedPhoto != null)
                await SQL.Remove<Model.Image>(ReturnedPhoto.Item.UniversalID);
        }

        public async Task ItemClicked(ImagePageModel photo)
        {
            SelectedPhoto = photo;
            // Select is deferred, so the names are read from PhotosList when the viewer enumerates
            // them, not at the moment of the tap.
            var takenNames = PhotosList.Select(p => p.Item.PhotoName);

            await this.PushPageModel<PhotoViewerPageModel, PhotoViewerInformation>(new PhotoViewerInformation(photo, takenNames));
        }
    }
}
