/*
 * Renderer for every WebView that turns off JavaScript on the native view and draws it with a
 * software layer instead of hardware acceleration.
 */
using GALLENEX.Mobile.Common.Droid.Renderers;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(WebView), typeof(WebViewNoJavaScriptRenderer))]
namespace GALLENEX.Mobile.Common.Droid.Renderers
{
    public class WebViewNoJavaScriptRenderer : WebViewRenderer
    {
        public WebViewNoJavaScriptRenderer(Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                // Set after the base call, since the native view exists only once
                // base.OnElementChanged has created it.
                Control.Settings.JavaScriptEnabled = false;
                Control.SetLayerType(LayerType.Software, null);
            }
        }
    }
}
