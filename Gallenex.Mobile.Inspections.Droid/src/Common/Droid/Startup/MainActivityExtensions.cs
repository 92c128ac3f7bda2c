/*
 * Startup helpers for a Forms activity: Init sets up the Popup, Essentials and Forms libraries,
 * and HandleBackPressed routes the back button through Popup.
 */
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
        public static void Init(this FormsAppCompatActivity activity, Bundle bundle)
        {
            // Flags must be set before Forms.Init, which comes last.
            Forms.SetFlags("CarouselView_Experimental", "Expander_Experimental");
            Popup.Init(activity);
            Xamarin.Essentials.Platform.Init(activity, bundle);
            Forms.Init(activity, bundle);
        }

        public static void HandleBackPressed(this FormsAppCompatActivity activity, Action backPressedHandler)
        {
            Popup.SendBackPressed(backPressedHandler);
        }
    }
}
