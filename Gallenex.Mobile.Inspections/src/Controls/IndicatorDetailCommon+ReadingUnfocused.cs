/*
 * When a reading field loses focus, this runs the shared unfocus handling and then, on iOS only,
 * rebinds two collection views to their own page-model lists so they redraw. The lists refresh one
 * after the other, and each refresh awaits short delays. A factory also builds the item template
 * for measurement-point readings.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Gallenex.Mobile.Inspections.PageModels;

namespace Gallenex.Mobile.Inspections.Controls
{
    public partial class IndicatorDetailCommon : 
        global::Xamarin.Forms.ScrollView
    {
        private async void OnReadingUnfocused(Object sender, EventArgs e)
        {
            HandleUnfocused();
            var pageModel = BindingContext as IndicatorReadingPageModel;
            // A missing binding context, or one of another type, makes this false and skips the
            // refresh.
            if(pageModel?.Platform.RuntimePlatform == "iOS")
            {
                // Count > 0 can only be true when pageModel is non-null, so OnPropertyChanged
                // below needs no null check.
                if(mmp_collectionview != null && (pageModel?.MeasurementPointReadingsToShow?.Count > 0))
                {
                    var measurementPointReadings = pageModel?.MeasurementPointReadingsToShow;
                    // Detaching the list and restoring the same one after 50 ms makes the view
                    // rebuild its items.
                    mmp_collectionview.SelectedItem = null;
                    mmp_collectionview.ItemsSource = null;
                    await Task.Delay(50);
                    mmp_collectionview.ItemsSource = measurementPointReadings;
                    await Task.Delay(100);
                    pageModel.OnPropertyChanged("MeasurementPointReadingsToShow");
                }
                if(previous_reading_collectionview != null && (pageModel?.PreviousReadingsToShow?.Count > 0))
                {
                    var previousReadings = pageModel?.PreviousReadingsToShow;
                    previous_reading_collectionview.SelectedItem = null;
                    previous_reading_collectionview.ItemsSource = null;
                    await Task.Delay(50);
                    previous_reading_collectionview.ItemsSource = previousReadings;
                    await Task.Delay(100);
                    pageModel.OnPropertyChanged("PreviousReadingsToShow");
                }
            }
        }

        private static DataTemplate CreateMeasurementPointReadingTemplate()
        {
            // Each item gets its own control with a 10-unit top margin.
            return new DataTemplate(() => new MeasurementPointReadingsControl
            {
                Margin = new Thickness(0, 10, 0, 0)
            });
        }
    }
}
