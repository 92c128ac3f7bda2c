using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Interfaces;
using Xamarin.Essentials;

namespace Gallenex.Mobile.Core.Services
{
    /// <summary>Deep links (from the app's start or a later intent) and platform utilities over Xamarin.Essentials.</summary>
    public class PlatformService : IPlatform
    {
        public PlatformService(string linkLocation = null, string linkQueries = null)
        {
            SetLink(linkLocation, linkQueries);
        }

        public string LinkLocation { get; set; }

        public IDictionary<string, string> LinkQueries { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public bool PopToRoot { get; set; }

        public bool IsFirstLaunchForCurrentBuild => VersionTracking.IsFirstLaunchForCurrentBuild;

        public string RuntimePlatform => Xamarin.Forms.Device.RuntimePlatform;

        /// <summary>
        /// Takes a deep link: its location and its raw query (<c>key=value&amp;…</c>, an optional leading '?',
        /// URL-encoded). With <paramref name="midSession"/>, the pages on the stack pop back to the root first.
        /// </summary>
        public void SetLink(string linkLocation, string linkQueries, bool midSession = false)
        {
            LinkLocation = linkLocation;
            LinkQueries.Clear();
            foreach (var pair in (linkQueries ?? "").TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                LinkQueries[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : "";
            }
            PopToRoot = midSession && linkLocation != null;
        }

        public Guid GetLinkGuid(string key) =>
            key != null && LinkQueries.TryGetValue(key, out var value) && Guid.TryParse(value, out var guid) ? guid : Guid.Empty;

        public Task InvokeOnMainThreadAsync(Action action) => MainThread.InvokeOnMainThreadAsync(action);
    }
}
