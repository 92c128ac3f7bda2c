/*
 * Keeps SelectedItem in step with the checksheet's SelectedReading and refreshes the progress
 * figures. OnChecksheetPropertyChanged is attached to the checksheet elsewhere in this class and
 * reacts only to SelectedReading changes. UpdateSelectedItem then picks the matching visible row,
 * a nearby fallback or the first row, and updates Percentage and its colour.
 */
using System.ComponentModel;
using System.Linq;
using Gallenex.Mobile.Core.PageModels;
using Gallenex.Mobile.Inspections.Model;
using Gallenex.Mobile.Inspections.Pages;
using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.PageModels {
	public partial class ChecksheetPageModel {
        private void OnChecksheetPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == nameof(CheckSheet.SelectedReading)) {
                UpdateSelectedItem();
            }
        }

	    public void UpdateSelectedItem() {
	        Trace.TrackEvent<ChecksheetPageModel>("Updating Selected Item");
	        // The right row is already selected, so only the percentage is refreshed; requiring a
	        // non-null ItemGuid stops two nulls from counting as a match.
	        if (Checksheet?.SelectedReading?.UniversalID == SelectedItem?.ItemGuid && SelectedItem?.ItemGuid != null) {
	            UpdatePercentage();
	            return;
	        }
            // With no selected reading the first visible row is chosen, and the percentage is left
            // as it was.
            if (Checksheet?.SelectedReading == null) {
                SelectedItem = ReadingsToShow?.FirstOrDefault();
                return;
            }
            IndicatorReadingPageModel selectedItem = ReadingsToShow?.Where(x => x.Item.UniversalID == Checksheet.SelectedReading.UniversalID)?.FirstOrDefault();
            if (selectedItem != null) {
                SelectedItem = selectedItem;
            } else {
                //When DNA, an item might not be displayed. Select the index before it
                int? reliableSequence = Readings.FirstOrDefault(x => x.Item.IsSelected)?.ReliableSequence;
                if (reliableSequence != null) {
                    IndicatorReadingPageModel item = ReadingsToShow?.Where(reading => reading.ReliableSequence < (reliableSequence + 1)).LastOrDefault();
                    if(item != null)
                        SelectedItem = item;
                }
            }

            UpdatePercentage();
	    }

	    private void UpdatePercentage() {
		    Percentage = CalculateProgressBarPercent(Checksheet);
		    // Compared directly with PercentMinimum, which is MinPercent divided by 100; a null
		    // Percentage fails the comparison and gets the alert colour.
		    PercentageColour = (double?) Percentage >= PercentMinimum ? UserSettings.CurrentTheme.GoodColourPrimary : UserSettings.CurrentTheme.AlertColourPrimary;
	    }
    }
}
