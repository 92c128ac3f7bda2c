using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Gallenex.Mobile.Core.Interfaces
{
    /// <summary>Camera and photo gallery.</summary>
    public interface IMedia
    {
        bool IsCaptureSupported { get; }

        /// <summary>
        /// Takes a photo and stores it in the app's data folder under a sanitised form of <paramref name="fileName"/>;
        /// the file result is null when cancelled. The name returned is the stored file's path.
        /// </summary>
        Task<(FileResult fileResult, string sanitisedPhotoName)> CapturePhotoAsync(string fileName, IFile file);

        /// <summary>Picks a photo from the gallery and copies it into the app's data folder, as <see cref="CapturePhotoAsync"/>.</summary>
        Task<(FileResult fileResult, string sanitisedPhotoName)> PickPhotoAsync(string fileName, IFile file);
    }
}
