/*
 * Decodes image bytes, rotates the picture a quarter turn clockwise and returns it re-encoded.
 */
using Gallenex.Mobile.Inspections.Interfaces;
using System.IO;
using SkiaSharp;

namespace Gallenex.Mobile.Inspections.Services
{
    //https://github.com/SkiaSharp/SkiaSharp/issues/447
    public class PhotoRotate : IPhotoRotate
    {
        public byte[] Rotate(byte[] photo)
        {
            byte[] result;

            //Read the original bitmap
            using (MemoryStream mStream = new MemoryStream(photo))
            {
                using (SKBitmap original = SKBitmap.Decode(mStream))
                {
                    using SKBitmap rotated = new SKBitmap(original.Height, original.Width, false); //Reverse sizes
                    using (SKCanvas canvas = new SKCanvas(rotated))
                    {
                        // A 90° rotation maps (x,y) to (-y,x), which would put the image at
                        // negative x. Shifting by the target width brings it back. In the 300x400
                        // example, the source's top-left pixel ends at (300,0), the top-right
                        // corner.
                        canvas.Translate(rotated.Width, 0); //Proper translate after rotation
                        canvas.Clear();
                        canvas.RotateDegrees(90);
                        canvas.DrawBitmap(original, 0, 0);
                    }
                    using (SKImage image = SKImage.FromBitmap(rotated))
                    using (SKData data = image.Encode())
                    {
                        result = data.ToArray();
                    }
                }
            }
            return result;
        }
    }
}
