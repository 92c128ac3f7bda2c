using System;
using System.Collections;
using System.Globalization;
using FreshTinyIoC;
using Gallenex.Mobile.Core.Collections;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Styles;
using Xamarin.Forms;

namespace Gallenex.Mobile.Core.Converters
{
    /// <summary>true ⇄ false.</summary>
    public class BooleanNegationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }

    /// <summary>True when the value is not null.</summary>
    public class ValueIsNotNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value != null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>True when the value is a text that is neither null nor empty.</summary>
    public class TextIsNotEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !string.IsNullOrEmpty(value as string);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>True when the value is a collection with at least one element.</summary>
    public class ListIsNotEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is ICollection collection ? collection.Count > 0 : value is IEnumerable items && items.GetEnumerator().MoveNext();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>bool? → bool (null is false), and back.</summary>
    public class NullableBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b && b;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value as bool?;
    }

    /// <summary>true → the converter parameter (e.g. a message), anything else → null.</summary>
    public class BoolNullObjectConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b && b ? parameter : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value != null;
    }

    /// <summary>
    /// The colour of an activity's date (<see cref="DateToTextCriteriaInformation"/>): complete activities in the
    /// theme's good colour; incomplete ones whose date has passed in its alert colour and those due today in its
    /// warning (orange) colour; otherwise the text colour.
    /// </summary>
    public class DateToTextColourConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var theme = CurrentTheme();
            if (!(value is DateToTextCriteriaInformation criteria) || criteria.ActivityDate == null)
                return theme.TextColour;
            if (criteria.PercentComplete >= 100)
                return theme.GoodColourPrimary;
            var date = criteria.ActivityDate.Value;
            var day = (date.Kind == DateTimeKind.Utc ? date.ToLocalTime() : date).Date;
            return day < DateTime.Today ? theme.AlertColourPrimary
                : day == DateTime.Today ? theme.BodyOrangeIconColour
                : theme.TextColour;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

        private static Theme CurrentTheme() =>
            (FreshTinyIoCContainer.Current.CanResolve(typeof(IUserSettings)) ? FreshTinyIoCContainer.Current.Resolve<IUserSettings>()?.CurrentTheme : null) ?? new Theme();
    }
}
