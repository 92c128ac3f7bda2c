using Gallenex.Mobile.Inspections.Interfaces;
using Gallenex.Mobile.Inspections.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallenex.Mobile.Inspections.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadingCommon : Grid
    {
        /// <summary>
        /// Every binding below has no Source, so it resolves against the BindingContext inherited
        /// from the host page. Property names are matched by string at runtime, and a name the
        /// context lacks just leaves that element at its default.
        /// </summary>
        public ReadingCommon()
        {
            // Must run first: it creates the named elements used below, which are null until then.
            InitializeComponent();

            // header colour
            this.Header.SetBinding(VisualElement.BackgroundColorProperty, nameof(IReadingPageModel.StackLayoutBackgroundColour));

            // value collected
            this.ValueCollectedEntry.SetBinding(VisualElement.IsEnabledProperty, nameof(IReadingPageModel.ValueCollectedEnabled));
            this.ValueCollectedStackLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(IReadingPageModel.ValueCollectedVisible));
            this.ValueCollectedLabel.SetBinding(Label.TextColorProperty, nameof(IReadingPageModel.LabelTextColour));
            // Entry.Text binds two-way by default, so typing writes back to ValueCollected.
            this.ValueCollectedEntry.SetBinding(Entry.TextProperty, nameof(IReadingPageModel.ValueCollected));

            // limits
            this.DataPointLowLabel.SetBinding(Label.TextProperty, nameof(IReadingPageModel.LowLimit));
            this.DataPointHighLabel.SetBinding(Label.TextProperty, nameof(IReadingPageModel.HighLimit));

            // ValueCollectedVisible also drives the stack layout and the unit label, so all three
            // show or hide together.
            this.ValueCollectedIndicatorLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(IReadingPageModel.ValueCollectedVisible));
            this.ValueCollectedUOMLabel.SetBinding(Label.TextProperty, nameof(IReadingPageModel.UnitOfMeasure));
            this.ValueCollectedUOMLabel.SetBinding(Label.TextColorProperty, nameof(IReadingPageModel.LabelColour));
            this.ValueCollectedUOMLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(IReadingPageModel.ValueCollectedVisible));

            // current state
            this.CurrentStateLabel.SetBinding(Label.TextProperty, "CurrentState.State.StateName");
            this.CurrentStateLabel.SetBinding(Label.TextColorProperty, nameof(IReadingPageModel.LabelColour));
            this.CurrentStateLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(IReadingPageModel.CurrentStateEnabled));
            // CurrentStateEnabled drives both state layouts together.
            this.StateAndColorLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(IReadingPageModel.CurrentStateEnabled));
            this.CurrentStatePicker.SetBinding(Picker.SelectedItemProperty, nameof(IReadingPageModel.CurrentState));
            this.CurrentStatePicker.SetBinding(Picker.ItemsSourceProperty, nameof(IReadingPageModel.IndicatorStates));

            // meter reading
            this.MeterReadingLabel.SetBinding(Label.TextColorProperty, nameof(IReadingPageModel.LabelColour));
            this.MeterReadingEntry.SetBinding(Entry.TextProperty, nameof(IReadingPageModel.CurrentMeterReading));
            this.MeterReadingUOMLabel.SetBinding(Label.TextColorProperty, nameof(IReadingPageModel.LabelColour));
            this.MeterReadingUOMLabel.SetBinding(Label.TextProperty, nameof(IReadingPageModel.CurrentMeterReading));

            // cumulative switches
            this.CumulativeCollectedLabel.SetBinding(Label.TextColorProperty, nameof(IReadingPageModel.LabelColour));
            this.CumulativeCollectedSwitch.SetBinding(Switch.IsToggledProperty, nameof(IReadingPageModel.CumulativeCollected));
            // The same flag drives the switch and this layout, so toggling the switch shows or
            // hides the cumulative entry.
            this.CumulativeEntryLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(IReadingPageModel.CumulativeCollected));
            this.LowerCumulativeSwitch.SetBinding(Switch.IsToggledProperty, nameof(IReadingPageModel.LowerCumulativeReading));

            this.ReasonForLowerReadingPicker.SetBinding(Picker.ItemsSourceProperty, nameof(IReadingPageModel.ValidReasonsForLowerReading));
            this.ReasonForLowerReadingPicker.SetBinding(Picker.SelectedItemProperty, nameof(IReadingPageModel.ReasonForLowerReading));
            this.ReasonForLowerReadingIconImage.SetBinding(Image.SourceProperty, nameof(IReadingPageModel.ReasonForLowerReadingIcon));

            // non cumulative switches
            this.NonCumulativeEntryLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(IReadingPageModel.NonCumulativeCollected));
            this.NonCumulativeCollectedLabel.SetBinding(Label.TextColorProperty, nameof(IReadingPageModel.LabelColour));

            // alarm and tamper
            this.TamperSliderLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(IReadingPageModel.CurrentStateInAlarm));
            // CheckBox.IsChecked is two-way by default, so ticking it sets Fixed.
            this.FixedCheckbox.SetBinding(CheckBox.IsCheckedProperty, nameof(IReadingPageModel.Fixed));
            this.AdditionalSensorTamperSwitch.SetBinding(VisualElement.IsVisibleProperty, nameof(IReadingPageModel.HasMultipleMeasurementPoints));

            // commands
            this.MeasurementPointReadingNotesButton.SetBinding(Button.CommandProperty, nameof(MeasurementPointReadingPageModel.MeasurementPointReadingNotesClickedCommand));

            // nameof only supplies the name string, so any BindingContext exposing these members
            // works, whatever its type.
            this.TakeMeasurementImageStackLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(MeasurementPointReadingPageModel.SupportsMultipleMeasurementPointPhotos));
            // A StackLayout has no Command, so a tap recognizer carries it; the recognizer takes
            // its binding context from the layout once added.
            var takeMeasurementImageTap = new TapGestureRecognizer();
            takeMeasurementImageTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(MeasurementPointReadingPageModel.MeasurementPointTakePhotoClickedCommand));
            this.TakeMeasurementImageStackLayout.GestureRecognizers.Add(takeMeasurementImageTap);
        }
    }
}
