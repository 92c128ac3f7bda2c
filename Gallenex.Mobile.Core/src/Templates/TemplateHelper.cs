using System.Collections.Generic;
using Gallenex.Mobile.Core.Converters;
using Gallenex.Mobile.Core.Pages;
using Gallenex.Mobile.Core.Styles;
using Xamarin.Forms;

namespace Gallenex.Mobile.Core.Templates
{
    /// <summary>The page chrome shared by the core's pages: the error and notification banners above the page's content.</summary>
    public static class TemplateHelper
    {
        /// <summary>The template <see cref="BasePage"/> uses when the page names none.</summary>
        public static ControlTemplate BannerTemplate { get; } = new ControlTemplate(() =>
        {
            var layout = new StackLayout();
            PopulateStackLayoutTemplate(layout);
            return layout;
        });

        /// <summary>
        /// Fills <paramref name="layout"/> (the root of a page's control template) with the error banner, the
        /// notification banner and the presenter of the page's content, all bound to the page's binding context (a
        /// template's root does not inherit it). The banners show the page model's
        /// ErrorMessage and NotificationMessage while they hold text; their button clears them.
        /// </summary>
        public static void PopulateStackLayoutTemplate(StackLayout layout)
        {
            layout.Spacing = 0;
            layout.SetBinding(BindableObject.BindingContextProperty, new Binding(nameof(BindableObject.BindingContext), source: RelativeBindingSource.TemplatedParent));
            layout.Children.Add(Banner("ErrorMessage", "DismissErrorCommand", "error_banner_id", null));
            layout.Children.Add(Banner("NotificationMessage", "DismissNotificationCommand", "notification_banner_id", nameof(Theme.BackgroundGoodColour)));
            layout.Children.Add(new ContentPresenter { VerticalOptions = LayoutOptions.FillAndExpand });
        }

        private static View Banner(string messagePath, string dismissCommandPath, string automationId, string backgroundKey)
        {
            var classes = new List<string> { "Alert" };
            var banner = new StackLayout { StyleClass = classes, AutomationId = automationId };
            banner.SetBinding(VisualElement.IsVisibleProperty, new Binding(messagePath, converter: new TextIsNotEmptyConverter()) { FallbackValue = false });
            if (backgroundKey != null)
                banner.SetDynamicResource(VisualElement.BackgroundColorProperty, backgroundKey);

            var label = new Label { StyleClass = classes };
            label.SetBinding(Label.TextProperty, messagePath);
            if (backgroundKey != null)
                label.SetDynamicResource(Label.TextColorProperty, nameof(Theme.TextColour));
            banner.Children.Add(label);

            var close = new ImageButton { StyleClass = classes, Source = new FontImageSource { FontFamily = CoreStyles.FontAwesomeSolid, Glyph = "\uF057" } };
            close.Source.SetBinding(FontImageSource.ColorProperty, new Binding(nameof(BasePage.NotificationButtonColor), source: RelativeBindingSource.TemplatedParent));
            close.SetBinding(ImageButton.CommandProperty, dismissCommandPath);
            banner.Children.Add(close);
            return banner;
        }
    }
}
