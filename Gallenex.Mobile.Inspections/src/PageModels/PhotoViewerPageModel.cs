/*
 * Holds two page models: a viewer for one inspection photo and a panel for a previous indicator
 * reading. PhotoViewerPageModel receives the photo and the names already in use, snapshots the
 * photo's file name and bytes, and then lets the user delete, rotate, edit, annotate or rename it.
 * Each rotate or edit writes the bytes to a freshly named file and saves the Image row. Ok and
 * Delete pop back handing the ImagePageModel to the page below, while Cancel first restores the
 * snapshot if anything was changed. PreviousReadingPageModel derives its visibility flags and
 * value text from Item, and its Item setter raises change events for all of them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Collections;

using Gallenex.Mobile.Inspections.Model;
using Gallenex.Mobile.Inspections.Collections;
using Gallenex.Mobile.Inspections.Interfaces;

using Gallenex.Mobile.Core.PageModels;
using ColorPicker.Sliders;
using Gallenex.Mobile.Core.Model;
using System.IO;

namespace Gallenex.Mobile.Inspections.PageModels
{
    public sealed class PhotoViewerPageModel : BaseInspectionsPageModel<Collections.PhotoViewerInformation, Model.Image>
    {
        private int? position;
        public int? Position
        {
            get => position;
            set
            {
                if (Nullable.Equals(position, value))
                    return;
                position = value;
                OnPropertyChanged();
                // Every change of Position checks that the photo's file still exists; if it is
                // missing, the error is shown and DeletePhotoCommand marks the photo deleted and
                // pops the page.
                if (!File.Exists(ImagePageModel.Item.FileName))
                {
                    ErrorMessage = Resources.PhotosNotFoundMessage;
                    DeletePhotoCommand.Execute(null);
                }
            }
        }
        private ImagePageModel imagePageModel;
        public ImagePageModel ImagePageModel
        {
            get => imagePageModel;
            set
            {
                if (Object.Equals(imagePageModel, value))
                    return;
                imagePageModel = value;
                OnPropertyChanged();
            }
        }
        public IPhotoRotate PhotoRotation { get; }
        public IAsyncCommand DeletePhotoCommand { get; }
        public IAsyncCommand EditPhotoCommand { get; }
        public IAsyncCommand RotatePhotoCommand { get; }
        public IAsyncCommand EditCommentsCommand { get; }
        public IAsyncCommand EditNameCommand { get; }
        public IAsyncCommand OkCommand { get; }
        public IAsyncCommand CancelCommand { get; }

        public IFile File { get; }

        /// <summary>
        /// The file path at Initialize; CancelChanges passes it to GetNewFile to recreate the file.
        /// </summary>
        string originalFileName;
        public string OriginalFileName
        {
            get => originalFileName;
            set
            {
                if (string.Equals(originalFileName, value, StringComparison.Ordinal))
                    return;
                originalFileName = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// The bytes as they were at Initialize, written back by CancelChanges.
        /// </summary>
        byte[] originalPhoto;
        public byte[] OriginalPhoto
        {
            get => originalPhoto;
            set
            {
                if (Object.Equals(originalPhoto, value))
                    return;
                originalPhoto = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Set by rotate, edit and rename; CancelChanges rewrites the file and row only when it is
        /// true.
        /// </summary>
        bool isPhotoModified;
        public bool IsPhotoModified
        {
            get => isPhotoModified;
            set
            {
                if (isPhotoModified == value)
                    return;

                isPhotoModified = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The names of the photos in the list, passed on to the rename popup.
        /// </summary>
        private IEnumerable<string> takenNames;
        public IEnumerable<string> TakenNames
        {
            get => takenNames;
            set
            {
                if (Object.Equals(takenNames, value))
                    return;

                takenNames = value;
                OnPropertyChanged();
            }
        }


        public PhotoViewerPageModel(ILoginProvider loginProvider, ISQLiteInstance db, IEventTrace trace, IUsageTimer usageTimer,
            IPlatform platform, IUserSettings userSettings, IIOC ioc, IFile file, IPhotoRotate rotate)
        : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc)
        {
            DeletePhotoCommand = AddCommand(DeletePhoto);
            File = file;
            RotatePhotoCommand = AddCommand(RotatePhoto);
            EditPhotoCommand = AddCommand(EditPhoto);
            EditCommentsCommand = AddCommand(EditComments);
            EditNameCommand = AddCommand(EditName);
            OkCommand = AddCommand(OkChanges);
            CancelCommand = AddCommand(CancelChanges);
            PhotoRotation = rotate;
        }

        public override void Initialize(PhotoViewerInformation initData)
        {
            base.Initialize(initData);
            ImagePageModel = initData.Photo;
            TakenNames = initData.TakenNames;
            OriginalFileName = ImagePageModel.Item.FileName;
            // Only the save of a downloaded checksheet loads a photo's bytes; a photo of a checksheet
            // built on the device has them read from its file here, for rotate, edit and cancel.
            ImagePageModel.Item.Photo ??= System.IO.File.ReadAllBytes(ImagePageModel.Item.FileName);
            OriginalPhoto = ImagePageModel.Item.Photo;
        }

        public async Task DeletePhoto()
        {
            // IsDeleted is set before the pop, so PhotoListPageModel.ReverseInitialize takes its
            // delete branch when this model is handed back.
            ImagePageModel.Item.IsDeleted = true;
            // For a photo marked IsNew, its pending InspectionPhoto upload transaction is removed
            // here; the list page's DeleteFromDatabase then removes the Image row.
            if (ImagePageModel.Item.IsNew)
            {
                var idStr = ImagePageModel.Item.UniversalID.ToString();
                var photoTransactions = await SQL.GetPersistentTable<UploadTransaction>(x => x.ClassName == "InspectionPhoto" && x.UniversalIDOfTheInstance == idStr, true);
                var photoTransaction = (photoTransactions).FirstOrDefault();
                if (photoTransaction != null)
                    await SQL.Remove<UploadTransaction>(photoTransaction.UniversalID);
            }


            await PopPageModel(ImagePageModel, false, true);
        }
        public async Task RotatePhoto()
        {
            // The rotated bytes replace Item.Photo first, because WritePhotoToNewFile writes
            // whatever Item.Photo holds.
            ImagePageModel.Item.Photo = PhotoRotation.Rotate(ImagePageModel.Item.Photo);
            IsPhotoModified = true;
            // The order is bytes, then file, then row, so the saved FileName points at the file
            // that holds the rotated image.
            WritePhotoToNewFile();
            await SQL.InsertOrReplace(ImagePageModel.Item);
        }

        private void WritePhotoToNewFile()
        {
            // The current file is deleted before the new one is written. A PhotoPrefix of "Pump"
            // gives a name of "Pump " followed by a fresh Guid, so every write gets a name
            // different from the last.
            File.Delete(ImagePageModel.Item.FileName);
            string name = ImagePageModel.Item.PhotoPrefix + " " + Guid.NewGuid().ToString();
            // GetNewFile returns the path it wrote, which becomes the item's FileName.
            ImagePageModel.Item.FileName = File.GetNewFile(name, ImagePageModel.Item.Photo);
        }

        public async Task EditPhoto()
        {
            // The edited image comes back through ReverseInitialize at the end of this class.
            await PushPageModel<PhotoEditorPageModel, Image>(ImagePageModel.Item);
        }

        public async Task EditComments()
        {
            await PushPageModel<NotesPageModel, NotesInformation>(new NotesInformation(ImagePageModel.Item));
        }

        public async Task EditName()
        {
            // The popup gets the current name, the SetName callback and TakenNames; the rename
            // itself happens in SetName.
            await PushPopupPageModel<TextInputPageModel, TextInputInformation>(TextInputInformation.EditNameInformation(ImagePageModel.Item.PhotoName, SetName, TakenNames)
                , animate: true);
            ChildPageModel = null;
        }

        private async Task SetName(string name)
        {
            // oldPath must be read before PhotoName changes, because Item.FileName is read after
            // that assignment as the target of the move.
            var oldPath = ImagePageModel.Item.FileName;
            //rename the file
            ImagePageModel.Item.PhotoName = name;
            try
            {
                // Marked as modified before the move, so a later cancel rewrites the file from
                // OriginalPhoto under OriginalFileName.
                IsPhotoModified = true;
                System.IO.File.Move(oldPath, ImagePageModel.Item.FileName);
                await SQL.InsertOrReplace(ImagePageModel.Item);
            }
            catch (Exception ex)
            {
                // When the move went through and the save failed, the file goes back to the old path.
                if (!System.IO.File.Exists(oldPath) && System.IO.File.Exists(ImagePageModel.Item.FileName))
                    System.IO.File.Move(ImagePageModel.Item.FileName, oldPath);
                // FileName is set back to oldPath on every failure, including when the move itself
                // threw.
                ImagePageModel.Item.FileName = oldPath;
                string message;
                // ArgumentException gets the invalid-characters message and PathTooLongException
                // the too-long message; anything else, such as a failed save, gets the generic
                // one.
                switch (ex)
                {
                    case ArgumentException _:
                        message = Resources.PhotoViewerEditNameErrorMessageInvalidChars;
                        break;
                    case PathTooLongException _:
                        message = Resources.PhotoViewerEditNameErrorMessageTooLong;
                        break;
                    default:
                        message = Resources.PhotoViewerEditNameErrorMessageGeneric;
                        break;
                }
                await DisplayAlert(Resources.PhotoViewerEditNameErrorTitle, message, Resources.PhotoViewerEditNameErrorClose);
            }
        }

        private async Task OkChanges()
        {
            // The changes are already on disk and in the database, so Ok only hands the model
            // back.
            await PopPageModel(ImagePageModel, false, true);
        }
        private async Task CancelChanges()
        {
            // The current file is deleted, the original bytes are written to a new file built from
            // OriginalFileName and the row is saved before the model is handed back, so the list
            // swaps in the restored entry.
            if (IsPhotoModified)
            {
                File.Delete(ImagePageModel.Item.FileName);
                ImagePageModel.Item.FileName = File.GetNewFile(OriginalFileName, OriginalPhoto);
                ImagePageModel.Item.Photo = OriginalPhoto;
                await SQL.InsertOrReplace(ImagePageModel.Item);
                await PopPageModel(ImagePageModel, false, true);
                return;
            }

            // Without changes the page pops without handing anything back.
            await PopPageModel(false, true);
        }

		/// <summary>
		/// Receives the Image from PhotoEditorPageModel, takes only its bytes and follows the same
		/// write-and-save steps as RotatePhoto; being async void, its save is not awaited by
		/// whoever calls it.
		/// </summary>
		public async override void ReverseInitialize(Model.Image returnedData)
		{
            ImagePageModel.Item.Photo = returnedData.Photo;
            IsPhotoModified = true;
            WritePhotoToNewFile();
            await SQL.InsertOrReplace(ImagePageModel.Item);
		}
	}

    public sealed class PreviousReadingPageModel : BasePageModel<object, object>
    {
        private IndicatorReading item;
        public IndicatorReading Item
        {
            get => item;
            set
            {
                if (Object.Equals(item, value))
                    return;
                item = value;
                // Every computed property below reads Item, so each one is announced when Item
                // changes.
                OnPropertyChanged(nameof(StateNameVisible));
                OnPropertyChanged(nameof(ReadingAlarmTypeVisible));
                OnPropertyChanged(nameof(DateAndTimeCollectedVisible));
                OnPropertyChanged(nameof(EmployeeNameVisible));
                OnPropertyChanged(nameof(NotesVisible));
                OnPropertyChanged(nameof(ValueCollectedCombinedBinding));
                OnPropertyChanged(nameof(ValueCollectedCombinedVisible));
                OnPropertyChanged();
            }
        }
        public IAsyncCommand ViewNotesCommand { get; }

        private bool expanded;
        public bool Expanded
        {
            get => expanded;
            set
            {
                if (expanded == value)
                    return;
                expanded = value;
                OnPropertyChanged();
            }
        }

        public bool ValueCollectedCombinedVisible => ValueCollectedCombinedBinding != null && !String.IsNullOrWhiteSpace(ValueCollectedCombinedBinding);
        public bool StateNameVisible => Item?.CurrentState?.StateName != null && !String.IsNullOrWhiteSpace(Item.CurrentState.StateName);
        public bool ReadingAlarmTypeVisible => Item?.CurrentState?.AlarmTypeName != null && !String.IsNullOrWhiteSpace(Item.CurrentState.AlarmTypeName);
        public bool DateAndTimeCollectedVisible => Item?.DateAndTimeCollected != null;
        public bool EmployeeNameVisible => Item?.CollectedBy?.EmployeeName != null && !String.IsNullOrWhiteSpace(Item.CollectedBy.EmployeeName);
        public bool NotesVisible => Item?.Notes != null && !String.IsNullOrWhiteSpace(Item.Notes);
        public string ValueCollectedCombinedBinding => SetValueCollectedBinding();

        public PreviousReadingPageModel(ILoginProvider loginProvider, ISQLiteInstance db, IEventTrace trace, IUsageTimer usageTimer,
            IPlatform platform, IUserSettings userSettings, IIOC ioc)
            : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc)
        {
            // The notes command can run only while the reading's Notes is not null.
            ViewNotesCommand = AddCommand(PushPreviousNotes, () => Item?.Notes != null);
        }

        private async Task PushPreviousNotes()
        {
            ((IPageModel)PreviousPageModel.PreviousPageModel).ChildPageModel = this;
            await this.PushPageModel<TextViewerPageModel, TextViewerInformation>(new TextViewerInformation(Resources.PreviousNotes, Item?.Notes));
        }

        private string SetValueCollectedBinding()
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            // ValueCollectedCombined is used when it has text. Otherwise ValueCollected and
            // UOMIdentifier are joined by a space, so 12.5 and "psi" give "12.5 psi". With
            // neither, the result is an empty string and ValueCollectedCombinedVisible is false.
            if (Item?.ValueCollectedCombined != null && !String.IsNullOrWhiteSpace(Item.ValueCollectedCombined))
                stringBuilder.Append(Item.ValueCollectedCombined);
            else
                if (Item?.ValueCollected != null && !String.IsNullOrWhiteSpace(Item.UOMIdentifier))
            {
                stringBuilder.Append(Item.ValueCollected.ToString());
                stringBuilder.Append(' ');
                stringBuilder.Append(Item.UOMIdentifier);
            }
            return stringBuilder.ToString();
        }
    }
}
