/*
 * Maps a lower-reading reason to its entry in
 * LowerReadingReasonListItem.ReasonForLowerReadingList, and maps a selected entry back to its
 * reason.
 */
using Gallenex.Mobile.Inspections.Model;
using Gallenex.Mobile.Inspections.PageModels;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.Converters
{
    [ContentProperty("LowerReadingReason")]
    public sealed class NullableLowerReadingReasonConverter : IValueConverter
    {
        #region Methods
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // A reason with no matching entry yields FirstOrDefault's default instead of the first
            // entry.
            if (value is IndicatorReading.LowerReadingReason lrr)
            {
                return LowerReadingReasonListItem
                    .ReasonForLowerReadingList
                    .FirstOrDefault(listItem => listItem.ReasonForLowerReading == lrr);
            }

            // Null or non-reason values get the list's first entry. First throws
            // InvalidOperationException if the list is empty.
            return LowerReadingReasonListItem.ReasonForLowerReadingList.First();
        }

        public object ConvertBack(
            object value,
            System.Type targetType,
            object parameter,
            CultureInfo culture)
        {
            if (value is LowerReadingReasonListItem reason)
            {
                // The entry's own enum value is returned, so Convert then ConvertBack round-trips
                // any reason present in the list.
                return reason.ReasonForLowerReading;
            }

            // Null or foreign values convert back to NotSpecified.
            return IndicatorReading.LowerReadingReason.NotSpecified;
        }
        #endregion
    }
}
