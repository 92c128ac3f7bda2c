/*
 * Popup page whose content comes entirely from its compiled XAML markup.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace Gallenex.Mobile.Inspections.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReleaseNotesPage : PopupPage
    {
        public ReleaseNotesPage()
        {
            // Builds the controls declared in the XAML.
            InitializeComponent();
        }
    }
}
