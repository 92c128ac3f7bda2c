/*
 * Maps an IndicatorIconData's Unavailable, Completed and InAlarm flags to one of four fixed
 * automation-ID strings. Each flag is compared with true. Any other value, or an item with no flag
 * true, gives "IncompleteIcon".
 */
using Gallenex.Mobile.Inspections.Model;
using System.Globalization;
using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.Converters
{
    /// <summary>
    /// Converter to add Automation Property to Indicator Frame based on Indicator status
    /// </summary>
    [ContentProperty("Icon")]
    public sealed class AutomationIDConverter : IValueConverter
    {
        #region Methods
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IndicatorIconData indicatorItem)
            {
                var unavailable = indicatorItem.Unavailable;
                var completed = indicatorItem.Completed;
                var inAlarm = indicatorItem.InAlarm;

                // Completed is used only when the item is neither unavailable nor in alarm. For
                // example, Completed and InAlarm both true fall through to "AlarmIcon".
                if (unavailable != true &&
                    completed == true &&
                    inAlarm != true)
                {
                    return "CompleteIcon";
                }

                if (unavailable != true &&
                    inAlarm == true)
                {
                    return "AlarmIcon";
                }

                // Unavailable outranks both other flags. It is tested last because the earlier
                // branches already exclude it.
                if (unavailable == true)
                {
                    return "UnavailableIcon";
                }
            }

            return "IncompleteIcon";
        }

        public object ConvertBack(
            object value,
            System.Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Only source-to-target conversion is supported, so this converter suits one-way
            // bindings only.
            throw new System.NotImplementedException();
        }
        #endregion
    }
}
