// Replacement for FreshEssentials (not served): InverseBooleanConverter, used by
// SelectActivitiesItemTemplate to enable items while the page model is not busy.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FreshEssentials
{
    /// <summary>Turns true into false and false into true, in both directions.</summary>
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;
    }
}
