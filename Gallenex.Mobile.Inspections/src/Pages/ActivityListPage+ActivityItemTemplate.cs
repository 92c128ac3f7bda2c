/*
 * Builds in code the visual tree for one row of the activity list. The outer frame's colour
 * follows the row's BorderColour and wraps an inner frame. That inner frame holds an
 * AbsoluteLayout that overlays a download spinner on a five-row, three-column grid of icon, title,
 * percent, checksheet number, date, activity code, asset, last-done text and favourite button. Row
 * values bind to "Item." paths on each row's binding context, while the tap and favourite commands
 * come from the nearest ActivityListPageModel above the row and receive the row context as their
 * parameter. Converters are fetched by key, from page resources first and then from application
 * resources.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Gallenex.Mobile.Inspections.PageModels;
using Gallenex.Mobile.Core.Converters;
using Gallenex.Mobile.Core.Styles;

namespace Gallenex.Mobile.Inspections.Pages
{
    public partial class ActivityListPage : BaseInspectionsPage
    {
        /// <summary>
        /// Each call creates a fresh, unshared set of controls, so every row gets its own tree; the
        /// value returned is the outer background frame.
        /// </summary>
        internal object LoadDataTemplate()
        {
            // Download indicator
            ActivityIndicator activityIndicator = new ActivityIndicator();
            // Visibility and running state share the Downloading flag, so the spinner is both
            // hidden and stopped whenever the item is not downloading.
            activityIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("Item.Downloading"));
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("Item.Downloading"));
            // With all flags proportional, this is a quarter of the width at full height, centred
            // horizontally: in a 400-wide layout the spinner is 100 wide at x = 0.5 × (400 − 100)
            // = 150.
            AbsoluteLayout.SetLayoutBounds(activityIndicator, new Rectangle(0.5, 0, 0.25, 1));
            AbsoluteLayout.SetLayoutFlags(activityIndicator, AbsoluteLayoutFlags.All);

            Grid grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                RowSpacing = 0,
                AutomationId = "listitem_id"
            };
            // A dynamic resource, so a later change to ListViewMargins also reaches rows that
            // already exist.
            grid.SetDynamicResource(View.MarginProperty, "ListViewMargins");
            AbsoluteLayout.SetLayoutBounds(grid, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(grid, AbsoluteLayoutFlags.All);

            // Gesture recognizer
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            // The command is not on the row item: the binding climbs to the first ancestor whose
            // BindingContext is an ActivityListPageModel and takes ItemClickedCommand from there.
            tapGestureRecognizer.SetBinding(
                TapGestureRecognizer.CommandProperty,
                new Binding("ItemClickedCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ActivityListPageModel))));
            // "." passes the row's whole binding context as the command parameter.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            grid.GestureRecognizers.Add(tapGestureRecognizer);

            // Colums Definitions
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("40") });
            // The icon column is fixed at 40, this star column takes whatever is left, and the
            // auto column sizes to percent, date and heart content.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("auto") });

            // Rows Definitions
            grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("auto") });
            // Five auto rows, indices 0 to 4, each as tall as its tallest content; the children
            // below address these indices directly.
            grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("auto") });
            grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("auto") });
            grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("auto") });
            grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("auto") });

            // Image
            var image = new Image
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 0),
            };
            // Spanning rows 0 to 3 centres the icon against the title, checksheet, code and asset
            // lines but not the last-done row.
            Grid.SetRowSpan(image, 4);
            Grid.SetRow(image, 0);
            Grid.SetColumn(image, 0);
            // The icon comes from the document type through the uriConverter resource; the cast
            // throws if that key resolves to something that is not an IValueConverter.
            image.SetBinding(
                Image.SourceProperty,
                new Binding(
                    "Item.SourceDocumentType",
                    converter: (IValueConverter)StaticResource("uriConverter")));
            grid.Children.Add(image);

            // Title Label
            var titleLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                StyleClass = new List<string>() { "ListViewTitle" },
            };
            Grid.SetRow(titleLabel, 0);
            Grid.SetColumn(titleLabel, 1);
            titleLabel.SetBinding(Label.TextProperty, new Binding("Item.Title"));
            grid.Children.Add(titleLabel);

            // Percent Complete Label
            var percentCompleteLabel = new Label
            {
                StyleClass = new List<string>() { "ListViewText" },
                HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("End"),
                AutomationId = "percent_complete_id"
            };
            Grid.SetRow(percentCompleteLabel, 0);
            Grid.SetColumn(percentCompleteLabel, 2);
            // The format appends a percent sign, so 75 is shown as "75%".
            percentCompleteLabel.SetBinding(Label.TextProperty, new Binding("Item.PercentComplete", stringFormat: "{0}%"));
            grid.Children.Add(percentCompleteLabel);

            // Checksheet Number Badge
            var checksheetBadge = new Label
            {
                StyleClass = new List<string>() { "ListViewText" },
                AutomationId = "checksheet_number_id"
            };
            Grid.SetRow(checksheetBadge, 1);
            Grid.SetColumn(checksheetBadge, 1);
            checksheetBadge.SetBinding(Label.TextProperty, "Item.ChecksheetNumber");
            // The same ChecksheetNumber value also drives visibility, through
            // ValueIsNotNullConverter.
            checksheetBadge.SetBinding(Label.IsVisibleProperty, "Item.ChecksheetNumber", converter: new ValueIsNotNullConverter());
            grid.Children.Add(checksheetBadge);

            // Date Label
            var dateLabel = new Label
            {
                StyleClass = new List<string>() { "ListViewText" },
                HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("End"),
            };
            Grid.SetRow(dateLabel, 1);
            Grid.SetColumn(dateLabel, 2);
            // Spans rows 1 and 2, to the right of the checksheet number and the activity code.
            Grid.SetRowSpan(dateLabel, 2);
            // No "Item." prefix here: TextColourCriteria is read from the row context itself, as
            // are HeartIcon and BorderColour further down.
            dateLabel.SetBinding(Label.TextColorProperty,
                                    new Binding("TextColourCriteria",
                                        converter: (IValueConverter)StaticResource("textColourConverter")));
            dateLabel.SetBinding(Label.TextProperty,
                                    new Binding("Item.ActivityDate",
                                        stringFormat: "{0:d}"));
            grid.Children.Add(dateLabel);


            // Activity Code Label
            var activityCodeLabel = new Label
            {
                StyleClass = new List<string>() { "ListViewText" },
            };
            Grid.SetRow(activityCodeLabel, 2);
            Grid.SetColumn(activityCodeLabel, 1);
            activityCodeLabel.SetBinding(Label.TextProperty, new Binding("Item.ActivityCode"));
            grid.Children.Add(activityCodeLabel);

            // Asset number and Title
            var assetNumberAndTitleLabel = new Label
            {
                StyleClass = new List<string>() { "ListViewText" },
            };
            Grid.SetRow(assetNumberAndTitleLabel, 3);
            Grid.SetColumn(assetNumberAndTitleLabel, 1);
            assetNumberAndTitleLabel.SetBinding(Label.TextProperty, new Binding("Item.AssignedAsset.NumberAndTitle"));
            grid.Children.Add(assetNumberAndTitleLabel);

            // Last Done on label
            var lastDoneOnValueLabel = new Label
            {
                StyleClass = new List<string>() { "ListViewText" },
            };
            // LastDoneOn is turned into text by the stringDate converter resource.
            lastDoneOnValueLabel.SetBinding(Label.TextProperty, new Binding("Item.AssignedStandardTask.LastDoneOn", converter: (IValueConverter)StaticResource("stringDate")));

            StackLayout lastDoneOn = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label
                    {
                        // A fixed caption from the resources, not bound, placed left of the bound
                        // value.
                        Text = Inspections.Resources.LastDoneOn,
                        StyleClass = new List<string>() { "ListViewText" },
                    },
                    lastDoneOnValueLabel
                }
            };
            // The caption and value sit side by side in the bottom row, in the middle column.
            Grid.SetRow(lastDoneOn, 4);
            Grid.SetColumn(lastDoneOn, 1);
            grid.Children.Add(lastDoneOn);

            // Favorite Button
            var favoriteButton = new ImageButton
            {
                HorizontalOptions = LayoutOptions.End,
                Aspect = Aspect.AspectFit,
                BackgroundColor = Color.Transparent
            };
            Grid.SetColumn(favoriteButton, 2);
            Grid.SetRow(favoriteButton, 3);
            // Rows 3 and 4 of the right column, below the date (rows 1 and 2) and the percent (row
            // 0).
            Grid.SetRowSpan(favoriteButton, 2);

            // Resolved the same way as the tap command, from the nearest ActivityListPageModel;
            // the row context is passed as parameter.
            favoriteButton.SetBinding(ImageButton.CommandProperty, new Binding("FavoriteCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ActivityListPageModel))));
            favoriteButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            favoriteButton.AutomationId = "favorite_button_id";
            favoriteButton.SetBinding(ImageButton.SourceProperty, new Binding("HeartIcon"));
            grid.Children.Add(favoriteButton);

            // Children draw in order, so the grid, added second, is drawn over the spinner.
            AbsoluteLayout absoluteLayout = new AbsoluteLayout
            {
                Children =
                {
                    activityIndicator,
                    grid
                }
            };

            // Mainframe
            Frame frame = new Frame { StyleClass = new List<string>() { "ListViewFrame" } };

            // Background
            Frame background = new Frame { StyleClass = new List<string>() { "ListViewFrameBorder" } };
            // Only the outer frame's colour is bound, so BorderColour shows wherever the inner
            // frame does not cover it.
            background.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BorderColour"));

            frame.Content = absoluteLayout;
            background.Content = frame;

            // The outer frame is the root that the list uses for the row.
            return background;
        }

        /// <summary>
        /// Page resources are checked first; if the key is absent there too, the application
        /// dictionary's indexer throws KeyNotFoundException.
        /// </summary>
        private object StaticResource(string key)
        {
            return Resources.TryGetValue(key, out object value)
                ? value
                : Application.Current.Resources[key];
        }

        /// <summary>
        /// The row loader that InitializeComponent hands to the item template: it builds each row
        /// through <see cref="LoadDataTemplate"/> of the page it belongs to.
        /// </summary>
        private sealed class ActivityItemTemplate
        {
            internal object[] parentValues;
            /// <summary>
            /// Must be assigned before the loader runs, because the call is forwarded to this
            /// page's LoadDataTemplate.
            /// </summary>
            internal ActivityListPage root;

            internal object LoadDataTemplate() => root.LoadDataTemplate();
        }
    }
}
