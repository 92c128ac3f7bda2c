using System;
using Android.OS;
using Rg.Plugins.Popup;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace GALLENEX.Mobile.Common.Droid.Startup
{
    public static class MainActivityExtensions
    {
        public static void Init(this FormsAppCompatActivity extends, Bundle bundle)
        {
            string[] flags = { "CarouselView_Experimental", "Expander_Experimental" };
            // Flags must be set before Forms.Init, so they come first; the carousel renderer
            // relies on the experimental CarouselView being enabled.
            Forms.SetFlags(flags);
            Popup.Init(extends);
            Xamarin.Essentials.Platform.Init(extends, bundle);
            Forms.Init(extends, bundle);
        }

        public static void HandleBackPressed(this FormsAppCompatActivity extends, Action backPressedHandler)
        {
            Popup.SendBackPressed(backPressedHandler);
        }
    }
}
