// Replacement for ProgressRing.Forms.Plugin (not served): ProgressRing, a progress bar drawn as a ring,
// used by ProgressPage. It holds its progress (inherited), ring colour and thickness.
using Xamarin.Forms;

namespace ProgressRingControl.Forms.Plugin
{
    public class ProgressRing : ProgressBar
    {
        public static readonly BindableProperty RingProgressColorProperty =
            BindableProperty.Create(nameof(RingProgressColor), typeof(Color), typeof(ProgressRing), Color.Default);

        public static readonly BindableProperty RingThicknessProperty =
            BindableProperty.Create(nameof(RingThickness), typeof(double), typeof(ProgressRing), 5.0);

        /// <summary>Colour of the filled part of the ring.</summary>
        public Color RingProgressColor
        {
            get => (Color)GetValue(RingProgressColorProperty);
            set => SetValue(RingProgressColorProperty, value);
        }

        public double RingThickness
        {
            get => (double)GetValue(RingThicknessProperty);
            set => SetValue(RingThicknessProperty, value);
        }
    }
}
