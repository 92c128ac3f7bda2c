/*
 * Describes a SkiaSharp drawing surface with its canvas size, its position and size as doubles,
 * and a call to request a redraw.
 */
using SkiaSharp;

namespace Gallenex.Mobile.Inspections.Interfaces
{
    public interface ICanvasView
    {
        SKSize CanvasSize { get; }

        double Width { get; }
        double Height { get; }
        double X { get; }
        double Y { get; }

        void InvalidateSurface();
    }
}
