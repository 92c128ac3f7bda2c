/*
 * Reads image sizes and rescales images with SkiaSharp. Both methods first open an SKCodec on the
 * bytes. For empty or undecodable bytes they return Size.Zero or the untouched input.
 */
using System;
using Gallenex.Mobile.Core.Interfaces;
using SkiaSharp;
using Xamarin.Forms;

namespace Gallenex.Mobile.Core.Services
{
    /// <summary>Image sizes and resizing with SkiaSharp.</summary>
    public class ImageManager : IImageManager
    {
        public Size GetDimensions(byte[] image)
        {
            if (image == null || image.Length == 0)
                return Size.Zero;
            using (var codec = SKCodec.Create(new SKMemoryStream(image)))
                return codec == null ? Size.Zero : new Size(codec.Info.Width, codec.Info.Height);
        }

        /// <summary>The image scaled to <paramref name="width"/> × <paramref name="height"/> pixels, as PNG when it was PNG, else as JPEG.</summary>
        public byte[] Resize(byte[] image, int height, int width)
        {
            if (image == null || image.Length == 0)
                return image;
            SKEncodedImageFormat format;
            using (var codec = SKCodec.Create(new SKMemoryStream(image)))
            {
                if (codec == null)
                    return image;
                // Every format other than PNG, including GIF and WebP, is re-encoded as JPEG.
                format = codec.EncodedFormat == SKEncodedImageFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg;
            }
            // The parameters come height first, while SKImageInfo takes width first. Sizes below 1
            // are raised to 1. If Resize returns null, the original bitmap is encoded at its own
            // size; quality 90 applies to JPEG.
            using (var original = SKBitmap.Decode(image))
            using (var resized = original.Resize(new SKImageInfo(Math.Max(width, 1), Math.Max(height, 1)), SKFilterQuality.High))
            using (var encoded = SKImage.FromBitmap(resized ?? original))
            using (var data = encoded.Encode(format, 90))
                return data.ToArray();
        }
    }
}
