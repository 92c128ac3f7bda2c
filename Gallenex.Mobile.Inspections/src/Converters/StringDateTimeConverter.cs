/*
 * Formats a DateTime for display using a format string taken from the binding parameter,
 * defaulting to "g". Any non-DateTime value gives an empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.Converters
{
    [ContentProperty("DateTimeString")]
    public sealed class StringDateTimeConverter : IValueConverter
    {
        #region Methods
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var nDt = value as DateTime?;
            var stringFormat = parameter as string ?? "g";

            if (nDt.HasValue)
            {
                // Only Utc values are shifted below. Local and Unspecified values are formatted as
                // they stand.
                var dt = nDt.Value;

                // Check if we're given UTC and convert to local
                if (dt.Kind == DateTimeKind.Utc)
                {
                    dt = dt.ToLocalTime();
                }

                // The culture argument is ignored. CurrentCulture decides names and separators, so
                // output follows the device culture.
                return dt.ToString(stringFormat, System.Globalization.CultureInfo.CurrentCulture) ?? "";
            }

            return string.Empty;
        }

        public object ConvertBack(
            object value,
            System.Type targetType,
            object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
