/*
 * Code-behind for a page built from XAML markup that is compiled at build time.
 */
using Xamarin.Forms.Xaml;
using Gallenex.Mobile.Inspections.PageModels;
using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotesPage : BaseInspectionsPage
    {
        public NotesPage()
        {
            // Builds the XAML-defined controls, so named elements exist only after this call.
            InitializeComponent();
        }
    }
}
