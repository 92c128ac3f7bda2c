/*
 * Code-behind for a page whose XAML markup is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace Gallenex.Mobile.Inspections.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FluidSamplePage : BaseInspectionsPage
    {
        public FluidSamplePage()
        {
            // Creates the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
