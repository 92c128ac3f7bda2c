/*
 * Code-behind for a tabbed inspections page; the constructor only builds the content declared in
 * XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallenex.Mobile.Inspections.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SinglePageChecksheetPage : InspectionsTabbedPage
    {
        public SinglePageChecksheetPage()
        {
            // Loads the compiled XAML, so named elements from the markup are null before this
            // call.
            InitializeComponent();
        }
    }
}
