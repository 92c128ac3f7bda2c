/*
 * Card control deriving from BaseCard whose constructor loads its XAML-declared layout.
 */
using Gallenex.Mobile.Core.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallenex.Mobile.Inspections.Controls
{
	public partial class AssetCard : BaseCard
    {
		public AssetCard ()
		{
			InitializeComponent ();
		}
	}
}
