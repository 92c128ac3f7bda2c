/*
 * Draws the glyph of a FontImageSource onto a bitmap sized to the text, on a thread-pool task, and
 * returns null for any other image source.
 */
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Util;
using GALLENEX.Mobile.Common.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportImageSourceHandler(typeof(FontImageSource), typeof(FontImageSourceHandlerWrapper), Priority = 5)]
namespace GALLENEX.Mobile.Common.Droid.Renderers
{
	public class FontImageSourceHandlerWrapper : IImageSourceHandler
	{
		public FontImageSourceHandlerWrapper()
		{
			this.Wrapped = new FontImageSourceHandler();
		}

		public FontImageSourceHandler Wrapped { get; private set; }

		/// <summary>
		/// The token is only passed to Task.Run, so it can stop the task from starting but not a
		/// drawing already under way.
		/// </summary>
		public Task<Android.Graphics.Bitmap> LoadImageAsync(
			ImageSource imagesource,
			Context context,
			CancellationToken cancelationToken = default(CancellationToken)) => Task.Run(() =>
		 {
		   Bitmap bitmap = null;
		   if (imagesource is FontImageSource fontImageSource)
		   {
			 // Size is in dp and becomes pixels through the display metrics; a default color falls
			 // back to white.
			 var paint = new Paint
			 {
			   TextSize = TypedValue.ApplyDimension(ComplexUnitType.Dip, (float)fontImageSource.Size, context.Resources.DisplayMetrics),
			   Color = (fontImageSource.Color != Xamarin.Forms.Color.Default ? fontImageSource.Color : Xamarin.Forms.Color.White).ToAndroid(),
			   TextAlign = Paint.Align.Left,
			   AntiAlias = true
			 };
			 Android.Graphics.Typeface typeFace = FontExtensions.ToTypeFace(fontImageSource.FontFamily, FontAttributes.None);
			 paint.SetTypeface(typeFace);
			 int width = (int)(paint.MeasureText(fontImageSource.Glyph) + 0.5f);
			 // Ascent is negative, so its negation is the baseline; example: ascent -20.3 and
			 // descent 5.2 give baseline 20 and height 25, with +0.5 rounding before truncation.
			 int baseline = (int)(-paint.Ascent() + 0.5f);
			 int height = (int)(baseline + paint.Descent() + 0.5f);
			 bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
			 new Canvas(bitmap).DrawText(fontImageSource.Glyph, 0f, baseline, paint);
		   }
		   return bitmap;
		 }, cancelationToken);
    }
}
