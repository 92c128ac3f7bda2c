/*
 * Builds the app's shared styles in code rather than XAML. Load first copies every Color and
 * Thickness of the theme into the dictionary. It then adds one keyed label style and a series of
 * class styles built by Style<T> and registered by Add<T>. Colour setters hold DynamicResource
 * values named after Theme properties, so they resolve to the entries ApplyTo wrote. Each style
 * also applies to subclasses of its target type.
 */
using System;
using Gallenex.Mobile.Core.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Gallenex.Mobile.Core.Styles
{
    /// <summary>
    /// The app-wide resources: the theme's keys, the keyed label style <c>DataLabel</c> and the style classes the
    /// pages name in StyleClass. Colours are set as dynamic resources, so they follow a change of theme.
    /// </summary>
    public static class CoreStyles
    {
        /// <summary>Font aliases; the platform maps them to its fonts (the device screen prints glyphs as text).</summary>
        public const string FontAwesomeSolid = "FontAwesomeSolid", FontAwesomeRegular = "FontAwesomeRegular", Roboto = "Roboto", RobotoBold = "RobotoBold";

        /// <summary>Fills <paramref name="resources"/> with the theme and the styles.</summary>
        public static void Load(ResourceDictionary resources, Theme theme)
        {
            // The theme entries are written by indexer and are simply overwritten on a repeat
            // call. The keyed "DataLabel" is added with ResourceDictionary.Add, which throws on an
            // existing key, so Load expects a dictionary that lacks that key.
            theme.ApplyTo(resources);
            // nameof ties each resource key to a Theme property name, so renaming a Theme colour
            // renames the key in both places.
            var text = Dynamic(nameof(Theme.TextColour));

            // A null class makes this a style used only where it is referenced by the key
            // DataLabel. It is not applied by StyleClass.
            var dataLabel = Style<Label>(null, (Label.FontSizeProperty, 12d), (Label.FontAttributesProperty, FontAttributes.Bold), (Label.TextColorProperty, Dynamic(nameof(Theme.BodyIconButtonColour))));
            resources.Add("DataLabel", dataLabel);
            // This class style repeats the keyed style's setters, so StyleClass="DataLabel" and
            // the key give the same look. Change both together.
            Add<Label>(resources, "DataLabel", (Label.FontSizeProperty, 12d), (Label.FontAttributesProperty, FontAttributes.Bold), (Label.TextColorProperty, Dynamic(nameof(Theme.BodyIconButtonColour))));
            // Class styles sharing a name are kept together under that class. Each applies only to
            // its own target type: a Label of class Data gets this one, an Entry the next.
            Add<Label>(resources, "Data", (Label.FontSizeProperty, 16d), (Label.TextColorProperty, text));
            Add<Entry>(resources, "Data", (Entry.FontSizeProperty, 16d), (Entry.TextColorProperty, text));
            Add<Label>(resources, "Label", (Label.FontSizeProperty, 14d), (Label.TextColorProperty, text));
            Add<Label>(resources, "AboutText", (Label.FontSizeProperty, 14d), (Label.TextColorProperty, text));
            Add<Label>(resources, "AboutTitle", (Label.FontSizeProperty, 20d), (Label.FontAttributesProperty, FontAttributes.Bold), (Label.TextColorProperty, text));
            Add<Editor>(resources, "AboutTitle", (Editor.FontSizeProperty, 18d), (Editor.TextColorProperty, text));
            Add<Label>(resources, "LoginTitleStyle", (Label.FontSizeProperty, 22d), (Label.FontAttributesProperty, FontAttributes.Bold), (Label.HorizontalTextAlignmentProperty, TextAlignment.Center));
            Add<Label>(resources, "AlarmText", (Label.FontSizeProperty, 12d), (Label.TextColorProperty, Dynamic(nameof(Theme.AlertColourPrimary))));
            Add<Label>(resources, "ListViewText", (Label.FontSizeProperty, 14d), (Label.TextColorProperty, text));
            Add<Label>(resources, "ListViewTitle", (Label.FontSizeProperty, 16d), (Label.FontAttributesProperty, FontAttributes.Bold), (Label.TextColorProperty, text));
            // "Alert" is defined for StackLayout, Label and ImageButton. A horizontal bar and its
            // label and button each pick the style for their own type.
            Add<StackLayout>(resources, "Alert", (StackLayout.OrientationProperty, StackOrientation.Horizontal), (Layout.PaddingProperty, new Thickness(8, 4)),
                (VisualElement.BackgroundColorProperty, Dynamic(nameof(Theme.BackgroundAlertColour))));
            Add<Label>(resources, "Alert", (Label.TextColorProperty, Dynamic(nameof(Theme.AlertColourPrimary))), (View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand),
                (View.VerticalOptionsProperty, LayoutOptions.Center));
            Add<ImageButton>(resources, "Alert", (VisualElement.BackgroundColorProperty, Color.Transparent), (VisualElement.WidthRequestProperty, 32d), (VisualElement.HeightRequestProperty, 32d));
            // The text colour is a fixed white rather than a theme resource. CornerRadius takes an
            // int here.
            Add<Button>(resources, "Button", (VisualElement.BackgroundColorProperty, Dynamic(nameof(Theme.ButtonColour))), (Button.TextColorProperty, Color.White), (Button.CornerRadiusProperty, 4));
            Add<ImageButton>(resources, "ImageButton", (VisualElement.BackgroundColorProperty, Color.Transparent), (VisualElement.WidthRequestProperty, 40d), (VisualElement.HeightRequestProperty, 40d));
            Add<ExpandableItem>(resources, "Card", (VisualElement.BackgroundColorProperty, Dynamic(nameof(Theme.ForegroundColour))));
            Add<CarouselView>(resources, "Carousel", (CarouselView.LoopProperty, false));
            Add<Page>(resources, "DetailPage", (VisualElement.BackgroundColorProperty, Dynamic(nameof(Theme.BackgroundColour))));
            Add<Entry>(resources, "FluidEntry", (Entry.FontSizeProperty, 16d), (Entry.TextColorProperty, text));
            Add<Entry>(resources, "IndicatorNumericEntry", (Entry.FontSizeProperty, 18d), (InputView.KeyboardProperty, Keyboard.Numeric), (Entry.HorizontalTextAlignmentProperty, TextAlignment.End));
            Add<Picker>(resources, "IndicatorPicker", (Picker.FontSizeProperty, 16d), (Picker.TextColorProperty, text));
            Add<Picker>(resources, "WorkRequestPicker", (Picker.FontSizeProperty, 16d), (Picker.TextColorProperty, text));
            // The literals are typed to match each property: float for Frame's corner radius,
            // double for sizes.
            Add<Frame>(resources, "ListViewFrame", (Layout.PaddingProperty, new Thickness(8)), (View.MarginProperty, new Thickness(4, 2)), (Frame.HasShadowProperty, false), (Frame.CornerRadiusProperty, 4f));
            // This style sets only the border colour. A frame combines it with ListViewFrame by
            // listing both classes in StyleClass.
            Add<Frame>(resources, "ListViewFrameBorder", (Frame.BorderColorProperty, Dynamic(nameof(Theme.BorderColour))));
            // The editor grows with its text from a minimum height of 120.
            Add<Editor>(resources, "NotesEntry", (Editor.AutoSizeProperty, EditorAutoSizeOption.TextChanges), (VisualElement.MinimumHeightRequestProperty, 120d));
            Add<Editor>(resources, "RequiredPlaceholder", (Editor.PlaceholderColorProperty, Dynamic(nameof(Theme.AlertColourPrimary))));
            Add<SearchBar>(resources, "Search", (VisualElement.BackgroundColorProperty, Color.Transparent));
        }

        /// <summary>A value that makes a style setter follow the resource <paramref name="key"/>.</summary>
        public static DynamicResource Dynamic(string key) => new DynamicResource(key);

        private static void Add<T>(ResourceDictionary resources, string styleClass, params (BindableProperty property, object value)[] setters) where T : BindableObject =>
            resources.Add(Style<T>(styleClass, setters));

        /// <summary>
        /// Used by Load for the keyed style and by Add&lt;T&gt; for every class style.
        /// </summary>
        private static Style Style<T>(string styleClass, params (BindableProperty property, object value)[] setters) where T : BindableObject
        {
            // ApplyToDerivedTypes lets "DetailPage" reach a ContentPage and "Card" reach
            // subclasses of ExpandableItem.
            var style = new Style(typeof(T)) { Class = styleClass, ApplyToDerivedTypes = true };
            foreach (var (property, value) in setters)
                style.Setters.Add(new Setter { Property = property, Value = value });
            return style;
        }
    }
}
