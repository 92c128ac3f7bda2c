// Replacement for ColorPicker.Xamarin.Forms (not served): the ColorTriangle picker used by
// PhotoEditorBrushOptionsPage. It holds the picked colour and raises SelectedColorChanged on every change.
using System;
using ColorPicker.BaseClasses.ColorPickerEventArgs;
using Xamarin.Forms;

namespace ColorPicker.BaseClasses.ColorPickerEventArgs
{
    public class ColorChangedEventArgs : EventArgs
    {
        public ColorChangedEventArgs(Color oldColor, Color newColor)
        {
            OldColor = oldColor;
            NewColor = newColor;
        }

        public Color OldColor { get; }

        public Color NewColor { get; }
    }
}

namespace ColorPicker
{
    public class ColorTriangle : View
    {
        /// <summary>The picked colour; bindings default to OneWay (model to picker), so a page copies picks back.</summary>
        public static readonly BindableProperty SelectedColorProperty =
            BindableProperty.Create(nameof(SelectedColor), typeof(Color), typeof(ColorTriangle), Color.Black, BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((ColorTriangle)bindable).SelectedColorChanged?.Invoke(bindable, new ColorChangedEventArgs((Color)oldValue, (Color)newValue)));

        public event EventHandler<ColorChangedEventArgs> SelectedColorChanged;

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }
    }
}
