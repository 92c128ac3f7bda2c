/*
 * Xamarin.Forms page whose code-behind only loads its XAML layout.
 */
using Gallenex.Mobile.Core;
using Gallenex.Mobile.Core.Converters;
using Gallenex.Mobile.Core.Extensions;
using Gallenex.Mobile.Core.Pages;
using Gallenex.Mobile.Inspections.Model;
using Gallenex.Mobile.Inspections.PageModels;
using Gallenex.Mobile.Inspections.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallenex.Mobile.Inspections.Pages
{
    public partial class MarkUnavailablePage : BaseInspectionsPage
    {
        public MarkUnavailablePage()
        {
            // Builds the XAML-declared controls, so any constructor code that touches them must
            // come after this call.
            InitializeComponent();
        }
    }
}
