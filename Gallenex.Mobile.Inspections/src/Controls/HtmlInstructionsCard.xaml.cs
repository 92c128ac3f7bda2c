/*
 * Card control built on BaseCard, with its layout defined in compiled XAML.
 */
using Gallenex.Mobile.Core.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallenex.Mobile.Inspections.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HtmlInstructionsCard : BaseCard
	{
		public HtmlInstructionsCard()
		{
			// Builds the XAML-defined content; without this call the card stays empty.
			InitializeComponent();
		}
	}
}
