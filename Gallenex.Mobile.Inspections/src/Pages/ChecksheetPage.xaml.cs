/*
 * Code-behind for a tabbed page whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallenex.Mobile.Inspections.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChecksheetPage : InspectionsTabbedPage
    {
        public ChecksheetPage()
        {
            // Builds the page's content from its compiled XAML markup.
            InitializeComponent();
        }
    }
}
