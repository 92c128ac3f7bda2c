// Stand-in for Mono.Android's Android.App: Activity (its lifecycle is driven by the device screen,
// which plays the OS) and the [Activity]/[IntentFilter] attributes.
using System;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public class Activity : ContextWrapper
    {
        public Intent Intent { get; set; }

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnStart() { }
        protected internal virtual void OnRestart() { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPause() { }
        protected internal virtual void OnStop() { }
        protected internal virtual void OnDestroy() { }

        /// <summary>An intent for the running activity: a deep link, or an NFC tag the device read.</summary>
        protected internal virtual void OnNewIntent(Intent intent) { }

        /// <summary>Back with nothing left to go back to: the app goes to the background (Android 12+).</summary>
        public virtual void OnBackPressed() => DeviceScreen.Current?.MoveToBackground();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
    }
}
