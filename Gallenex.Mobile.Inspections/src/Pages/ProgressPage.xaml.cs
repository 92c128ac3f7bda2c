/*
 * A popup page whose content is built from its XAML, compiled ahead of time.
 */
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;

namespace Gallenex.Mobile.Inspections.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgressPage : PopupPage
    {
        public ProgressPage()
        {
            // Builds the elements declared in the XAML; it must run before they are used.
            InitializeComponent();
        }
    }
}
