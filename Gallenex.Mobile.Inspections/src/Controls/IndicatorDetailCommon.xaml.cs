using Xamarin.Forms;
using Xamarin.Forms.Xaml;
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
			// Builds the views declared in the XAML; named elements stay null until this runs.
			InitializeComponent();

		}

		protected override async void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
		}

		/// <summary>
		/// The reading entry has lost focus (the keyboard is gone): lays the card out again so its
		/// sections take their new sizes.
		/// </summary>
		private void HandleUnfocused() => ForceLayout();
	}
}
