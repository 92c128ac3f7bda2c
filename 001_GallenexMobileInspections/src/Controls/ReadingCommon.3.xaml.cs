using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Gallenex.Mobile.Inspections.Model;
using Gallenex.Mobile.Inspections.PageModels;

namespace Gallenex.Mobile.Inspections.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ReadingCommon : Grid
	{
	}
}
