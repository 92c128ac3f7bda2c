/*
 * Renderer for every SearchBar that makes the platform search_plate view transparent, hiding its
 * underline.
 */
using GALLENEX.Mobile.Common.Droid.Renderers;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(SearchBar), typeof(SearchBarNoUnderlineRenderer))]
namespace GALLENEX.Mobile.Common.Droid.Renderers
{
    public class SearchBarNoUnderlineRenderer : SearchBarRenderer
    {
        public SearchBarNoUnderlineRenderer(Context context) : base(context)
        {
        }
        
        protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
        {
            base.OnElementChanged(e);
            
            if (Control != null)
            {
                // The id is resolved by name at run time, with the android package given in the
                // name itself.
                int resourceId = Resources.GetIdentifier("android:id/search_plate", null, null);
                Control.FindViewById(resourceId).SetBackgroundColor(Android.Graphics.Color.Transparent);
            }
        }
    }
}
