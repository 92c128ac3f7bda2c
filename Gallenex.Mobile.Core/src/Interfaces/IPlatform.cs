using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Gallenex.Mobile.Core.Interfaces
{
    /// <summary>Deep links and platform utilities.</summary>
    public interface IPlatform
    {
        /// <summary>The deepest page a deep link asks for ("computer", "activity", "checksheet", "indicator"); null when none.</summary>
        string LinkLocation { get; set; }

        /// <summary>The query of the deep link, by key.</summary>
        IDictionary<string, string> LinkQueries { get; }

        /// <summary>Set when a link arrives mid-session: each page pops until the root clears it.</summary>
        bool PopToRoot { get; set; }

        /// <summary>The GUID under <paramref name="key"/> in <see cref="LinkQueries"/>; Guid.Empty when absent or not a GUID.</summary>
        Guid GetLinkGuid(string key);

        Task InvokeOnMainThreadAsync(Action action);

        bool IsFirstLaunchForCurrentBuild { get; }

        string RuntimePlatform { get; }
    }
}
