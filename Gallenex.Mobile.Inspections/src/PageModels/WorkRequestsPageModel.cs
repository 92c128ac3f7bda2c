/*
 * Backs a page for creating or editing a work request against an asset from a checksheet.
 * Initialize takes the passed-in request, checksheet and existing flag, builds the asset list and
 * picks an asset. ViewIsAppearingAsync then creates a new request when none with an id was passed.
 * OK copies the typed title and description onto Item and saves it in one of two forms, chosen by
 * the selected asset's site. Delete removes it only after confirmation. The photo commands hand
 * this model to the media and photo-list code as the holder of Photos and PhotoPrefix.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Extensions;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Inspections.Collections;
using Gallenex.Mobile.Inspections.Extensions;
using Gallenex.Mobile.Inspections.Interfaces;
using Gallenex.Mobile.Inspections.Model;
using Xamarin.Forms;
using Image = Gallenex.Mobile.Inspections.Model.Image;

namespace Gallenex.Mobile.Inspections.PageModels
{
    public class WorkRequestsPageModel : BaseInspectionsPageModel<WorkRequestInformation, object>, IListItem<WorkRequest>, IPhotoItemPageModel
    {
        private string _requestTitle;

        public string RequestTitle
        {
            get => _requestTitle;
            set
            {
                if (string.Equals(_requestTitle, value, StringComparison.Ordinal)) return;
                _requestTitle = value;
                OnPropertyChanged();
            }
        }

        private string _requestDescription;

        public string RequestDescription
        {
            get => _requestDescription;
            set
            {
                if (string.Equals(_requestDescription, value, StringComparison.Ordinal)) return;
                _requestDescription = value;
                OnPropertyChanged();
            }
        }

        private string _workRequestTitle;

        public string WorkRequestTitle
        {
            get => _workRequestTitle;
            set
            {
                if (string.Equals(_workRequestTitle, value, StringComparison.Ordinal)) return;
                _workRequestTitle = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Follows SelectedAsset, whose setter raises change notifications for this, EditPageTitle,
        /// IsWorkRequest and ShowPictureButton. With no asset, or an asset with no site, it falls
        /// back to the request-for-work title.
        /// </summary>
        public string PageTitle =>
            IsWorkRequest ? Resources.WorkRequestPageTitle : Resources.RequestForWorkPageTitle;

        public string EditPageTitle =>
            IsWorkRequest ? Resources.WorkRequestExisting : Resources.RequestForWorkExisting;

        /// <summary>
        /// Needs both the site flag and the server flag, so a site that supports work requests
        /// still shows no button if the server lacks photo support.
        /// </summary>
        public bool ShowPictureButton => IsWorkRequest && ServerFlags.SupportsWorkRequestPhoto;

        /// <summary>
        /// Reads Item.Title, which only OK or an existing request fills in. The text typed into
        /// RequestTitle does not appear here until OK copies it across.
        /// </summary>
        public string PhotoPrefix => Item.Title;

        /// <summary>
        /// Uses SupportsWorkRequest, while OkAsync chooses its storage form from
        /// SupportsRequestForWork. Titles and the photo button can therefore follow a different
        /// flag than the saved type does.
        /// </summary>
        public bool IsWorkRequest => SelectedAsset?.Site?.SupportsWorkRequest == true;
        private CheckSheet _checksheet;

        public CheckSheet Checksheet
        {
            get => _checksheet;
            set
            {
                if (Equals(_checksheet, value)) return;
                _checksheet = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Built by Initialize and never cleared, so each Initialize call appends to it.
        /// </summary>
        public List<Asset> Assets { get; } = new List<Asset>();

        private Asset _selectedAsset;

        public Asset SelectedAsset
        {
            get => _selectedAsset;
            set
            {
                if (Equals(_selectedAsset, value)) return;
                _selectedAsset = value;
                OnPropertyChanged(nameof(IsWorkRequest));
                OnPropertyChanged(nameof(PageTitle));
                OnPropertyChanged(nameof(EditPageTitle));
                OnPropertyChanged(nameof(ShowPictureButton));
                OnPropertyChanged();
            }
        }

        private IPermissionChecker _permissionChecker;

        public IPermissionChecker PermissionChecker
        {
            get => _permissionChecker;
            set
            {
                if (Equals(_permissionChecker, value)) return;
                _permissionChecker = value;
                OnPropertyChanged();
            }
        }
        public WorkRequestsPageModel(ILoginProvider loginProvider, ISQLiteInstance db, IEventTrace trace,
            IUsageTimer usageTimer, IPlatform platform, IUserSettings userSettings, IServerFlags serverFlags, IIOC ioc,
            Settings currentSettings, IMedia media, IPermissionChecker permissions, IImageManager imageManager, IFile file)
            : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc)
        {
            // Each handler is registered through AddCommand under its property name. The photo
            // commands call public methods that other code can also call directly.
            OkCommand = AddCommand(OkAsync, nameof(OkCommand));
            CancelCommand = AddCommand(CancelAsync, nameof(CancelCommand));
            DeleteCommand = AddCommand(DeleteAsync, nameof(DeleteCommand));
            WorkRequestTakePhotoCommand = AddCommand(TakePhotoAsync, nameof(WorkRequestTakePhotoCommand));
            WorkRequestViewPhotoCommand = AddCommand(PushPhotoList, nameof(WorkRequestViewPhotoCommand));
            // A starting title only. The title bound through WorkRequestTitle is worked out in
            // Initialize once an asset is known.
            Title = Resources.WorkRequestPageTitle;
            CurrentSettings = currentSettings;
            ServerFlags = serverFlags;
            Media = media;
            PermissionChecker = permissions;
            ImageManager = imageManager;
            File = file;
        }
        public IMedia Media { get; }
        public IImageManager ImageManager { get; }
        public IFile File { get; }
        /// <summary>
        /// Reads and writes straight through to Item.Photos, so there is no separate copy here.
        /// Replacing Item raises a change notification for this property.
        /// </summary>
        public ObservableCollection<Image> Photos
        {
            get => Item.Photos;
            set
            {
                if (Equals(Photos, value)) return;
                Item.Photos = value;
                OnPropertyChanged();
            }
        }

        private MobilePC _currentMobileComputer;

        public MobilePC CurrentMobileComputer
        {
            get => _currentMobileComputer;
            protected set
            {
                if (Equals(_currentMobileComputer, value)) return;
                _currentMobileComputer = value;
                OnPropertyChanged();
            }
        }
        public IAsyncCommand OkCommand { get; }
        public IAsyncCommand CancelCommand { get; }
        public IAsyncCommand DeleteCommand { get; }
        public IAsyncCommand WorkRequestTakePhotoCommand { get; }
        public IAsyncCommand WorkRequestViewPhotoCommand { get; }
        public IServerFlags ServerFlags { get; }
        public Settings CurrentSettings { get; }
        public override async Task ViewIsAppearingAsync()
        {
            await base.ViewIsAppearingAsync();
            // An id here means Initialize passed in a request, which is kept as it is. Otherwise a
            // new locally created request is made on the asset selected at that moment, with a
            // fresh id and a UTC creation time.
            if (Item?.UniversalID.HasValue == true) return;
            Item = new WorkRequest
            {
                AssetToWorkOn = SelectedAsset,
                UniversalID = Guid.NewGuid(),
                IsNew = true,
                CreatedOn = DateTime.UtcNow,
                CreatedLocally = true
            };
        }

        private WorkRequest _item;
        public WorkRequest Item
        {
            get => _item;
            set
            {
                if (Equals(_item, value)) return;
                // Dependent properties are notified as well, because PhotoPrefix, Photos and
                // ItemGuid all read through _item.
                _item = value;
                OnPropertyChanged(nameof(PhotoPrefix));
                OnPropertyChanged(nameof(Photos));
                OnPropertyChanged(nameof(ItemGuid));
                OnPropertyChanged();
            }
        }

        public Guid? ItemGuid => Item?.UniversalID;

        private bool _existingWorkRequest;

        public bool ExistingWorkRequest
        {
            get => _existingWorkRequest;
            set
            {
                if (_existingWorkRequest == value) return;
                _existingWorkRequest = value;
                OnPropertyChanged();
            }
        }

        private bool _existingPhoto;

        public bool ExistingPhoto
        {
            get => _existingPhoto;
            set
            {
                if (_existingPhoto == value) return;
                _existingPhoto = value;
                OnPropertyChanged();
            }
        }

        private bool _showDelete;
        public bool ShowDelete
        {
            get => _showDelete;
            set
            {
                if (_showDelete == value) return;
                _showDelete = value;
                OnPropertyChanged();
            }
        }
        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                OnPropertyChanged(nameof(BorderColour));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raised by the IsSelected setter, so list borders repaint when selection changes. The
        /// colour is read from the theme active at that moment.
        /// </summary>
        public Color BorderColour => IsSelected
            ? UserSettings.CurrentTheme.ListItemColourSelected
            : UserSettings.CurrentTheme.ListItemColourUnselected;

        /// <summary>
        /// A new icon is built on every read, taking the theme's current button colour.
        /// </summary>
        public FontImageSource WorkRequestPhotoIcon =>
            new FontImageSource {FontFamily = "FontAwesomeSolid", Glyph = "\uf030", Color = UserSettings.CurrentTheme.ButtonColour, Size = 50}; //Camera icon

        protected async Task OkAsync()
        {
            // With no selected asset, OK does nothing: no error is set and the page stays open.
            if (SelectedAsset != null)
            {
                // Both fields must contain non-whitespace text. For example, a title of "  " sets
                // the error and leaves Item untouched.
                if (string.IsNullOrWhiteSpace(RequestTitle) || string.IsNullOrWhiteSpace(RequestDescription))
                {
                    ErrorMessage = Resources.WorkRequestNoTitleOrDescriptionError;
                    return;
                }

                ErrorMessage = null;
                Item.Title = RequestTitle;
                Item.LongDescription = RequestDescription;
                // The requester is always overwritten with the current employee. This includes
                // existing requests, and the value is null when there are no settings.
                Item.Requester = CurrentSettings?.CurrentEmployee;
                Item.Site = SelectedAsset.Site;
                // A new request goes on the asset picked last; an existing one keeps its asset.
                if (!ExistingWorkRequest) Item.AssetToWorkOn = SelectedAsset;

                // The work request is wrapped in a RequestForWork built from Item, and that object
                // is stored and saved instead of Item. Sites without request-for-work support save
                // Item as it is.
                if (SelectedAsset?.Site?.SupportsRequestForWork == true)
                {
                    var requestForWork = new RequestForWork(Item);
                    // The record is inserted or replaced with its references first.
                    // SaveWorkRequestAsync then does the checksheet and photo processing, using
                    // the inspection photo size limit from settings.
                    await SQL.InsertOrReplaceWithReferencesOne(requestForWork);
                    await SQL.SaveWorkRequestAsync(requestForWork, Checksheet, CurrentSettings?.CurrentEmployee,
                        ImageManager, CurrentSettings?.InspectionPhotoMaxSize, File, Trace);
                }
                else
                {
                    await SQL.InsertOrReplaceWithReferencesOne(Item);
                    await SQL.SaveWorkRequestAsync(Item, Checksheet, CurrentSettings?.CurrentEmployee, ImageManager,
                        CurrentSettings?.InspectionPhotoMaxSize, File, Trace);
                }

                // The page is popped only after both awaits finish. A failing save leaves the page
                // open.
                await PopPageModel(false, true);
            }
        }

        protected async Task CancelAsync()
        {
            await PopPageModel(false, true);
        }

        protected async Task DeleteAsync()
        {
            // Returns at once unless the user picks the yes option.
            if (!await DisplayAlert(Resources.DeleteWorkRequestWarning, Resources.DeleteWorkRequestMessage,
                Resources.DeleteWorkRequestYes, Resources.DeleteWorkRequestNo)) return;
            // The item is removed from the table it was stored in: OK wraps it in a RequestForWork
            // only for sites that support requests for work.
            if (!(Item is RequestForWork))
                await SQL.DeleteItemAndTransactionsAsync(Item, Checksheet.UniversalID,
                    CurrentSettings?.CurrentEmployee);
            else
                await SQL.DeleteItemAndTransactionsAsync((RequestForWork) Item, Checksheet.UniversalID,
                    CurrentSettings?.CurrentEmployee);

            // Both the delete branches use Checksheet.UniversalID, so this path needs a checksheet
            // to be set.
            await PopPageModel(false, true);
        }

        public async Task TakePhotoAsync()
        {
            // Only a null title blocks a photo; an empty string passes through to the camera.
            if (RequestTitle == null)
            {
                NotificationMessage = Resources.WorkRequestPhotoRequestTitleNull;
                return;
            }
            // This model is passed as the photo item page model, giving the media code access to
            // Photos and PhotoPrefix.
            await Media.TakePhoto(PermissionChecker, CoreMethods, this, Platform, Trace, File);
            // After the photo, the whole checksheet is saved with the server's download and
            // auto-assign flags. This uses the user's maximum photo size, not the inspection size
            // that OK uses.
            await SQL.SaveCheckSheetAsync( ServerFlags.SupportsChecksheetDownload, ServerFlags.AutoAssignChecksheetLoggedinUser, Checksheet,CurrentSettings?.CurrentEmployee, ImageManager,UserSettings?.MaximumPhotoSize,  File, Trace);
        }
        public async Task PushPhotoList()
        {
            // Passes this model as the IPhotoItemPageModel, so the photo list works on this
            // request's Photos.
            await this.PushPageModel<PhotoListPageModel, IPhotoItemPageModel>(this, false, true);
        }

        public override void Initialize(WorkRequestInformation initData)
        {
            // Null init data is rejected before the base initialisation runs.
            if (initData == null) throw new ArgumentNullException(nameof(initData));
            base.Initialize(initData);
            Checksheet = initData.Checksheet;
            CurrentMobileComputer = initData.MobilePC;
            Item = initData.WorkRequest;
            ExistingWorkRequest = initData.IsExisting;
            // When Item is null, the first test is false and the count is never read.
            ExistingPhoto = Item?.Photos != null && Item?.Photos.Count > 0;
            
            if (Checksheet != null)
            {
                // The task's own asset goes first, ahead of the assets found from readings.
                if (Checksheet.CreatedFromTask?.TaskAsset != null) Assets.Add(Checksheet.CreatedFromTask.TaskAsset);
                
                // Readings are reduced to one per parent asset id, then sorted by NumberAndTitle.
                // For example, readings on assets B, A, B give A, B. All readings with no
                // indicator or parent share a null key and yield one null entry.
                var relatedAssets = Checksheet.Readings
                    .DistinctBy(x => x.IndicatorToRead?.ParentAsset?.UniversalID)
                    .Select(y => y.IndicatorToRead?.ParentAsset).OrderBy(z => z?.NumberAndTitle).ToList();
                Assets.AddRange(relatedAssets);

                // The asset of the currently selected reading wins. Failing that, the first list
                // entry is used, which is the task asset when it exists.
                SelectedAsset = Checksheet.SelectedReading?.IndicatorToRead?.ParentAsset ?? Assets.FirstOrDefault();
            }
            // This must run after SelectedAsset is set, because PageTitle and EditPageTitle both
            // depend on the asset's site.
            WorkRequestTitle = !ExistingWorkRequest ? PageTitle : EditPageTitle;

            // Only a request that already has an id pre-fills the form. Delete is offered only
            // when that request was created on this device and opened as existing.
            if (Item?.UniversalID != null)
            {
                RequestTitle = Item.Title;
                RequestDescription = Item.LongDescription;
                ShowDelete = Item.CreatedLocally && initData.IsExisting;
            }
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only SelectedAsset changes are passed on, along with a PageTitle notification.
            if (e.PropertyName != nameof(SelectedAsset)) return;

            OnPropertyChanged(e.PropertyName);
            OnPropertyChanged(nameof(PageTitle));
        }

        /// <summary>
        /// Explicit interface member exposing the base class's UserSettings to IListItem consumers.
        /// </summary>
        IUserSettings IListItem<WorkRequest>.UserSettings => UserSettings;
    }
}
