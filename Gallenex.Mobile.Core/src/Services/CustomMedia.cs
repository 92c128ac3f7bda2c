using System.IO;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Interfaces;
using Xamarin.Essentials;

namespace Gallenex.Mobile.Core.Services
{
    /// <summary>Camera and gallery over Xamarin.Essentials MediaPicker; photos are copied into the app's data folder.</summary>
    public class CustomMedia : IMedia
    {
        public bool IsCaptureSupported => MediaPicker.IsCaptureSupported;

        public async Task<(FileResult fileResult, string sanitisedPhotoName)> CapturePhotoAsync(string fileName, IFile file) =>
            await Keep(await MediaPicker.CapturePhotoAsync(), fileName, file);

        public async Task<(FileResult fileResult, string sanitisedPhotoName)> PickPhotoAsync(string fileName, IFile file) =>
            await Keep(await MediaPicker.PickPhotoAsync(), fileName, file);

        /// <summary>Copies the photo to a file named after <paramref name="fileName"/> with the photo's extension; returns its path.</summary>
        private static async Task<(FileResult, string)> Keep(FileResult result, string fileName, IFile file)
        {
            if (result == null)
                return (null, null);
            using (var source = await result.OpenReadAsync())
            using (var copy = new MemoryStream())
            {
                await source.CopyToAsync(copy);
                var extension = Path.GetExtension(result.FileName);
                var path = file.GetNewFile(fileName + (string.IsNullOrEmpty(extension) ? ".jpg" : extension), copy.ToArray());
                return (result, path);
            }
        }
    }
}
