/*
 * Two page models each hold what one viewer page shows, taken from a small read-only information
 * object passed at navigation. Initialize copies the title and content into bindable properties.
 * The HTML viewer wraps its markup in an HtmlWebViewSource, so a WebView can bind to it directly.
 */
using Gallenex.Mobile.Core.Interfaces;
using Xamarin.Forms;

namespace Gallenex.Mobile.Core.PageModels
{
    /// <summary>Shows a title and read-only text (instructions, previous notes).</summary>
    public class TextViewerPageModel : BasePageModel<TextViewerInformation, object>
    {
        private string text;

        public TextViewerPageModel(ILoginProvider loginProvider, ISQLiteInstance db, IEventTrace trace, IUsageTimer usageTimer, IPlatform platform, IUserSettings userSettings, IIOC ioc)
            : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc)
        {
        }

        public string Text
        {
            get => text;
            set
            {
                text = value;
                OnPropertyChanged();
            }
        }

        public override void Initialize(TextViewerInformation initData)
        {
            Title = initData?.Title;
            // Null init data leaves both the title and the text null.
            Text = initData?.Text;
        }
    }

    /// <summary>
    /// Carries the title and text into TextViewerPageModel.Initialize; either may be null.
    /// </summary>
    public class TextViewerInformation
    {
        public TextViewerInformation(string title, string text)
        {
            Title = title;
            Text = text;
        }

        public string Title { get; }

        public string Text { get; }
    }

    /// <summary>Shows a title and formatted (HTML) text, with JavaScript off.</summary>
    public class HtmlViewerPageModel : BasePageModel<HtmlViewerInformation, object>
    {
        private HtmlWebViewSource html;

        public HtmlViewerPageModel(ILoginProvider loginProvider, ISQLiteInstance db, IEventTrace trace, IUsageTimer usageTimer, IPlatform platform, IUserSettings userSettings, IIOC ioc)
            : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc)
        {
        }

        public HtmlWebViewSource Html
        {
            get => html;
            set
            {
                html = value;
                OnPropertyChanged();
            }
        }

        public override void Initialize(HtmlViewerInformation initData)
        {
            Title = initData?.Title;
            // Null markup becomes an empty string, so Initialize never hands the web view a null
            // source.
            Html = new HtmlWebViewSource { Html = initData?.Html ?? string.Empty };
        }
    }

    /// <summary>
    /// Carries the title and markup into HtmlViewerPageModel.Initialize; either may be null.
    /// </summary>
    public class HtmlViewerInformation
    {
        public HtmlViewerInformation(string title, string html)
        {
            Title = title;
            Html = html;
        }

        public string Title { get; }

        public string Html { get; }
    }
}
