using Xamarin.Forms;

namespace Gallenex.Mobile.Core.Interfaces
{
    /// <summary>Decodes and resizes encoded images (JPEG, PNG).</summary>
    public interface IImageManager
    {
        /// <summary>The pixel size of the encoded image; Size.Zero when it cannot be decoded.</summary>
        Size GetDimensions(byte[] image);

        /// <summary>The image scaled to the given pixel size and encoded again in its own format.</summary>
        byte[] Resize(byte[] image, int height, int width);
    }
}
