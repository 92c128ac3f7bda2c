// Stand-in for Xamarin.Forms' Android platform start-up (Xamarin.Forms.Platform.Android.dll):
// Forms.SetFlags/Init, the export attributes and the platform services that make Xamarin.Forms run on
// plain .NET, with the device screen's UI thread as the main thread.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AContext = Android.Content.Context;
using Bundle = Android.OS.Bundle;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }

        public ExportRendererAttribute(Type handler, Type target, Type[] supportedVisuals) : base(handler, target, supportedVisuals) { }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportImageSourceHandlerAttribute : HandlerAttribute
    {
        public ExportImageSourceHandlerAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static AContext Context { get; private set; }

        public static void SetFlags(params string[] flags) => Device.SetFlags(flags);

        /// <summary>
        /// Points Xamarin.Forms at this device: platform services on the device screen's UI thread,
        /// phone idiom and screen, system styles, embedded fonts, and the registrar's look-up of every
        /// loaded assembly's [ExportRenderer]/[ExportImageSourceHandler]/[Dependency]/[ExportFont].
        /// </summary>
        public static void Init(AContext activity, Bundle bundle)
        {
            Context = activity ?? throw new ArgumentNullException(nameof(activity));
            foreach (var reference in activity.GetType().Assembly.GetReferencedAssemblies())
            {
                try { Assembly.Load(reference); } catch (Exception) { /* an optional reference */ }
            }

            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo(activity.Resources.DisplayMetrics);
            // The idiom is always Phone here, whereas Xamarin.Forms on Android picks Tablet for
            // screens at least 600 dp wide.
            Device.SetIdiom(TargetIdiom.Phone);
            Ticker.SetDefault(null);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IEmbeddedFontLoader, EmbeddedFontLoader>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportImageSourceHandlerAttribute) });
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    sealed class AndroidPlatformServices : IPlatformServices
    {
        static global::Android.DeviceScreen Screen => global::Android.DeviceScreen.Current;

        public bool IsInvokeRequired => Screen?.IsInvokeRequired ?? false;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light here; Xamarin.Forms on Android follows the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <summary>Queues the action on the device screen's UI thread; with no screen running (the app has ended) it is dropped.</summary>
        public void BeginInvokeOnMainThread(Action action) => Screen?.Post(action);

        public Ticker CreateTicker() => new DeviceTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
            => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

        /// <summary>Android's default text sizes (sp).</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 96,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 16,
            _ => targetElementType == typeof(Button) ? 14 : 14,
        };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using var client = new System.Net.Http.HttpClient();
            var response = await client.GetAsync(uri, cancellationToken);
            response.EnsureSuccessStatusCode();
            var stream = new MemoryStream();
            await response.Content.CopyToAsync(stream, cancellationToken);
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Throws here, whereas Xamarin.Forms on Android returns the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("Isolated storage is not part of this device.");

        public void OpenUriAction(Uri uri) => Xamarin.Essentials.Launcher.OpenAsync(uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    timer.Dispose();
                }
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => Screen?.EndApp();

        /// <summary>A rough size for a native view: nothing is drawn, but layouts get sizes to work with.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = (view as Label)?.Text ?? (view as Button)?.Text ?? string.Empty;
            // Android measures the real native view; this estimate gives 8 per character plus 16,
            // at least 48 and at most the width constraint (360 when unbounded), and labels 20 per
            // wrapped line: a 5-character label is 56 wide and 20 high, and an "OK" button is 48
            // by 48.
            var width = Math.Min(double.IsInfinity(widthConstraint) ? 360 : widthConstraint, Math.Max(48, text.Length * 8 + 16));
            var height = view is Label ? 20 * Math.Max(1, Math.Ceiling(text.Length * 8 / Math.Max(1, width))) : 48;
            return new SizeRequest(new Size(width, height));
        }
    }

    /// <summary>Animation frames every 16 ms on the UI thread while an animation runs.</summary>
    sealed class DeviceTicker : Ticker
    {
        Timer timer;

        protected override void EnableTimer()
            => timer ??= new Timer(_ =>
            {
                if (global::Android.DeviceScreen.Current == null) DisableTimer();
                else Device.BeginInvokeOnMainThread(() => SendSignals(-1));
            }, null, 16, 16);

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    sealed class AndroidDeviceInfo : DeviceInfo
    {
        readonly global::Android.Util.DisplayMetrics metrics;

        public AndroidDeviceInfo(global::Android.Util.DisplayMetrics metrics)
        {
            this.metrics = metrics;
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(metrics.WidthPixels, metrics.HeightPixels);

        public override Size ScaledScreenSize => new Size(metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density);

        public override double ScalingFactor => metrics.Density;
    }

    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            foreach (var key in new[] { Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.BodyStyleKey,
                Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey, Device.Styles.CaptionStyleKey })
            {
                // Each style is an empty Label style, whereas Xamarin.Forms on Android fills these
                // styles from the theme's text appearances.
                resources[key] = new Style(typeof(Label));
            }

            return resources;
        }
    }

    /// <summary>Writes fonts embedded with [ExportFont] to the cache folder so Typeface can load them.</summary>
    sealed class EmbeddedFontLoader : IEmbeddedFontLoader
    {
        public (bool success, string filePath) LoadFont(EmbeddedFont font)
        {
            var path = Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, "fonts", font.FontName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (!File.Exists(path))
            {
                using var file = File.Create(path);
                font.ResourceStream.CopyTo(file);
            }

            return (true, path);
        }
    }
}
