using Microcharts.Forms;
using Gallenex.Mobile.Inspections.PageModels;
using Gallenex.Mobile.Inspections.Layout;
using Gallenex.Mobile.Inspections.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Gallenex.Mobile.Inspections.Enums;

namespace Gallenex.Mobile.Inspections.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IndicatorDetailCommon : ScrollView
    {
        /// <summary>
        /// Markup is compiled at build time because of the XamlCompilation attribute, so XAML
        /// errors surface during the build rather than at runtime.
        /// </summary>
        public IndicatorDetailCommon() : base()
        {
            // Must run before any named child element is accessed, because those fields stay null
            // until it completes.
            InitializeComponent();
        }
    }
}
