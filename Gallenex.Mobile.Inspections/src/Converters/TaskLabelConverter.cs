/*
 * Chooses a localized task label from whether the bound value is null. Null gives the StandardTask
 * resource string, and anything else gives the WorkOrderTask one.
 */
using Gallenex.Mobile.Core.Model;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.Converters
{
    [ContentProperty("TaskUniversalID")]
    public sealed class TaskLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only nullness matters. Any non-null value, whatever its type or content, selects the
            // work-order label.
            return (value == null)
                ? Resources.DataCollectionSet_SourceDataCollectionDocument_StandardTask
                : Resources.DataCollectionSet_SourceDataCollectionDocument_WorkOrderTask;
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
