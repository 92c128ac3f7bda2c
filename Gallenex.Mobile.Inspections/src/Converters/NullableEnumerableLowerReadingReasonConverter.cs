/*
 * Converts a sequence of lower-reading reasons into a list of LowerReadingReasonListItem entries
 * by running each reason through NullableLowerReadingReasonConverter. Anything that is not such a
 * sequence, null included, becomes null.
 */
using Gallenex.Mobile.Inspections.Model;
using Gallenex.Mobile.Inspections.PageModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.Converters
{
    [ContentProperty("LowerReadingReasons")]
    public sealed class NullableEnumerableLowerReadingReasonConverter : IValueConverter
    {
        #region Methods
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not IEnumerable<IndicatorReading.LowerReadingReason> reasons)
            {
                return null;
            }

            // One converter instance serves every item. ToList runs the mapping once, so the
            // binding receives a fixed list instead of a lazy query.
            var converter = new NullableLowerReadingReasonConverter();
            return reasons.Select(item => (LowerReadingReasonListItem)converter.Convert(item, typeof(LowerReadingReasonListItem), null, culture))
                .ToList();
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
