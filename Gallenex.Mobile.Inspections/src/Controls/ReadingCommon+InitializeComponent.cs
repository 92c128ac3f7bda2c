/*
 * Builds a reading row grid in code, binding its entry, pickers, labels, switch and
 * measurement-point buttons to binding-context properties.
 */
using System.Collections.Generic;
using Gallenex.Mobile.Core.Behaviors;
using Gallenex.Mobile.Core.Controls;
using Gallenex.Mobile.Core.Converters;
using Gallenex.Mobile.Inspections.Converters;
using Xamarin.Forms;
using AppResources = Gallenex.Mobile.Inspections.Resources;

namespace Gallenex.Mobile.Inspections.Controls {
    public partial class ReadingCommon : global::Xamarin.Forms.Grid {

        /// <summary>
        /// Several children share grid cells, such as the entry and state picker in row 0, so only
        /// their bound visibility flags keep them from overlapping.
        /// </summary>
        private void InitializeComponent() {
            var valueIsNotNull = new ValueIsNotNullConverter();
            var nullableBoolConverter = new NullableBoolConverter();
            var nullableLowerReadingReasonConverter = new NullableLowerReadingReasonConverter();
            var nullableEnumerableLowerReadingReasonConverter = new NullableEnumerableLowerReadingReasonConverter();
            var listNotEmptyConverter = new ListIsNotEmptyConverter();

            var resources = new ResourceDictionary();
            Resources = resources;
            resources.Add("valueIsNotNull", valueIsNotNull);
            resources.Add("nullableBoolConverter", nullableBoolConverter);
            resources.Add("nullableLowerReadingReasonConverter", nullableLowerReadingReasonConverter);
            resources.Add("nullableEnumerableLowerReadingReasonConverter", nullableEnumerableLowerReadingReasonConverter);
            resources.Add("ListNotEmptyConverter", listNotEmptyConverter);

            HorizontalOptions = LayoutOptions.FillAndExpand;
            Padding = new Thickness(5d, 5d, 5d, 5d);
            SetBinding(BackgroundColorProperty, new Binding("StackLayoutBackgroundColour"));
            RowSpacing = 0d;

            RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Numeric reading entry
            var numericEntry = new NumericEntry();
            numericEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("ValueCollectedEnabled"));
            numericEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("ValueCollectedVisible"));
            numericEntry.Placeholder = AppResources.IndicatorReadingPlaceholder;
            numericEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
            numericEntry.StyleClass = new List<string> { "IndicatorNumericEntry" };
            numericEntry.SetBinding(Entry.TextColorProperty, new Binding("LabelTextColour"));
            numericEntry.ReturnType = ReturnType.Done;
            Grid.SetRow(numericEntry, 0);
            Grid.SetColumn(numericEntry, 0);
            Grid.SetColumnSpan(numericEntry, 3);
            numericEntry.AutomationId = "numeric_entry_id";
            var numericValidationBehavior = new NumberValidatorBehavior();
            numericValidationBehavior.SetBinding(NumberValidatorBehavior.ValueProvidedProperty, new Binding("ValueCollected"));
            numericValidationBehavior.SetBinding(NumberValidatorBehavior.MinValueProperty, new Binding("LowLimit"));
            numericValidationBehavior.SetBinding(NumberValidatorBehavior.MaxValueProperty, new Binding("HighLimit"));
            numericEntry.Behaviors.Add(numericValidationBehavior);
            Children.Add(numericEntry);

            // Unit of measure
            var unitLabel = new Label();
            unitLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ValueCollectedVisible"));
            unitLabel.SetBinding(Label.TextProperty, new Binding("UnitOfMeasure"));
            unitLabel.SetBinding(Label.TextColorProperty, new Binding("LabelColour"));
            unitLabel.VerticalOptions = LayoutOptions.Center;
            unitLabel.MinimumWidthRequest = 100d;
            unitLabel.Margin = new Thickness(-5d, 0d, 0d, 0d);
            Grid.SetRow(unitLabel, 0);
            Grid.SetColumn(unitLabel, 3);
            unitLabel.AutomationId = "uom_id";
            Children.Add(unitLabel);

            // Current state name
            var stateNameLabel = new Label();
            stateNameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ValueCollectedVisible"));
            stateNameLabel.SetBinding(Label.TextProperty, new Binding("CurrentState.State.StateName"));
            stateNameLabel.SetBinding(Label.TextColorProperty, new Binding("LabelColour"));
            stateNameLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
            Grid.SetRow(stateNameLabel, 1);
            Grid.SetColumn(stateNameLabel, 0);
            Grid.SetColumnSpan(stateNameLabel, 2);
            Children.Add(stateNameLabel);

            // State picker
            var currentStatePicker = new CarouselPicker();
            currentStatePicker.SetBinding(VisualElement.IsEnabledProperty, new Binding("CurrentStateEnabled"));
            currentStatePicker.SetBinding(VisualElement.IsVisibleProperty, new Binding("CurrentStateEnabled"));
            currentStatePicker.Title = AppResources.IndicatorReadingPlaceholder;
            currentStatePicker.SetBinding(CarouselPicker.CurrentItemProperty, new Binding("CurrentState", BindingMode.TwoWay));
            currentStatePicker.SetBinding(CarouselPicker.CurrentItemsProperty, new Binding("IndicatorStates"));
            currentStatePicker.SetBinding(Picker.TextColorProperty, new Binding("LabelColour"));
            currentStatePicker.HorizontalOptions = LayoutOptions.FillAndExpand;
            currentStatePicker.StyleClass = new List<string> { "IndicatorPicker" };
            Grid.SetRow(currentStatePicker, 0);
            Grid.SetColumn(currentStatePicker, 0);
            Grid.SetColumnSpan(currentStatePicker, 3);
            currentStatePicker.AutomationId = "state_picker_id";
            Children.Add(currentStatePicker);

            // Current meter reading caption and value
            var meterReadingLabel = new Label();
            meterReadingLabel.Text = AppResources.CurrentMeterReading;
            meterReadingLabel.StyleClass = new List<string> { "ListViewText" };
            meterReadingLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("CurrentMeterReading", converter: valueIsNotNull));
            meterReadingLabel.SetBinding(Label.TextColorProperty, new Binding("LabelColour"));
            Grid.SetRow(meterReadingLabel, 2);
            Grid.SetColumn(meterReadingLabel, 0);
            meterReadingLabel.AutomationId = "meter_reading_id";
            Children.Add(meterReadingLabel);

            var meterReadingValueLabel = new Label();
            meterReadingValueLabel.SetBinding(Label.TextProperty, new Binding("CurrentMeterReading"));
            meterReadingValueLabel.StyleClass = new List<string> { "ListViewText" };
            meterReadingValueLabel.SetBinding(Label.TextColorProperty, new Binding("LabelColour"));
            Grid.SetRow(meterReadingValueLabel, 2);
            Grid.SetColumn(meterReadingValueLabel, 1);
            Children.Add(meterReadingValueLabel);

            // Reason for lower reading
            var reasonTitleLabel = new Label();
            reasonTitleLabel.Text = AppResources.IndicatorReadingReasonForLowerReading;
            reasonTitleLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("CumulativeCollected"));
            reasonTitleLabel.StyleClass = new List<string> { "ListViewTitle" };
            Grid.SetRow(reasonTitleLabel, 3);
            Grid.SetColumn(reasonTitleLabel, 0);
            Grid.SetColumnSpan(reasonTitleLabel, 2);
            Children.Add(reasonTitleLabel);

            var changeReasonStackLayout = new StackLayout();
            changeReasonStackLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("CumulativeCollected"));
            Grid.SetRow(changeReasonStackLayout, 4);
            Grid.SetColumn(changeReasonStackLayout, 0);
            Grid.SetColumnSpan(changeReasonStackLayout, 2);
            changeReasonStackLayout.Orientation = StackOrientation.Horizontal;

            var reasonPicker = new CarouselPicker();
            reasonPicker.SetBinding(VisualElement.IsEnabledProperty, new Binding("LowerCumulativeReading", converter: nullableBoolConverter));
            reasonPicker.SetBinding(CarouselPicker.CurrentItemsProperty, new Binding("ValidReasonsForLowerReading", converter: nullableEnumerableLowerReadingReasonConverter));
            reasonPicker.SetBinding(CarouselPicker.CurrentItemProperty, new Binding("ReasonForLowerReading", BindingMode.TwoWay, nullableLowerReadingReasonConverter));
            reasonPicker.HorizontalOptions = LayoutOptions.FillAndExpand;
            reasonPicker.StyleClass = new List<string> { "IndicatorPicker" };
            reasonPicker.AutomationId = "reason_for_lower_reading_picker_id";
            changeReasonStackLayout.Children.Add(reasonPicker);

            var reasonImage = new Image();
            reasonImage.WidthRequest = 36d;
            reasonImage.HeightRequest = 36d;
            reasonImage.SetBinding(Image.SourceProperty, new Binding("ReasonForLowerReadingIcon"));
            reasonImage.AutomationId = "reason_for_lower_reading_icon_id";
            changeReasonStackLayout.Children.Add(reasonImage);
            Children.Add(changeReasonStackLayout);

            // Fixed during inspection
            var switchStackLayout = new StackLayout();
            switchStackLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("NonCumulativeCollected"));
            Grid.SetRow(switchStackLayout, 3);
            Grid.SetColumn(switchStackLayout, 0);
            Grid.SetColumnSpan(switchStackLayout, 2);
            switchStackLayout.Orientation = StackOrientation.Horizontal;

            var fixedLabel = new Label();
            fixedLabel.Text = AppResources.IndicatorDetailFixedDuringInspection;
            fixedLabel.SetBinding(Label.TextColorProperty, new Binding("LabelColour"));
            switchStackLayout.Children.Add(fixedLabel);

            var fixedSwitch = new Switch();
            fixedSwitch.SetBinding(VisualElement.IsEnabledProperty, new Binding("CurrentStateInAlarm"));
            fixedSwitch.AutomationId = "fixed_during_inspection_switch_id";
            var nullableSwitchBehavior = new NullableSwitchBehavior();
            nullableSwitchBehavior.SetBinding(NullableSwitchBehavior.SwitchValueProperty, new Binding("Fixed", BindingMode.TwoWay));
            fixedSwitch.Behaviors.Add(nullableSwitchBehavior);
            switchStackLayout.Children.Add(fixedSwitch);
            Children.Add(switchStackLayout);

            // Measurement point buttons
            var mmpButtonLayout = new FlexLayout();
            mmpButtonLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasMultipleMeasurementPoints", converter: nullableBoolConverter));
            mmpButtonLayout.Direction = FlexDirection.Row;
            mmpButtonLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            mmpButtonLayout.Wrap = FlexWrap.NoWrap;
            Grid.SetColumnSpan(mmpButtonLayout, 4);
            Grid.SetRow(mmpButtonLayout, 4);
            Grid.SetColumn(mmpButtonLayout, 0);

            var notesButton = new Button();
            notesButton.Text = AppResources.Notes;
            notesButton.StyleClass = new List<string> { "Button" };
            notesButton.Margin = new Thickness(0d, 0d, 5d, 0d);
            notesButton.SetBinding(Button.CommandProperty, new Binding("MeasurementPointReadingNotesClickedCommand"));
            notesButton.AutomationId = "mmp_notes_button_id";
            mmpButtonLayout.Children.Add(notesButton);

            var takePhotoButton = new Button();
            takePhotoButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("SupportsMultipleMeasurementPointPhotos", converter: nullableBoolConverter));
            takePhotoButton.Text = "\uF030";
            takePhotoButton.FontFamily = "FontAwesomeSolid";
            takePhotoButton.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button));
            takePhotoButton.StyleClass = new List<string> { "Button" };
            takePhotoButton.Margin = new Thickness(0d, 0d, 5d, 0d);
            takePhotoButton.SetBinding(Button.CommandProperty, new Binding("MeasurementPointTakePhotoClickedCommand"));
            takePhotoButton.AutomationId = "mmp_take_photo_button_id";
            mmpButtonLayout.Children.Add(takePhotoButton);

            var pickPhotoButton = new Button();
            pickPhotoButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("SupportsMultipleMeasurementPointPhotos", converter: nullableBoolConverter));
            pickPhotoButton.Text = "\uF0C6";
            pickPhotoButton.FontFamily = "FontAwesomeSolid";
            pickPhotoButton.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button));
            pickPhotoButton.StyleClass = new List<string> { "Button" };
            pickPhotoButton.Margin = new Thickness(0d, 0d, 5d, 0d);
            pickPhotoButton.SetBinding(Button.CommandProperty, new Binding("MeasurementPointPickPhotoClickedCommand"));
            pickPhotoButton.AutomationId = "mmp_pick_photo_button_id";
            mmpButtonLayout.Children.Add(pickPhotoButton);

            var viewPhotoButton = new Button();
            viewPhotoButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Photos", converter: listNotEmptyConverter));
            viewPhotoButton.Text = "\uF302";
            viewPhotoButton.FontFamily = "FontAwesomeSolid";
            viewPhotoButton.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button));
            viewPhotoButton.StyleClass = new List<string> { "Button" };
            viewPhotoButton.Margin = new Thickness(0d, 0d, 5d, 0d);
            viewPhotoButton.SetBinding(Button.CommandProperty, new Binding("MeasurementPointViewPhotoClickedCommand"));
            viewPhotoButton.AutomationId = "mmp_view_photo_button_id";
            mmpButtonLayout.Children.Add(viewPhotoButton);

            var deleteButton = new Button();
            deleteButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVariableMeasurementPointsType"));
            deleteButton.Text = "\uF2ED";
            deleteButton.FontFamily = "FontAwesomeSolid";
            deleteButton.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button));
            deleteButton.StyleClass = new List<string> { "Button" };
            deleteButton.SetBinding(Button.CommandProperty, new Binding("DeleteMeasurementPointClickedCommand"));
            deleteButton.AutomationId = "mmp_delete_button_id";
            mmpButtonLayout.Children.Add(deleteButton);

            Children.Add(mmpButtonLayout);
        }
    }
}
