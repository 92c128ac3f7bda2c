/*
 * Holds the line and text paints used by the photo editor. Each preset first replaces both paints
 * with new ones and then sets colour and sizes, so no setting from the previous preset carries
 * over. Paints handed out earlier stay as they were.
 */
using SkiaSharp;

namespace Gallenex.Mobile.Inspections.Services
{
    public class PhotoEditorBrush
    {
        public SKPaint LinePaint { get; set; }
        public SKPaint TextPaint { get; set; }
        /// <summary>
        /// The pen is opaque red and the highlighter is yellow at half alpha.
        /// </summary>
        readonly SKColorF DefaultPenStrokeColor = new SKColorF(1f, 0f, 0f);
        readonly SKColorF DefaultHighlighterStrokeColor = new SKColorF(1f, 1f, 0f, 0.5f);

        public void SetDefaultPen()
        {
            SetDefaultCommon();
            LinePaint.SetColor(DefaultPenStrokeColor, SKColorSpace.CreateSrgb());
            LinePaint.StrokeWidth = 10;
            TextPaint.SetColor(DefaultPenStrokeColor, SKColorSpace.CreateSrgb());
            TextPaint.StrokeWidth = 3;
            TextPaint.TextSize = 48;
        }

        public void SetDefaultHighlighter()
        {
            SetDefaultCommon();
            LinePaint.SetColor(DefaultHighlighterStrokeColor, SKColorSpace.CreateSrgb());
            LinePaint.StrokeWidth = 18;
            TextPaint.SetColor(DefaultHighlighterStrokeColor, SKColorSpace.CreateSrgb());
            TextPaint.StrokeWidth = 4;
            TextPaint.TextSize = 64;
        }

        /// <summary>
        /// Only LinePaint is a stroke. TextPaint keeps the default fill style. Round caps and joins
        /// give freehand paths smooth ends and corners.
        /// </summary>
        private void SetDefaultCommon()
        {
            LinePaint = new SKPaint()
            {
                IsStroke = true,
                IsAntialias = true,
                StrokeCap = SKStrokeCap.Round,
                StrokeJoin = SKStrokeJoin.Round,
            };
            TextPaint = new SKPaint()
            {
                IsAntialias = true,
            };
        }
    }
}
