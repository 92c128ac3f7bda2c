/*
 * Builds the About popup in code and binds each line by property name to its binding context. A
 * title label, four text lines and a Close button bound to CloseCommand are stacked on a themed
 * panel. Tapping outside the popup also closes it.
 */
using Gallenex.Mobile.Core.Styles;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Gallenex.Mobile.Core.Pages
{
    /// <summary>The About popup of <c>AboutPageModel</c>.</summary>
    public class AboutPage : PopupPage
    {
        public AboutPage()
        {
            CloseWhenBackgroundIsClicked = true;
            var panel = new StackLayout { Padding = 20, Spacing = 8, VerticalOptions = LayoutOptions.Center, Margin = 20 };
            // A dynamic resource, so the panel's colour follows a theme change without the page
            // being rebuilt.
            panel.SetDynamicResource(BackgroundColorProperty, nameof(Theme.BackgroundColour));
            panel.Children.Add(Line("AppName", "AboutTitle"));
            // Each name is a binding path; a property the context lacks leaves its label empty.
            foreach (var path in new[] { "Version", "Server", "ServerVersion", "User" })
                panel.Children.Add(Line(path, "AboutText"));
            var close = new Button { Text = Core.Resources.AboutClose, StyleClass = new[] { "Button" }, AutomationId = "about_close_id" };
            close.SetBinding(Button.CommandProperty, "CloseCommand");
            panel.Children.Add(close);
            Content = panel;
            this.SetBinding(TitleProperty, "Title");
        }

        private static Label Line(string path, string styleClass)
        {
            var label = new Label { StyleClass = new[] { styleClass } };
            label.SetBinding(Label.TextProperty, path);
            return label;
        }
    }
}
