/*
 * Defines a page that gives its base inspections page a control template built from
 * ActivityListPageTemplate, then loads its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Gallenex.Mobile.Core.Controls;
using Gallenex.Mobile.Inspections.PageModels;
using Gallenex.Mobile.Inspections.Templates;
using Gallenex.Mobile.Inspections.Model;

namespace Gallenex.Mobile.Inspections.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WorkRequestsPage : BaseInspectionsPage
	{
		public WorkRequestsPage() : base(new ControlTemplate(typeof(ActivityListPageTemplate)))
		{
			// Builds the page's XAML-declared content, which is compiled at build time because of
			// the XamlCompilation attribute.
			InitializeComponent();
		}
	}
}
