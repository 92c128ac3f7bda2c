/*
 * Code-behind for an inspections page whose XAML is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace Gallenex.Mobile.Inspections.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MarkAvailablePage : BaseInspectionsPage
    {
        public MarkAvailablePage()
        {
            // Builds the controls declared in the XAML for this page.
            InitializeComponent();
        }
    }
}
