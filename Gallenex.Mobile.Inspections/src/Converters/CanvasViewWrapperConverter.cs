/*
 * Wraps a bound SKCanvasView in a new SKCanvasViewWrapper. Each conversion yields a distinct
 * wrapper around the same view.
 */
using Gallenex.Mobile.Inspections.Services;
using SkiaSharp.Views.Forms;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.Converters
{
    [ContentProperty("SkCanvasView")]
    public sealed class CanvasViewWrapperConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any other type throws instead of giving a fallback, so the binding source
            // must be an SKCanvasView.
            if (value is not SKCanvasView wrappedCanvasView)
            {
                throw new InvalidOperationException("cannot convert non-SKCanvasView value");
            }

            return new SKCanvasViewWrapper(wrappedCanvasView);
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
