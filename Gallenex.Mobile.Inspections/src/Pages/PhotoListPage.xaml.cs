/*
 * Code-behind for a XAML-compiled page that only loads its markup.
 */
using Xamarin.Forms.Xaml;

namespace Gallenex.Mobile.Inspections.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoListPage : BaseInspectionsPage
    {
        public PhotoListPage()
        {
            // Builds the XAML-declared controls; named elements are null before this.
            InitializeComponent();
        }
    }
}
