// Stand-in for Xamarin.Essentials' Platform, AppInfo, DeviceInfo, VersionTracking and MainThread
// (device build): this machine plays an Android 13 phone; the app is the activity given to Platform.Init
// (named by its [Activity] label, versioned by its assembly); the main thread is the device screen's UI thread (through Xamarin.Forms'
// Device, which Forms.Init points at it).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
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

        public static string PackageName => App.GetName().Name.ToLowerInvariant();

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
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public static DevicePlatform macOS { get; } = new DevicePlatform("macOS");
        public static DevicePlatform tvOS { get; } = new DevicePlatform("tvOS");
        public static DevicePlatform Tizen { get; } = new DevicePlatform("Tizen");
        public static DevicePlatform UWP { get; } = new DevicePlatform("UWP");
        public static DevicePlatform watchOS { get; } = new DevicePlatform("watchOS");
        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

        public static DevicePlatform Create(string devicePlatform) => new DevicePlatform(devicePlatform);

        public bool Equals(DevicePlatform other) => string.Equals(name, other.name);
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name ?? string.Empty;
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        readonly string name;

        DeviceIdiom(string name) => this.name = name;

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");
        public static DeviceIdiom Desktop { get; } = new DeviceIdiom("Desktop");
        public static DeviceIdiom TV { get; } = new DeviceIdiom("TV");
        public static DeviceIdiom Watch { get; } = new DeviceIdiom("Watch");
        public static DeviceIdiom Unknown { get; } = new DeviceIdiom("Unknown");

        public static DeviceIdiom Create(string deviceIdiom) => new DeviceIdiom(deviceIdiom);

        public bool Equals(DeviceIdiom other) => string.Equals(name, other.name);
        public override bool Equals(object obj) => obj is DeviceIdiom other && Equals(other);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name ?? string.Empty;
        public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);
        public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
    }

    public enum DeviceType
    {
        Unknown = 0,
        Physical = 1,
        Virtual = 2
    }

    public static class DeviceInfo
    {
        public static string Model => "Pixel 7";

        public static string Manufacturer => "Google";

        public static string Name => "Device stand-in";

        public static string VersionString => "13";

        public static Version Version => new Version(13, 0);

        public static DevicePlatform Platform => DevicePlatform.Android;

        public static DeviceIdiom Idiom => DeviceIdiom.Phone;

        public static DeviceType DeviceType => DeviceType.Physical;
    }

    /// <summary>Versions and builds seen so far, kept in Preferences; read once per device folder.</summary>
    public static class VersionTracking
    {
        const string SharedName = "xamarin.essentials.versiontracking";
        static readonly object Gate = new object();
        static string root;
        static List<string> versions, builds;
        static bool firstEver, firstVersion, firstBuild;

        public static void Track() => Load();

        public static bool IsFirstLaunchEver => Load(() => firstEver);

        public static bool IsFirstLaunchForCurrentVersion => Load(() => firstVersion);

        public static bool IsFirstLaunchForCurrentBuild => Load(() => firstBuild);

        public static string CurrentVersion => AppInfo.VersionString;

        public static string CurrentBuild => AppInfo.BuildString;

        public static string PreviousVersion => Load(() => Previous(versions, CurrentVersion));

        public static string PreviousBuild => Load(() => Previous(builds, CurrentBuild));

        public static IEnumerable<string> VersionHistory => Load(() => versions.ToArray());

        public static IEnumerable<string> BuildHistory => Load(() => builds.ToArray());

        static string Previous(List<string> seen, string current)
        {
            var at = seen.LastIndexOf(current);
            return at > 0 ? seen[at - 1] : null;
        }

        static T Load<T>(Func<T> read)
        {
            lock (Gate)
            {
                Load();
                return read();
            }
        }

        static void Load()
        {
            lock (Gate)
            {
                if (root == FileSystem.Root)
                {
                    return;
                }

                root = FileSystem.Root;
                versions = Split(Preferences.Get("VersionTracking.Versions", null, SharedName));
                builds = Split(Preferences.Get("VersionTracking.Builds", null, SharedName));
                firstEver = versions.Count == 0 && builds.Count == 0;
                firstVersion = !versions.Contains(CurrentVersion);
                firstBuild = !builds.Contains(CurrentBuild);
                if (firstVersion) versions.Add(CurrentVersion);
                if (firstBuild) builds.Add(CurrentBuild);
                Preferences.Set("VersionTracking.Versions", string.Join("|", versions), SharedName);
                Preferences.Set("VersionTracking.Builds", string.Join("|", builds), SharedName);
            }
        }

        static List<string> Split(string text) => (text ?? string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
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

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
            => InvokeOnMainThreadAsync(async () => { await funcTask(); return true; });

        public static async Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
            => await await InvokeOnMainThreadAsync<Task<T>>(funcTask);

        public static Task<SynchronizationContext> GetMainThreadSynchronizationContextAsync()
            => InvokeOnMainThreadAsync(() => SynchronizationContext.Current);
    }
}
