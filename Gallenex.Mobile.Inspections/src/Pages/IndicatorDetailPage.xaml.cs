/*
 * A detail page that hands its base page a control template built from ActivityListPageTemplate,
 * then loads its own XAML-declared content.
 */
using Gallenex.Mobile.Core;
using Gallenex.Mobile.Core.Converters;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Inspections.PageModels;
using Gallenex.Mobile.Inspections.Templates;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace Gallenex.Mobile.Inspections.Pages
{
    public partial class IndicatorDetailPage : BaseInspectionsPage
	{
	    public IndicatorDetailPage() : base(new ControlTemplate(typeof(ActivityListPageTemplate)))
	    {
	        // Builds the controls declared in the paired XAML file; without this call none of the
	        // page's markup is created.
	        this.InitializeComponent();
	    }
	}
}
