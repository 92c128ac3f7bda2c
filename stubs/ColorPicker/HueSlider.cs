// Replacement for ColorPicker.Xamarin.Forms (not served): namespace ColorPicker.Sliders, which
// PhotoViewerPageModel imports; it holds a slider over one colour component (the hue).
using Xamarin.Forms;

namespace ColorPicker.Sliders
{
    /// <summary>A 0..1 slider whose value is the hue of <see cref="SelectedColor"/>; moving one moves the other.</summary>
    public class HueSlider : Slider
    {
        public static readonly BindableProperty SelectedColorProperty =
            BindableProperty.Create(nameof(SelectedColor), typeof(Color), typeof(HueSlider), Color.Red, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((HueSlider)bindable).Value = ((Color)newValue).Hue);

        public HueSlider()
        {
            Minimum = 0;
            Maximum = 1;
            Value = SelectedColor.Hue;
            ValueChanged += (sender, e) =>
            {
                if (SelectedColor.Hue != e.NewValue)
                {
                    SelectedColor = SelectedColor.WithHue(e.NewValue);
                }
            };
        }

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }
    }
}
