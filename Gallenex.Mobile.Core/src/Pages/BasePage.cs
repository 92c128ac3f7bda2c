using Gallenex.Mobile.Core.Styles;
using Gallenex.Mobile.Core.Templates;
using Xamarin.Forms;

namespace Gallenex.Mobile.Core.Pages
{
    /// <summary>
    /// The base of the app's pages: the page model's error and notification banners above the content (through
    /// the control template), its Title and busy state, and the theme's background.
    /// </summary>
    public class BasePage : ContentPage
    {
        /// <summary>The colour of the banners' close buttons.</summary>
        public static readonly BindableProperty NotificationButtonColorProperty =
            BindableProperty.Create(nameof(NotificationButtonColor), typeof(Color), typeof(BasePage), Color.Default);

        public BasePage()
            : this(TemplateHelper.BannerTemplate)
        {
        }

        /// <param name="template">A template holding the banners and a ContentPresenter (see TemplateHelper).</param>
        public BasePage(ControlTemplate template)
        {
            ControlTemplate = template ?? TemplateHelper.BannerTemplate;
            Bind(this);
            SetDynamicResource(NotificationButtonColorProperty, nameof(Theme.AlertColourPrimary));
        }

        public Color NotificationButtonColor
        {
            get => (Color)GetValue(NotificationButtonColorProperty);
            set => SetValue(NotificationButtonColorProperty, value);
        }

        /// <summary>Binds a page's title and busy state to its page model and gives it the theme's background.</summary>
        internal static void Bind(Page page)
        {
            page.SetBinding(TitleProperty, "Title");
            page.SetBinding(IsBusyProperty, "IsBusy");
            page.SetDynamicResource(BackgroundColorProperty, nameof(Theme.BackgroundColour));
        }
    }

    /// <summary>The base of the app's tabbed pages: title, busy state and background from the page model and theme.</summary>
    public class BaseTabbedPage : TabbedPage
    {
        public BaseTabbedPage()
        {
            BasePage.Bind(this);
        }
    }
}
