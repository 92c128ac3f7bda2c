/*
 * Code-behind for a data template whose layout is defined in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallenex.Mobile.Inspections.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkRequestListGrid : DataTemplate
    {
        public WorkRequestListGrid()
        {
            // Loads the XAML markup that defines this template's content.
            InitializeComponent();
        }
    }
}
