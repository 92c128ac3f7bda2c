/*
 * Builds the core pages in code. Each constructor creates controls and binds their properties and
 * commands by path to the page's BindingContext, which is the page model. PageParts supplies the
 * pieces that repeat: toolbar items bound to commands, a busy indicator bound to IsBusy, two-way
 * text entries and the NFC prompt. Every page derives from BasePage, so the title, busy state and
 * theme background come from there and are not set again here.
 */
using Gallenex.Mobile.Core.Controls;
using Xamarin.Forms;

namespace Gallenex.Mobile.Core.Pages
{
    /// <summary>The page of <c>SelectActivitiesPageModel</c>: a list with a switch per row (the model's row template), OK and Cancel.</summary>
    public class SelectActivitiesPage : BasePage
    {
        public SelectActivitiesPage()
        {
            // Each toolbar item runs the page model's command of the given name; the automation id
            // lets UI tests find it.
            ToolbarItems.Add(PageParts.Tool(Core.Resources.SelectActivitiesOk, "OkCommand", "select_ok_id"));
            ToolbarItems.Add(PageParts.Tool(Core.Resources.SelectActivitiesCancel, "CancelCommand", "select_cancel_id"));
            // Selection is off, so rows change only through the controls in the row template.
            var list = new CollectionView { SelectionMode = SelectionMode.None, AutomationId = "select_activities_list_id" };
            list.SetBinding(ItemsView.ItemsSourceProperty, "ItemsToSelect");
            // The row template comes from the page model rather than the page, so the model
            // decides how each row looks.
            list.SetBinding(ItemsView.ItemTemplateProperty, "ItemTemplate");
            // The busy indicator sits above the list and runs while the model's IsBusy is true.
            Content = new StackLayout { Children = { PageParts.Busy(), list } };
        }
    }

    /// <summary>The page of <c>TextViewerPageModel</c>: read-only text.</summary>
    public class TextViewerPage : BasePage
    {
        public TextViewerPage()
        {
            var text = new Label { StyleClass = new[] { "Data" }, AutomationId = "text_viewer_id" };
            text.SetBinding(Label.TextProperty, "Text");
            // The scroll view lets text longer than the screen be read in full.
            Content = new ScrollView { Content = text, Padding = 10 };
        }
    }

    /// <summary>The page of <c>HtmlViewerPageModel</c> (also a placeholder detail page): formatted text, JavaScript off.</summary>
    public class HtmlViewerPage : BasePage
    {
        public HtmlViewerPage()
        {
            var web = new WebViewNoJavaScript { VerticalOptions = LayoutOptions.FillAndExpand, AutomationId = "html_viewer_id" };
            // The view fills the page vertically, and its source follows the model's Html
            // property.
            web.SetBinding(WebView.SourceProperty, "Html");
            Content = web;
        }
    }

    /// <summary>The page of <c>NfcReadPageModel</c>: asks for a tag, with Cancel.</summary>
    public class NfcReadPage : BasePage
    {
        public NfcReadPage()
        {
            // Both NFC pages use the same content, so what the prompt says comes entirely from the
            // model's Message.
            Content = PageParts.NfcContent();
        }
    }

    /// <summary>The page of <c>NfcWritePageModel</c>: shows what will be written and asks for a tag, with Cancel.</summary>
    public class NfcWritePage : BasePage
    {
        public NfcWritePage()
        {
            // The layout is identical to NfcReadPage; only the page model bound to it differs.
            Content = PageParts.NfcContent();
        }
    }

    /// <summary>The sign-in page of <c>LoginPageModel</c>.</summary>
    public class LoginPage : BasePage
    {
        public LoginPage()
        {
            var server = PageParts.Entry(Core.Resources.LoginServerAddress, "ServerAddress", "login_server_id");
            server.Keyboard = Keyboard.Url;
            var password = PageParts.Entry(Core.Resources.LoginPassword, "Password", "login_password_id");
            password.IsPassword = true;
            var signIn = new Button { Text = Core.Resources.LoginSignIn, StyleClass = new[] { "Button" }, AutomationId = "login_button_id" };
            signIn.SetBinding(Button.CommandProperty, "SignInCommand");
            // The entries bind two-way, so the model's ServerAddress, UserName and Password follow
            // what is typed; the busy indicator shows below the button.
            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = 20,
                    Spacing = 12,
                    Children = { server, PageParts.Entry(Core.Resources.LoginUserName, "UserName", "login_user_id"), password, signIn, PageParts.Busy() },
                },
            };
        }
    }

    /// <summary>Pieces the core pages are built from.</summary>
    internal static class PageParts
    {
        internal static ToolbarItem Tool(string text, string command, string automationId)
        {
            var item = new ToolbarItem { Text = text, AutomationId = automationId };
            // The command is bound by path against the page's BindingContext, so it has to name a
            // command property on the page model.
            item.SetBinding(MenuItem.CommandProperty, command);
            return item;
        }

        internal static ActivityIndicator Busy()
        {
            var busy = new ActivityIndicator();
            // Bound to the same IsBusy path that BasePage.Bind ties to the page's own IsBusy.
            busy.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            return busy;
        }

        internal static Entry Entry(string placeholder, string path, string automationId)
        {
            var entry = new Entry { Placeholder = placeholder, AutomationId = automationId, StyleClass = new[] { "Data" } };
            // TwoWay writes typed text back to the model. The property is fully qualified because
            // inside this method the name Entry refers to the method itself.
            entry.SetBinding(Xamarin.Forms.Entry.TextProperty, path, BindingMode.TwoWay);
            return entry;
        }

        internal static View NfcContent()
        {
            var message = new Label { StyleClass = new[] { "Data" }, HorizontalTextAlignment = TextAlignment.Center };
            message.SetBinding(Label.TextProperty, "Message");
            var cancel = new Button { Text = Core.Resources.NfcCancel, StyleClass = new[] { "Button" }, AutomationId = "nfc_cancel_id" };
            cancel.SetBinding(Button.CommandProperty, "CancelCommand");
            // The spinner is always running rather than bound to IsBusy; the page stays in its
            // waiting state for as long as it is shown.
            return new StackLayout
            {
                Padding = 20,
                Spacing = 20,
                VerticalOptions = LayoutOptions.Center,
                Children = { message, new ActivityIndicator { IsRunning = true }, cancel },
            };
        }
    }
}
