/*
 * Code-behind letting buttons or pinch gestures zoom the page's web view by changing its Scale.
 */
using Gallenex.Mobile.Core.Controls;
using Gallenex.Mobile.Inspections.PageModels;
using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.Pages
{
	public partial class ChecksheetDescPage : BaseInspectionsPage
	{
		public ChecksheetDescPage()
		{
			InitializeComponent();
		}
		public void Zoom(bool zoomIn)
        {
			// Zooming out stops below 1.05, so 1.03 stays 1.03.
			_webView.Scale += zoomIn ? 0.05 : _webView.Scale >= 1.05 ? -0.05 : 0;
        }

        private double PivotPinchScale { get; set; }
		public void Zoom(bool began, bool changed, float scale)
		{
			if (began)
			{
				PivotPinchScale = _webView.Scale;
			}
			else if (changed)
			{
				// Gesture scale is relative to the pinch start: pivot 1.2 times 0.5 gives 0.6,
				// raised to 1.
				var newPinch = PivotPinchScale * scale;
				newPinch = System.Math.Max(1, newPinch);
				_webView.Scale = newPinch;
			}
		}
	}
}
