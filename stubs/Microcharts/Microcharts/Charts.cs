// Replacement for Microcharts 0.9.5.x (not served): chart entries and the point/line chart that
// BaseIndicatorReadingPageModel builds for previous readings, drawn on a SkiaSharp canvas.
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace Microcharts
{
    public enum Orientation
    {
        Default,
        Horizontal,
        Vertical
    }

    public enum LineMode
    {
        None,
        Spline,
        Straight
    }

    /// <summary>One value of a chart with its point colour and texts.</summary>
    public class ChartEntry
    {
        public ChartEntry(float value) => Value = value;

        public float Value { get; }

        public string Label { get; set; }

        public string ValueLabel { get; set; }

        public SKColor Color { get; set; } = SKColors.Black;

        public SKColor ValueLabelColor { get; set; } = SKColors.Black;
    }

    public abstract class Chart
    {
        public IEnumerable<ChartEntry> Entries { get; set; } = Enumerable.Empty<ChartEntry>();

        public SKColor BackgroundColor { get; set; } = SKColors.White;

        public SKColor LabelColor { get; set; } = SKColors.Gray;

        public float LabelTextSize { get; set; } = 16;

        public float Margin { get; set; } = 20;

        /// <summary>Clears the canvas with the background colour and draws the entries into width x height.</summary>
        public void Draw(SKCanvas canvas, int width, int height)
        {
            canvas.Clear(BackgroundColor);
            var entries = (Entries ?? Enumerable.Empty<ChartEntry>()).ToArray();
            if (entries.Length > 0 && width > 0 && height > 0)
            {
                DrawContent(canvas, width, height, entries);
            }
        }

        protected abstract void DrawContent(SKCanvas canvas, int width, int height, ChartEntry[] entries);
    }

    /// <summary>Entries as points left to right, the label under each and the value label above it.</summary>
    public class PointChart : Chart
    {
        public float PointSize { get; set; } = 14;

        public Orientation LabelOrientation { get; set; } = Orientation.Default;

        public Orientation ValueLabelOrientation { get; set; } = Orientation.Default;

        protected override void DrawContent(SKCanvas canvas, int width, int height, ChartEntry[] entries)
        {
            var labelBand = entries.Any(e => !string.IsNullOrEmpty(e.Label)) ? LabelTextSize + Margin : 0;
            var valueBand = entries.Any(e => !string.IsNullOrEmpty(e.ValueLabel)) ? LabelTextSize + Margin : 0;
            float halfText;
            using (var measure = new SKPaint { TextSize = LabelTextSize })
            {
                halfText = entries.SelectMany(e => new[] { e.Label, e.ValueLabel })
                    .Where(t => !string.IsNullOrEmpty(t)).Select(t => measure.MeasureText(t) / 2).DefaultIfEmpty(0).Max();
            }

            var side = Margin + Math.Max(PointSize / 2, halfText);
            var plot = new SKRect(side, Margin + valueBand, width - side, height - Margin - labelBand);
            if (plot.Width <= 0 || plot.Height <= 0)
            {
                plot = new SKRect(0, 0, width, height);
            }

            var points = Layout(plot, entries);
            DrawLine(canvas, points, entries);

            using (var pointPaint = new SKPaint { Style = SKPaintStyle.Fill, IsAntialias = true })
            using (var textPaint = new SKPaint { TextSize = LabelTextSize, IsAntialias = true, TextAlign = SKTextAlign.Center })
            {
                for (var i = 0; i < entries.Length; i++)
                {
                    pointPaint.Color = entries[i].Color;
                    canvas.DrawCircle(points[i], PointSize / 2, pointPaint);

                    textPaint.Color = entries[i].ValueLabelColor;
                    DrawText(canvas, entries[i].ValueLabel, points[i].X, plot.Top - Margin / 2, ValueLabelOrientation, textPaint);

                    textPaint.Color = LabelColor;
                    DrawText(canvas, entries[i].Label, points[i].X, plot.Bottom + Margin / 2 + LabelTextSize, LabelOrientation, textPaint);
                }
            }
        }

        protected virtual void DrawLine(SKCanvas canvas, SKPoint[] points, ChartEntry[] entries)
        {
        }

        /// <summary>Spreads the entries evenly across the plot and scales values between its bottom and top.</summary>
        private static SKPoint[] Layout(SKRect plot, ChartEntry[] entries)
        {
            var min = Math.Min(0, entries.Min(e => e.Value));
            var max = Math.Max(0, entries.Max(e => e.Value));
            var range = max - min;
            var step = entries.Length > 1 ? plot.Width / (entries.Length - 1) : 0;
            var points = new SKPoint[entries.Length];
            for (var i = 0; i < entries.Length; i++)
            {
                var x = entries.Length > 1 ? plot.Left + i * step : plot.MidX;
                var y = range > 0 ? plot.Bottom - (entries[i].Value - min) / range * plot.Height : plot.MidY;
                points[i] = new SKPoint(x, y);
            }

            return points;
        }

        private static void DrawText(SKCanvas canvas, string text, float x, float y, Orientation orientation, SKPaint paint)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            if (orientation == Orientation.Vertical)
            {
                canvas.Save();
                canvas.RotateDegrees(-90, x, y);
                canvas.DrawText(text, x, y, paint);
                canvas.Restore();
            }
            else
            {
                canvas.DrawText(text, x, y, paint);
            }
        }
    }

    /// <summary>A point chart whose points are joined by straight or smooth lines.</summary>
    public class LineChart : PointChart
    {
        public LineMode LineMode { get; set; } = LineMode.Spline;

        public float LineSize { get; set; } = 3;

        /// <summary>
        /// The stroke always takes the first entry's colour and nothing is filled under the line;
        /// Microcharts shades the line across the entries' colours and fills the area below it at
        /// LineAreaAlpha.
        /// </summary>
        protected override void DrawLine(SKCanvas canvas, SKPoint[] points, ChartEntry[] entries)
        {
            if (LineMode == LineMode.None || points.Length < 2)
            {
                return;
            }

            using (var path = new SKPath())
            using (var paint = new SKPaint { Style = SKPaintStyle.Stroke, StrokeWidth = LineSize, IsAntialias = true, Color = entries[0].Color })
            {
                path.MoveTo(points[0]);
                for (var i = 1; i < points.Length; i++)
                {
                    if (LineMode == LineMode.Spline)
                    {
                        var midX = (points[i - 1].X + points[i].X) / 2;
                        path.CubicTo(midX, points[i - 1].Y, midX, points[i].Y, points[i].X, points[i].Y);
                    }
                    else
                    {
                        path.LineTo(points[i]);
                    }
                }

                canvas.DrawPath(path, paint);
            }
        }
    }
}
