// Stand-in for Mono.Android's Android.Graphics on SkiaSharp: Color, Paint, Canvas, Bitmap and
// Typeface, enough to draw text into a bitmap (the head's FontImageSource handler does).
using System;
using SkiaSharp;

namespace Android.Graphics
{
    public readonly struct Color : IEquatable<Color>
    {
        public Color(int argb) => Argb = argb;

        public Color(int r, int g, int b, int a) => Argb = (a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff);

        public int Argb { get; }
        public byte A => (byte)(Argb >> 24);
        public byte R => (byte)(Argb >> 16);
        public byte G => (byte)(Argb >> 8);
        public byte B => (byte)Argb;
        public int ToArgb() => Argb;

        public static Color Transparent => new Color(0);
        public static Color Black => new Color(0, 0, 0, 255);
        public static Color White => new Color(255, 255, 255, 255);

        public bool Equals(Color other) => Argb == other.Argb;
        public override bool Equals(object obj) => obj is Color other && Equals(other);
        public override int GetHashCode() => Argb;
        public override string ToString() => $"#{(uint)Argb:X8}";
        public static bool operator ==(Color left, Color right) => left.Equals(right);
        public static bool operator !=(Color left, Color right) => !left.Equals(right);
        internal SKColor ToSK() => new SKColor(R, G, B, A);
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3
    }

    public class Typeface
    {
        Typeface(SKTypeface native) => Native = native;

        internal SKTypeface Native { get; }

        public static Typeface Default { get; } = new Typeface(SKTypeface.Default);

        public static Typeface CreateFromFile(string path) => new Typeface(SKTypeface.FromFile(path) ?? SKTypeface.Default);

        public static Typeface Create(string familyName, TypefaceStyle style)
            => new Typeface(SKTypeface.FromFamilyName(familyName,
                style.HasFlag(TypefaceStyle.Bold) ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal, SKFontStyleWidth.Normal,
                style.HasFlag(TypefaceStyle.Italic) ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright) ?? SKTypeface.Default);
    }

    public class Paint
    {
        public enum Align
        {
            Left = 0,
            Center = 1,
            Right = 2
        }

        internal SKPaint Native { get; } = new SKPaint();

        public float TextSize { get => Native.TextSize; set => Native.TextSize = value; }
        public Color Color { get => new Color(Native.Color.Alpha << 24 | Native.Color.Red << 16 | Native.Color.Green << 8 | Native.Color.Blue); set => Native.Color = value.ToSK(); }
        public bool AntiAlias { get => Native.IsAntialias; set => Native.IsAntialias = value; }

        public Align TextAlign
        {
            get => (Align)(int)Native.TextAlign;
            set => Native.TextAlign = value == Align.Center ? SKTextAlign.Center : value == Align.Right ? SKTextAlign.Right : SKTextAlign.Left;
        }

        public Typeface SetTypeface(Typeface typeface)
        {
            Native.Typeface = (typeface ?? Typeface.Default).Native;
            return typeface;
        }

        public float MeasureText(string text) => Native.MeasureText(text ?? string.Empty);
        public float Ascent() => Native.FontMetrics.Ascent;
        public float Descent() => Native.FontMetrics.Descent;
    }

    public class Bitmap
    {
        Bitmap(SKBitmap native) => SKBitmap = native;

        /// <summary>Stand-in only: the pixels.</summary>
        public SKBitmap SKBitmap { get; }

        public int Width => SKBitmap.Width;
        public int Height => SKBitmap.Height;

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentException("width and height must be > 0");
            }

            return new Bitmap(new SKBitmap(new SKImageInfo(width, height, config.ColorType, SKAlphaType.Premul)));
        }

        public sealed class Config
        {
            Config(SKColorType colorType) => ColorType = colorType;

            internal SKColorType ColorType { get; }

            public static Config Argb8888 { get; } = new Config(SKImageInfo.PlatformColorType);
        }
    }

    public class Canvas
    {
        readonly SKCanvas native;

        public Canvas(Bitmap bitmap) => native = new SKCanvas(bitmap.SKBitmap);

        public void DrawText(string text, float x, float y, Paint paint)
        {
            native.DrawText(text ?? string.Empty, x, y, paint.Native);
            native.Flush();
        }
    }
}
