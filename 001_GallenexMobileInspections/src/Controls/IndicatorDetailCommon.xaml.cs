using Gallenex.Mobile.Inspections.Entries;
using Gallenex.Mobile.Inspections.Extensions.Dtos;
using Gallenex.Mobile.Inspections.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Gallenex.Mobile.Inspections.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class IndicatorDetailCommon : ScrollView
	{
		public IndicatorDetailCommon()
		{
			// Builds the views declared in the XAML; named elements stay null until this runs.
			InitializeComponent();

		}

		protected override async void OnBindingContextChanged()
		{
			
		}
	}
}
