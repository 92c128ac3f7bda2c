// Replacement for Rg.Plugins.Popup 2.x (not served): the Android entry points (Popup.Init and
// Popup.SendBackPressed) that the Android head calls from its activity.
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Called from the activity's OnCreate. The context is typed object because this build cannot see
        /// the Android stand-in's Context; nothing needs it here.
        /// </summary>
        public static void Init(object context)
        {
            IsInitialized = true;
        }

        /// <summary>
        /// The activity's back button: closes the top popup and returns true if one is open; otherwise
        /// runs <paramref name="backPressedHandler"/> (the normal back behaviour) and returns false.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var top = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (top != null)
            {
                PopupNavigation.Instance.RemovePageAsync(top).GetAwaiter().GetResult();
                return true;
            }

            backPressedHandler?.Invoke();
            return false;
        }
    }
}
