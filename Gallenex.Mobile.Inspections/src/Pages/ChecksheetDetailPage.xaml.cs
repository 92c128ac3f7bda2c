/*
 * Page type whose constructor builds its XAML-declared user interface through InitializeComponent.
 */
namespace Gallenex.Mobile.Inspections.Pages
{
    public partial class ChecksheetDetailPage : BaseInspectionsPage
    {
        public ChecksheetDetailPage()
        {
            InitializeComponent();
        }
    }
}
