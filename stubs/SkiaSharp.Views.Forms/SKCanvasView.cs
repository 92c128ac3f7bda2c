// Replacement for SkiaSharp.Views.Forms 2.88.x (not served): SKCanvasView, a Xamarin.Forms view that
// paints on a real SkiaSharp raster surface of its own size.
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    /// <summary>Arguments of <see cref="SKCanvasView.PaintSurface"/>: the surface to draw on and its size.</summary>
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    /// <summary>
    /// A view drawn with SkiaSharp. One layout unit is one pixel here, so <see cref="CanvasSize"/> is the
    /// laid-out Width and Height. Each <see cref="InvalidateSurface"/> paints a fresh surface.
    /// </summary>
    public class SKCanvasView : View
    {
        private readonly object _gate = new object();

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>Size in pixels; at least 1 x 1 while the view has not been laid out.</summary>
        public SKSize CanvasSize => new SKSize(ToPixels(Width), ToPixels(Height));

        /// <summary>Paints now if the view has a size; an unlaid view is painted when it gets one.</summary>
        public void InvalidateSurface()
        {
            if (!(Width > 0 && Height > 0))
            {
                return;
            }

            var size = CanvasSize;
            var info = new SKImageInfo((int)size.Width, (int)size.Height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
            lock (_gate)
            {
                using (var surface = SKSurface.Create(info))
                {
                    surface.Canvas.Clear(SKColors.Transparent);
                    OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                    surface.Canvas.Flush();
                }
            }
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }

        private static float ToPixels(double units) => units > 0 ? (float)Math.Ceiling(units) : 1f;
    }
}
