/*
 * Adapts a Xamarin.Forms SKCanvasView to ICanvasView by forwarding its size, position and redraw
 * requests.
 */
using Gallenex.Mobile.Inspections.Interfaces;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace Gallenex.Mobile.Inspections.Services
{
    public class SKCanvasViewWrapper : ICanvasView
    {
        private SKCanvasView CanvasView { get; }

        public SKCanvasViewWrapper(SKCanvasView canvasView) => CanvasView = canvasView;

        /// <summary>
        /// CanvasSize is the drawing surface in pixels, while Width and Height are in view units.
        /// </summary>
        public SKSize CanvasSize => CanvasView.CanvasSize;

        public double Width => CanvasView.Width;

        public double Height => CanvasView.Height;

        public double X => CanvasView.X;

        public double Y => CanvasView.Y;

        public void InvalidateSurface() => CanvasView.InvalidateSurface();
    }
}
