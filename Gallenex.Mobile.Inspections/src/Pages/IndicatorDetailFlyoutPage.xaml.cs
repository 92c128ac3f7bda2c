/*
 * Code-behind for a page deriving from BaseInspectionsPage, whose constructor only builds the
 * XAML-declared layout.
 */
using Gallenex.Mobile.Inspections.Model;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallenex.Mobile.Inspections.Pages
{
    public partial class IndicatorDetailFlyoutPage : BaseInspectionsPage
    {
        public IndicatorDetailFlyoutPage()
        {
            // Builds the controls declared in the page's XAML, so named elements exist only after
            // this call.
            InitializeComponent();
        }
    }
}
