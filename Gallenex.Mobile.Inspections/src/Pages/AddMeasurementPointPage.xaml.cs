/*
 * Code-behind for a XAML-defined page built on BaseInspectionsPage; it adds nothing beyond loading
 * its layout.
 */
using Gallenex.Mobile.Inspections.PageModels;
using Gallenex.Mobile.Core.Pages;
using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.Pages
{
    public partial class AddMeasurementPointPage : BaseInspectionsPage
    {
        public AddMeasurementPointPage()
        {
            // Loads the controls declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
