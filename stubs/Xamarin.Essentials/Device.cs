// Stand-in for Xamarin.Essentials' Platform, AppInfo, DeviceInfo, VersionTracking and MainThread
// (device build): this machine plays an Android 13 phone; the app is the activity given to Platform.Init
// (named by its [Activity] label, versioned by its assembly); the main thread is the device screen's UI thread (through Xamarin.Forms'
// Device, which Forms.Init points at it).
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>The activity given to Init (an Android.App.Activity of the Android stand-in).</summary>
        public static object CurrentActivity { get; private set; }

        /// <summary>Called from the activity's OnCreate; parameters are object because this build cannot see Android types.</summary>
        public static void Init(object activity, object bundle) => CurrentActivity = activity;
    }

    public static class AppInfo
    {
        static Assembly App => Platform.CurrentActivity.GetType().Assembly;

        /// <summary>The label of the activity's [Activity] attribute, which Android takes as the app's label.</summary>
        public static string Name => Platform.CurrentActivity.GetType().GetCustomAttributes(false).Where(a => a.GetType().Name == "ActivityAttribute")
            .Select(a => (string)a.GetType().GetProperty("Label").GetValue(a)).First();

        public static Version Version => App.GetName().Version;

        public static string VersionString => $"{Version.Major}.{Version.Minor}.{Math.Max(Version.Build, 0)}";

        public static string BuildString => Math.Max(Version.Revision, 0).ToString();
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;

        DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public bool Equals(DevicePlatform other) => string.Equals(name, other.name);
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name ?? string.Empty;
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        public static Version Version => new Version(13, 0);

        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    /// <summary>Builds seen so far, kept in Preferences; read once per launch (the activity given to Platform.Init).</summary>
    public static class VersionTracking
    {
        const string SharedName = "xamarin.essentials.versiontracking";
        static readonly object Gate = new object();
        static object launch;
        static bool firstBuild;

        public static bool IsFirstLaunchForCurrentBuild
        {
            get
            {
                lock (Gate)
                {
                    if (launch != Platform.CurrentActivity)
                    {
                        launch = Platform.CurrentActivity;
                        var builds = (Preferences.Get("VersionTracking.Builds", null, SharedName) ?? string.Empty)
                            .Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        firstBuild = !builds.Contains(AppInfo.BuildString);
                        if (firstBuild) builds.Add(AppInfo.BuildString);
                        Preferences.Set("VersionTracking.Builds", string.Join("|", builds), SharedName);
                    }

                    return firstBuild;
                }
            }
        }
    }

    public static class MainThread
    {
        public static bool IsMainThread => Xamarin.Forms.Device.PlatformServices == null || !Xamarin.Forms.Device.IsInvokeRequired;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
            {
                action();
            }
            else
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
            }
        }

        public static Task InvokeOnMainThreadAsync(Action action)
            => InvokeOnMainThreadAsync(() => { action(); return true; });

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            BeginInvokeOnMainThread(() =>
            {
                try { done.TrySetResult(func()); }
                catch (Exception e) { done.TrySetException(e); }
            });
            return done.Task;
        }
    }
}
