using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.Services;
using Gallenex.Mobile.Inspections.Interfaces;
using Gallenex.Mobile.Inspections.Model;
using Gallenex.Mobile.Inspections.Services;
using FreshMvvm;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace Gallenex.Mobile.Inspections.Extensions
{
    /// <summary>
    /// Extension methods that gate photo capture or selection behind camera and storage checks and
    /// append the resulting image to the selected photo item.
    /// </summary>
    public static class MediaExtensions
    {
        /// <summary>
        /// Manage device camera and disk permissions and take a photo.
        /// </summary>
        /// <param name="media">The platform-specific instance implementing the IMedia interface.</param>
        /// <param name="permissions">The platform-specific instance implementing the IPermissionChecker interface.</param>
        /// <param name="coreMethods">The instance of IPageModelCoreMethods.</param>
        /// <param name="selectedPhotoItem">The instance of a Photo collection inside selected PhotoItem.</param>
        /// <param name="trace">The instance of IEventTrace.</param>
        public static async Task TakePhoto(this IMedia media, IPermissionChecker permissions, IPageModelCoreMethods coreMethods, IPhotoItemPageModel selectedPhotoItem, IPlatform platform, IEventTrace trace, IFile file)
        {
            // The check returns true on failure, so any denied permission or missing camera ends
            // the call silently with no photo added.
            if (await ParameterAndPermissionCheck(media, permissions, coreMethods, selectedPhotoItem, platform, trace, true))
            {
                return;
            }

            // Trace
            trace.TrackEvent<CustomMedia>("Taking a photo");

            //Built a unique fileName
            var guid = Guid.NewGuid();
            // Spaces in the prefix become underscores before the name is built; a null prefix
            // yields a name that starts with the underscore, for example "_3f2a...".
            var photoPrefix = selectedPhotoItem.PhotoPrefix?.Replace(' ', '_');
            // The same guid becomes the image's UniversalID, so the file name and the record stay
            // tied to each other.
            var rawFileName = $"{photoPrefix}_{guid}";

            // Take a photo
            var (fileResult, sanitisedPhotoName) = await media.CapturePhotoAsync(rawFileName, file);

            // Check if there's a photo
            if (fileResult is null)
            {
                // A null result means the capture produced no file, so nothing is recorded.
                return;
            }

            // The stored prefix keeps its original spaces, while the file name uses the
            // underscored form; the file name is the sanitised name returned by the media call,
            // not the raw name.
            var photoItemImage = new Image
            {
                FileName = sanitisedPhotoName
                , UniversalID = guid
                , DateTaken = DateTime.UtcNow
                , PhotoPrefix = selectedPhotoItem.PhotoPrefix
                , IsNew = true
                , IsChanged = true
            };
            // Added only after a file result exists, so every new entry in Photos has a file
            // behind it.
            selectedPhotoItem.Photos.Add(photoItemImage);
        }

        /// <summary>
        /// Manage device camera and disk permissions and pick a photo from gallery.
        /// </summary>
        /// <param name="media">The platform-specific instance implementing the IMedia interface.</param>
        /// <param name="permissions">The platform-specific instance implementing the IPermissionChecker interface.</param>
        /// <param name="coreMethods">The instance of IPageModelCoreMethods.</param>
        /// <param name="selectedPhotoItem">The instance of a Photo collection inside selected PhotoItem.</param>
        /// <param name="trace">The instance of IEventTrace.</param>
        public static async Task PickPhoto(this IMedia media, IPermissionChecker permissions, IPageModelCoreMethods coreMethods, IPhotoItemPageModel selectedPhotoItem, IPlatform platform, IEventTrace trace, IFile file)
        {
            // Passes false so that picking from the gallery needs no camera permission and works
            // on devices that cannot capture.
            if (await ParameterAndPermissionCheck(media, permissions, coreMethods, selectedPhotoItem, platform, trace, false))
            {
                return;
            }

            // Trace
            trace.TrackEvent<CustomMedia>("Picking a photo from library");

            //Built a unique fileName
            var guid = Guid.NewGuid();
            // Same naming rule as TakePhoto: spaces become underscores and the guid keeps the name
            // unique.
            var photoPrefix = selectedPhotoItem.PhotoPrefix?.Replace(' ', '_');
            var rawFileName = $"{photoPrefix}_{guid}";

            // Pick a photo
            var (fileResult, sanitisedPhotoName) = await media.PickPhotoAsync(rawFileName, file);

            // Check if there's a photo
            if (fileResult is null)
            {
                return;
            }

            // DateTaken records when the photo was added, in UTC, not when a gallery image was
            // originally shot.
            var photoItemImage = new Image
            {
                FileName = sanitisedPhotoName
                , UniversalID = guid
                , DateTaken = DateTime.UtcNow
                , PhotoPrefix = selectedPhotoItem.PhotoPrefix
                , IsNew = true
                , IsChanged = true
            };
            selectedPhotoItem.Photos.Add(photoItemImage);
        }

        /// <summary>
        /// Check if we have permissions to read and write on local storage.
        /// </summary>
        /// <returns>Returns true is the storage permissions are valid</returns>
        public static async Task<bool> StoragePermissionsValid(IPermissionChecker permissions, IPageModelCoreMethods coreMethods, IPlatform platform)
        {
            // On Android major version 13 and above, the read media images permission is used
            // instead of the storage read and write pair.
            if (DeviceInfo.Platform == DevicePlatform.Android && DeviceInfo.Version.Major >= 13)
            {
                // Resolved from the container at call time, so a registration must exist before
                // this runs.
                var readMediaImages = FreshIOC.Container.Resolve<IReadMediaImagesPermission>();

                // If the resolved instance is not a BasePermission, access is assumed and the
                // method returns true.
                if (readMediaImages is Permissions.BasePermission baseMediaImages)
                {
                    var permissionMediaImages = await baseMediaImages.CheckStatusAsync();

                    if (permissionMediaImages != PermissionStatus.Granted)
                    {
                        // A request is made only when the check did not already report Granted, so
                        // a granted user sees no prompt.
                        permissionMediaImages = await baseMediaImages.RequestAsync();
                    }

                    return permissionMediaImages == PermissionStatus.Granted;
                }

                return true;
            }

            // Write is checked only after read succeeds, so one denial stops further prompts.
            var storageReadPermissionsEnabled = await permissions.CheckPermissionsAsync<StorageRead>(coreMethods, platform, true);
            if (storageReadPermissionsEnabled)
            {
                storageReadPermissionsEnabled = await permissions.CheckPermissionsAsync<StorageWrite>(coreMethods, platform, true);
            }

            return storageReadPermissionsEnabled;
        }

        #region Private methods
        /// <summary>
        /// Check common parameters and permissions to take or pick a photo.
        /// </summary>
        /// <returns>Returns true if has any errors</returns>
        private static async Task<bool> ParameterAndPermissionCheck(IMedia media, IPermissionChecker permissions, IPageModelCoreMethods coreMethods, IPhotoItemPageModel selectedPhotoItem, IPlatform platform, IEventTrace trace, bool needCamera)
        {
            #region #1 Parameter Checks
            // Nulls throw instead of returning true, so bad wiring surfaces as an exception rather
            // than a silent no-op.
            if (media is null)
            {
                throw new ArgumentNullException(nameof(media));
            }

            if (permissions is null)
            {
                throw new ArgumentNullException(nameof(permissions));
            }

            if (coreMethods is null)
            {
                throw new ArgumentNullException(nameof(coreMethods));
            }

            if (selectedPhotoItem is null)
            {
                throw new ArgumentNullException(nameof(selectedPhotoItem));
            }

            if (platform is null)
            {
                throw new ArgumentNullException(nameof(platform));
            }

            if (trace is null)
            {
                throw new ArgumentNullException(nameof(trace));
            }
            #endregion

            #region #2 Permission Checks

            // Camera permission is asked before confirming that capture is supported, so a device
            // without a camera may still prompt.
            if (needCamera)
            {
                //Check Access to Camera 
                var cameraAccess = await permissions.CheckPermissionsAsync<Camera>(coreMethods, platform, true);
                if (cameraAccess is false)
                {
                    return true;
                }

                //And camera exists
                if (media.IsCaptureSupported is false)
                {
                    return true;
                }
            }

            //Storage Write / Read access
            var resultStorageAccessChecks = await StoragePermissionsValid(permissions, coreMethods, platform);
            if (resultStorageAccessChecks is false)
            {
                return true;
            }
            #endregion

            return false;
        }
        #endregion
    }
}
