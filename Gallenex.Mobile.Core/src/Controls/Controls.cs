/*
 * Reusable Xamarin.Forms views built in code. Colours and padding come through dynamic resources
 * keyed by the names of Theme properties, and look comes through style classes, so a resource
 * change restyles the views while they are shown. BarcodeNotification binds by property path to
 * the binding context it inherits from the page, while EmptyView binds its inner views to itself.
 * ExpandableItem forwards its Title and Content properties into private content views and keeps
 * the body's visibility and the toggle's icon in step with CardExpanded.
 */
using Gallenex.Mobile.Core.Styles;
using Xamarin.Forms;

namespace Gallenex.Mobile.Core.Controls
{
    /// <summary>A card: a stack of views on the theme's card colour, with an optional caption (<see cref="Title"/>) on top.</summary>
    public class BaseCard : StackLayout
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(BaseCard), null, propertyChanged: (b, o, n) => ((BaseCard)b).ShowTitle());

        private Label caption;

        public BaseCard()
        {
            // The resource keys are the Theme property names, so the resource dictionary must hold
            // entries under those names for the card to pick them up.
            SetDynamicResource(PaddingProperty, nameof(Theme.CardPadding));
            SetDynamicResource(BackgroundColorProperty, nameof(Theme.ForegroundColour));
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        private void ShowTitle()
        {
            // The caption is made on the first change of Title and inserted at index 0, so it sits
            // above every other child; later changes reuse it.
            if (caption == null)
            {
                caption = new Label { StyleClass = new[] { "ListViewTitle" } };
                Children.Insert(0, caption);
            }

            caption.Text = Title;
            // An empty or null title hides the caption instead of removing it, so a later title
            // shows in the same place.
            caption.IsVisible = !string.IsNullOrEmpty(Title);
        }
    }

    /// <summary>What a list shows when it is empty: a large icon and a message.</summary>
    public class EmptyView : ContentView
    {
        public static readonly BindableProperty SourceIconProperty = BindableProperty.Create(nameof(SourceIcon), typeof(ImageSource), typeof(EmptyView));

        public static readonly BindableProperty TextToShowProperty = BindableProperty.Create(nameof(TextToShow), typeof(string), typeof(EmptyView));

        public EmptyView()
        {
            var icon = new Image { HeightRequest = 64, WidthRequest = 64, HorizontalOptions = LayoutOptions.Center };
            // Setting source: this makes the inner views read this view's own properties rather
            // than the binding context inherited from the page.
            icon.SetBinding(Image.SourceProperty, new Binding(nameof(SourceIcon), source: this));
            var text = new Label { StyleClass = new[] { "ListViewText" }, HorizontalTextAlignment = TextAlignment.Center };
            text.SetBinding(Label.TextProperty, new Binding(nameof(TextToShow), source: this));
            Content = new StackLayout { Padding = 20, VerticalOptions = LayoutOptions.Center, Children = { icon, text } };
        }

        public ImageSource SourceIcon
        {
            get => (ImageSource)GetValue(SourceIconProperty);
            set => SetValue(SourceIconProperty, value);
        }

        public string TextToShow
        {
            get => (string)GetValue(TextToShowProperty);
            set => SetValue(TextToShowProperty, value);
        }
    }

    /// <summary>A stack that lets its children (a list, usually) fill the height left, so a list is never measured to nothing.</summary>
    public class MeasurementFlooringLayout : StackLayout
    {
        public MeasurementFlooringLayout()
        {
            // The layout itself expands as well, so the height it hands to its children is what
            // its parent has left.
            VerticalOptions = LayoutOptions.FillAndExpand;
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            // Each View child gets FillAndExpand, overriding the vertical options it came with.
            if (child is View view)
                view.VerticalOptions = LayoutOptions.FillAndExpand;
        }
    }

    /// <summary>
    /// The banner shown while a list is filtered by a scanned barcode (the page model's Scanned and ScannedBarcode),
    /// with a button that clears the filter (ClearScannedCommand).
    /// </summary>
    public class BarcodeNotification : ContentView
    {
        public BarcodeNotification()
        {
            var classes = new[] { "Alert" };
            var text = new Label { StyleClass = classes };
            // The resource format is applied to ScannedBarcode. When the value is null, or the
            // context has no such property, the filtered text is shown instead.
            text.SetBinding(Label.TextProperty, new Binding("ScannedBarcode", stringFormat: Core.Resources.BarcodeNotificationText) { FallbackValue = Core.Resources.BarcodeNotificationFiltered, TargetNullValue = Core.Resources.BarcodeNotificationFiltered });
            text.SetDynamicResource(Label.TextColorProperty, nameof(Theme.TextColour));
            var clear = new ImageButton { StyleClass = classes, AutomationId = "clear_scanned_id", Source = new FontImageSource { FontFamily = CoreStyles.FontAwesomeSolid, Glyph = "\uF057" } };
            clear.Source.SetDynamicResource(FontImageSource.ColorProperty, nameof(Theme.BodyIconButtonColour));
            // This path resolves against the binding context, so the clearing command lives on the
            // page model.
            clear.SetBinding(ImageButton.CommandProperty, "ClearScannedCommand");
            var banner = new StackLayout { StyleClass = classes, Children = { text, clear } };
            banner.SetDynamicResource(BackgroundColorProperty, nameof(Theme.BackgroundWarningColour));
            Content = banner;
            // Hidden from the start; FallbackValue keeps it hidden when the binding context has no
            // Scanned property.
            IsVisible = false;
            SetBinding(IsVisibleProperty, new Binding("Scanned") { FallbackValue = false });
        }
    }

    /// <summary>
    /// A collapsible card: a header (<see cref="Title"/> and the expand/collapse icon, both tappable) and a body
    /// (<see cref="Content"/>) shown while <see cref="CardExpanded"/>.
    /// </summary>
    public class ExpandableItem : StackLayout
    {
        public static readonly BindableProperty CardExpandedProperty = BindableProperty.Create(nameof(CardExpanded), typeof(bool), typeof(ExpandableItem), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((ExpandableItem)b).Update());

        public static readonly BindableProperty CollapsedIconSourceProperty = BindableProperty.Create(nameof(CollapsedIconSource), typeof(ImageSource), typeof(ExpandableItem),
            propertyChanged: (b, o, n) => ((ExpandableItem)b).Update());

        public static readonly BindableProperty ExpandedIconSourceProperty = BindableProperty.Create(nameof(ExpandedIconSource), typeof(ImageSource), typeof(ExpandableItem),
            propertyChanged: (b, o, n) => ((ExpandableItem)b).Update());

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(View), typeof(ExpandableItem),
            propertyChanged: (b, o, n) => ((ExpandableItem)b).title.Content = (View)n);

        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ExpandableItem),
            propertyChanged: (b, o, n) => ((ExpandableItem)b).body.Content = (View)n);

        private readonly ContentView title = new ContentView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
        /// <summary>
        /// Starts hidden to match CardExpanded's default of false. The toggle has no icon until
        /// CardExpanded or one of the icon properties is set, because only their changes call
        /// Update.
        /// </summary>
        private readonly ContentView body = new ContentView { IsVisible = false };
        private readonly ImageButton toggle = new ImageButton { BackgroundColor = Color.Transparent, WidthRequest = 32, HeightRequest = 32, AutomationId = "expand_button_id" };

        public ExpandableItem()
        {
            // Tapping the button or anywhere on the header runs this one command. When
            // CardExpanded is bound with its default TwoWay mode, the new state goes back to the
            // model.
            toggle.Command = new Command(() => CardExpanded = !CardExpanded);
            var header = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { title, toggle } };
            header.GestureRecognizers.Add(new TapGestureRecognizer { Command = toggle.Command });
            Children.Add(header);
            Children.Add(body);
        }

        public bool CardExpanded
        {
            get => (bool)GetValue(CardExpandedProperty);
            set => SetValue(CardExpandedProperty, value);
        }

        public ImageSource CollapsedIconSource
        {
            get => (ImageSource)GetValue(CollapsedIconSourceProperty);
            set => SetValue(CollapsedIconSourceProperty, value);
        }

        public ImageSource ExpandedIconSource
        {
            get => (ImageSource)GetValue(ExpandedIconSourceProperty);
            set => SetValue(ExpandedIconSourceProperty, value);
        }

        public View Title
        {
            get => (View)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        private void Update()
        {
            body.IsVisible = CardExpanded;
            toggle.Source = CardExpanded ? ExpandedIconSource : CollapsedIconSource;
        }
    }

    /// <summary>An entry for numbers (numeric keyboard); see NumberValidatorBehavior for checking them.</summary>
    public class NumericEntry : Entry
    {
        public NumericEntry()
        {
            // Only the keyboard is set here; checking the text is left to NumberValidatorBehavior.
            Keyboard = Keyboard.Numeric;
        }
    }

    /// <summary>A web view for server-provided HTML; the platform renders every WebView with JavaScript off.</summary>
    public class WebViewNoJavaScript : WebView
    {
    }
}
