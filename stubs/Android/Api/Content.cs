// Stand-in for Mono.Android's application model: Context, Activity, Intent, Bundle, Uri, broadcast
// receivers, resources and RestrictionsManager (managed configuration read from
// managed_configuration.json in the device folder). Lifecycle calls come from the device screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Content.Res;
using Android.OS;
using Android.Util;

namespace Android.OS
{
    /// <summary>Something an Intent or Bundle can carry (Tag, NdefMessage, Intent ...).</summary>
    public interface IParcelable { }

    public sealed class Bundle : IParcelable
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public ICollection<string> KeySet() => values.Keys.ToList();
        public object Get(string key) => values.TryGetValue(key, out var value) ? value : null;

        T Read<T>(string key, T defaultValue) => values.TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;

        public string GetString(string key) => Read<string>(key, null);
        public IParcelable GetParcelable(string key) => Read<IParcelable>(key, null);
        public IParcelable[] GetParcelableArray(string key) => Read<IParcelable[]>(key, null);

        public void PutString(string key, string value) => values[key] = value;
        public void PutParcelable(string key, IParcelable value) => values[key] = value;
        public void PutParcelableArray(string key, IParcelable[] value) => values[key] = value;

        /// <summary>Reads a JSON object: strings, booleans, integers, string arrays and nested objects (as bundles).</summary>
        internal static Bundle FromJson(JsonElement json)
        {
            var bundle = new Bundle();
            foreach (var property in json.EnumerateObject())
            {
                var v = property.Value;
                bundle.values[property.Name] = v.ValueKind switch
                {
                    JsonValueKind.String => v.GetString(),
                    JsonValueKind.True => true,
                    JsonValueKind.False => false,
                    JsonValueKind.Number when v.TryGetInt32(out var i) => i,
                    JsonValueKind.Number when v.TryGetInt64(out var l) => l,
                    JsonValueKind.Object => FromJson(v),
                    JsonValueKind.Array => v.EnumerateArray().Select(e => e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText()).ToArray(),
                    _ => v.GetRawText(),
                };
            }

            return bundle;
        }
    }
}

namespace Android.Net
{
    public sealed class Uri
    {
        readonly System.Uri uri;

        Uri(System.Uri uri) => this.uri = uri;

        public static Uri Parse(string uriString) => new Uri(new System.Uri(uriString, UriKind.RelativeOrAbsolute));

        public string Host => uri.IsAbsoluteUri ? uri.Host : null;
        public string Path => uri.IsAbsoluteUri ? System.Uri.UnescapeDataString(uri.AbsolutePath) : uri.OriginalString;
        public string Query => uri.IsAbsoluteUri && uri.Query.Length > 1 ? System.Uri.UnescapeDataString(uri.Query.Substring(1)) : null;
        public override string ToString() => uri.OriginalString;
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>On a device this fixes up resource ids at start; here the ids are the generated constants.</summary>
        public static void UpdateIdValues() { }
    }
}

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
        Pt = 3,
        In = 4,
        Mm = 5
    }

    public class DisplayMetrics
    {
        /// <summary>
        /// Fixed values in this stub; on Android these are read from the device's display.
        /// </summary>
        public float Density { get; set; } = 2.625f;
        public float ScaledDensity { get; set; } = 2.625f;
        public int DensityDpi { get; set; } = 420;
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 2400;
        public float Xdpi { get; set; } = 420f;
        public float Ydpi { get; set; } = 420f;
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit switch
        {
            ComplexUnitType.Dip => value * metrics.Density,
            ComplexUnitType.Sp => value * metrics.ScaledDensity,
            ComplexUnitType.Pt => value * metrics.Xdpi / 72f,
            ComplexUnitType.In => value * metrics.Xdpi,
            ComplexUnitType.Mm => value * metrics.Xdpi / 25.4f,
            _ => value,
        };
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();

        internal static Resources System { get; } = new Resources();

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        /// <summary>The id of a named resource ("android:id/search_plate", or name + type + package); 0 if unnamed.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            if (string.IsNullOrEmpty(name))
            {
                return 0;
            }

            var key = name.Contains(':') && name.Contains('/') ? name : $"{defPackage}:{defType}/{name}";
            lock (Ids)
            {
                if (!Ids.TryGetValue(key, out var id))
                {
                    // Any name gets a new id here, numbered in order of first request, whereas
                    // Android's GetIdentifier returns 0 for a resource that does not exist.
                    Ids[key] = id = (key.StartsWith("android:", StringComparison.Ordinal) ? 0x01020000 : 0x7f0b0000) + Ids.Count + 1;
                }

                return id;
            }
        }
    }
}

namespace Android.Content
{
    public abstract class Context
    {
        public const string RestrictionsService = "restrictions";

        static readonly List<(Context context, BroadcastReceiver receiver, IntentFilter filter)> Receivers = new();

        public virtual Resources Resources => Resources.System;

        /// <summary>"restrictions" gives the RestrictionsManager; others null.</summary>
        public virtual object GetSystemService(string name) => name switch
        {
            RestrictionsService => new RestrictionsManager(),
            _ => null,
        };

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Receivers)
            {
                Receivers.Add((this, receiver, filter));
            }

            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Receivers)
            {
                // Removing a receiver that was never registered does nothing here, unlike Android,
                // which throws.
                Receivers.RemoveAll(r => ReferenceEquals(r.receiver, receiver));
            }
        }

        /// <summary>
        /// Delivery is posted to the Forms main thread and reaches only receivers registered
        /// through Context in this process; on Android a broadcast also reaches other apps'
        /// receivers.
        /// </summary>
        public virtual void SendBroadcast(Intent intent) => Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Deliver(intent));

        /// <summary>Hands a broadcast to every registered receiver whose filter has its action; returns how many.</summary>
        internal static int Deliver(Intent intent)
        {
            List<(Context context, BroadcastReceiver receiver, IntentFilter filter)> matching;
            lock (Receivers)
            {
                // Matching uses the action alone, whereas Android's intent filters also check
                // categories and data.
                matching = Receivers.Where(r => r.filter.HasAction(intent.Action)).ToList();
            }

            foreach (var (context, receiver, _) in matching)
            {
                receiver.OnReceive(context, intent);
            }

            return matching.Count;
        }

        internal static void ForgetReceivers()
        {
            lock (Receivers)
            {
                Receivers.Clear();
            }
        }
    }

    public class ContextWrapper : Context { }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter
    {
        readonly List<string> actions = new List<string>();

        public IntentFilter() { }

        public IntentFilter(string action) => AddAction(action);

        public void AddAction(string action) => actions.Add(action);
        public bool HasAction(string action) => actions.Contains(action);
    }

    public class Intent : IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        public Intent(string action) => Action = action;

        public Intent(string action, Android.Net.Uri uri) : this(action) => Data = uri;

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public Bundle Extras { get; private set; }

        Bundle Put() => Extras ??= new Bundle();
        public Intent PutExtra(string name, string value) { Put().PutString(name, value); return this; }
        public Intent PutExtra(string name, IParcelable value) { Put().PutParcelable(name, value); return this; }
        public Intent PutExtra(string name, IParcelable[] value) { Put().PutParcelableArray(name, value); return this; }

        public string GetStringExtra(string name) => Extras?.GetString(name);
        public IParcelable GetParcelableExtra(string name) => Extras?.GetParcelable(name);
        public IParcelable[] GetParcelableArrayExtra(string name) => Extras?.GetParcelableArray(name);
    }

    /// <summary>
    /// Managed configuration (MDM): the restrictions an administrator set for the app, read from
    /// managed_configuration.json in the device folder (a JSON object; missing file = none set).
    /// </summary>
    public class RestrictionsManager
    {
        /// <summary>The file that holds this device's managed configuration.</summary>
        public static string ConfigurationFile
            => System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Xamarin.Essentials.FileSystem.AppDataDirectory), "managed_configuration.json");

        public Bundle ApplicationRestrictions
        {
            get
            {
                if (!File.Exists(ConfigurationFile))
                {
                    return new Bundle();
                }

                using var json = JsonDocument.Parse(File.ReadAllText(ConfigurationFile));
                return Bundle.FromJson(json.RootElement);
            }
        }
    }
}
