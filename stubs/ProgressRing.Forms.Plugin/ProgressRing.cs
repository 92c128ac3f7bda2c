// Replacement for ProgressRing.Forms.Plugin (not served): ProgressRing, a progress bar drawn as a ring,
// used by ProgressPage. It holds its progress (inherited) and ring colours and thickness.
using Xamarin.Forms;

namespace ProgressRingControl.Forms.Plugin
{
    public class ProgressRing : ProgressBar
    {
        public static readonly BindableProperty RingProgressColorProperty =
            BindableProperty.Create(nameof(RingProgressColor), typeof(Color), typeof(ProgressRing), Color.Default);

        public static readonly BindableProperty RingBaseColorProperty =
            BindableProperty.Create(nameof(RingBaseColor), typeof(Color), typeof(ProgressRing), Color.Default);

        public static readonly BindableProperty RingThicknessProperty =
            BindableProperty.Create(nameof(RingThickness), typeof(double), typeof(ProgressRing), 5.0);

        /// <summary>Colour of the filled part of the ring.</summary>
        public Color RingProgressColor
        {
            get => (Color)GetValue(RingProgressColorProperty);
            set => SetValue(RingProgressColorProperty, value);
        }

        /// <summary>Colour of the unfilled part of the ring.</summary>
        public Color RingBaseColor
        {
            get => (Color)GetValue(RingBaseColorProperty);
            set => SetValue(RingBaseColorProperty, value);
        }

        public double RingThickness
        {
            get => (double)GetValue(RingThicknessProperty);
            set => SetValue(RingThicknessProperty, value);
        }
    }
}
