// Stand-in for Xamarin.Essentials' MediaPicker (device build): the camera draws a picture with
// SkiaSharp into a JPEG in the cache folder; the gallery asks whoever plays the screen for a file
// through PickPhotoHandler (the device screen sets it).
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SkiaSharp;

namespace Xamarin.Essentials
{
    public class MediaPickerOptions
    {
        public string Title { get; set; }
    }

    public static class MediaPicker
    {
        static int photos;

        public static bool IsCaptureSupported => true;

        /// <summary>
        /// Stand-in only: the gallery. Given the options, returns the path of the picture the user
        /// chose, or null when they cancel. Unset, the gallery is cancelled at once.
        /// </summary>
        public static Func<MediaPickerOptions, Task<string>> PickPhotoHandler { get; set; }

        public static async Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null)
        {
            var handler = PickPhotoHandler;
            var path = handler == null ? null : await handler(options ?? new MediaPickerOptions());
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }

            if (!File.Exists(path))
            {
                throw new FileNotFoundException("The picked file does not exist.", path);
            }

            // Android hands the app a copy of the picked content in its cache.
            var copy = Path.Combine(FileSystem.CacheDirectory, Path.GetFileName(path));
            if (!string.Equals(Path.GetFullPath(path), copy, StringComparison.Ordinal))
            {
                File.Copy(path, copy, true);
            }

            return new FileResult(copy);
        }

        public static Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null)
        {
            var number = Interlocked.Increment(ref photos);
            var now = DateTime.Now;
            var path = Path.Combine(FileSystem.CacheDirectory, $"IMG_{now:yyyyMMdd_HHmmss_fff}_{number}.jpg");
            using (var bitmap = new SKBitmap(1024, 768))
            using (var canvas = new SKCanvas(bitmap))
            using (var paint = new SKPaint { IsAntialias = true })
            {
                paint.Shader = SKShader.CreateLinearGradient(new SKPoint(0, 0), new SKPoint(0, 500),
                    new[] { new SKColor(0x4A, 0x90, 0xD9), new SKColor(0xCF, 0xE8, 0xFF) }, SKShaderTileMode.Clamp);
                canvas.DrawRect(0, 0, 1024, 500, paint);
                paint.Shader = null;
                paint.Color = new SKColor(0x5B, 0x8C, 0x3A);
                canvas.DrawRect(0, 500, 1024, 268, paint);
                paint.Color = new SKColor(0xFF, 0xD2, 0x3F);
                canvas.DrawCircle(820, 140, 70, paint);
                paint.Color = new SKColor(0x70, 0x70, 0x78);
                canvas.DrawRect(200 + 60 * (number % 5), 300, 260, 260, paint);
                paint.Color = SKColors.White;
                paint.TextSize = 40;
                canvas.DrawText($"photo {number}  {now:yyyy-MM-dd HH:mm:ss}", 40, 720, paint);
                canvas.Flush();
                using (var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 90))
                using (var file = File.Create(path))
                {
                    data.SaveTo(file);
                }
            }

            return Task.FromResult(new FileResult(path, "image/jpeg"));
        }
    }
}
