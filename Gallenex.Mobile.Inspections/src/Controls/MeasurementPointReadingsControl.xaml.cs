/*
 * Code-behind for a StackLayout whose child views are defined in XAML and compiled ahead of time.
 */
using Gallenex.Mobile.Inspections.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallenex.Mobile.Inspections.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MeasurementPointReadingsControl : StackLayout
	{
		public MeasurementPointReadingsControl()
		{
			// Builds the XAML-defined children, so named elements exist only after this call.
			InitializeComponent();
		}
	}
}
