/*
 * Builds the visual tree for one previous-reading entry in code. It returns a styled Frame that
 * wraps an ExpandableItem: the title row shows a label bound to the combined collected value, and
 * the expandable body holds a ReadingCard. Each call creates new view instances, so no two items
 * share views. All bindings resolve against the binding context the frame inherits.
 */
using System.Collections.Generic;
using Gallenex.Mobile.Core.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallenex.Mobile.Inspections.Controls
{
    public partial class IndicatorDetailCommon : ScrollView
    {
        private sealed class PreviousReadingTemplate
        {
            internal object LoadDataTemplate()
            {
                var frame = new Frame
                {
                    StyleClass = new List<string> { "ListViewFrame" },
                    Padding = new Thickness(5d),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    AutomationId = "previous_reading_card_entry_id"
                };
                // A dynamic resource rather than a fixed colour, so the border follows changes to
                // the resource dictionary at runtime.
                frame.SetDynamicResource(Frame.BorderColorProperty, "BorderColour");

                var expandableItem = new ExpandableItem
                {
                    IsVisible = true,
                    StyleClass = new List<string> { "Card" }
                };
                expandableItem.SetDynamicResource(Xamarin.Forms.Layout.PaddingProperty, "CardPadding");
                // TwoWay writes expand and collapse changes made on the control back to the bound
                // Expanded property, keeping both in step.
                expandableItem.SetBinding(ExpandableItem.CardExpandedProperty, new Binding("Expanded", BindingMode.TwoWay));

                var collapsedIcon = new FontImageSource
                {
                    FontFamily = "FontAwesomeSolid",
                    Glyph = "\uF078"
                };
                collapsedIcon.SetDynamicResource(FontImageSource.ColorProperty, "BodyIconButtonColour");
                // Both icons take their colour from the same dynamic resource key, so a theme
                // change recolours them together.
                expandableItem.SetValue(ExpandableItem.CollapsedIconSourceProperty, collapsedIcon);

                var expandedIcon = new FontImageSource
                {
                    FontFamily = "FontAwesomeSolid",
                    Glyph = "\uF077"
                };
                expandedIcon.SetDynamicResource(FontImageSource.ColorProperty, "BodyIconButtonColour");
                expandableItem.SetValue(ExpandableItem.ExpandedIconSourceProperty, expandedIcon);

                var valueLabel = new Label
                {
                    StyleClass = new List<string> { "ListViewText" },
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                valueLabel.SetBinding(Label.TextProperty, new Binding("ValueCollectedCombinedBinding"));

                var titleLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                titleLayout.Children.Add(valueLabel);
                // The title takes a layout rather than plain text, so more elements can sit beside
                // the value label horizontally.
                expandableItem.SetValue(ExpandableItem.TitleProperty, titleLayout);

                var contentLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    AutomationId = "previous_reading_card_entry_content_id"
                };
                // No binding is set on ReadingCard here, so it reads from the binding context it
                // inherits through the frame.
                contentLayout.Children.Add(new ReadingCard());
                expandableItem.SetValue(ExpandableItem.ContentProperty, contentLayout);

                frame.Content = expandableItem;
                // The frame is the root of the built tree, returned as object.
                return frame;
            }
        }
    }
}
