using System;
using System.ComponentModel;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.Styles;

namespace Gallenex.Mobile.Core.Interfaces
{
    /// <summary>The user's options, stored as one SQLite row and settable as JSON by managed configuration.</summary>
    public interface IUserSettings : INotifyPropertyChanged
    {
        /// <summary>The colour theme; PropertyChanged is raised when it changes.</summary>
        Theme CurrentTheme { get; }

        /// <summary>True when the checksheet flow shows one page at a time (no split screen).</summary>
        bool UseSingleScreen { get; }

        bool SplitScreenEnabled { get; set; }

        bool NFCEditorCustomMessageEnabled { get; set; }

        bool ShowBarcode { get; set; }

        bool ShowNFC { get; set; }

        /// <summary>Work offline: connectivity is refused while set.</summary>
        bool DisableConnection { get; set; }

        bool? EnablePullToRefresh { get; set; }

        int? NumberOfConcurrentDownloads { get; set; }

        /// <summary>Session length in hours; null for the default.</summary>
        double? SessionDuration { get; set; }

        /// <summary>Age after which cached data is fetched again.</summary>
        TimeSpan RefreshInterval { get; set; }

        /// <summary>Age after which downloaded rows are removed.</summary>
        TimeSpan ExpiredDataInterval { get; set; }

        DateTime? LastDownloadedOn { get; set; }

        SettingsBase.MaximumPhotoSize? MaximumPhotoSize { get; set; }
    }
}
