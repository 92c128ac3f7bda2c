/*
 * Data template whose content comes from its paired XAML, which is compiled at build time.
 */
using FreshMvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace Gallenex.Mobile.Inspections.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IndicatorListGrid : Xamarin.Forms.DataTemplate
    {
        public IndicatorListGrid()
        {
            // Applies that XAML content to this template; without this call the markup is never
            // loaded.
            InitializeComponent();
        }
    }
}
