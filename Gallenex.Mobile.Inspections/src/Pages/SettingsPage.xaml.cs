/*
 * Settings page built on BaseInspectionsPage, with its XAML layout compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallenex.Mobile.Inspections.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : BaseInspectionsPage
    {
        public SettingsPage()
        {
            // Creates the controls declared in the page's XAML; named elements are null before
            // this call.
            InitializeComponent();
        }
    }
}
