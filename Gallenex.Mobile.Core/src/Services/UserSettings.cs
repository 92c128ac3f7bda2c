/*
 * The user's options, stored as a sqlite-net row and as a Json.NET object. Every settable option
 * goes through Set, which assigns and raises PropertyChanged only when the value really changes.
 * CurrentTheme and UseSingleScreen are skipped by both the database and JSON. UseSingleScreen has
 * no field and is notified alongside SplitScreenEnabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.Styles;
using Newtonsoft.Json;
using SQLite;

namespace Gallenex.Mobile.Core.Services
{
    /// <summary>
    /// The user's options: the one row of table UserSettings, and the JSON object managed configuration may push.
    /// </summary>
    [Table("UserSettings")]
    public class UserSettings : IUserSettings
    {
        /// <summary>
        /// Created on first read, so this field is null only until CurrentTheme is read.
        /// </summary>
        private Theme currentTheme;
        /// <summary>
        /// These defaults hold for a new instance until the stored row or pushed JSON sets the
        /// options.
        /// </summary>
        private bool splitScreenEnabled = true;
        private bool nfcEditorCustomMessageEnabled;
        private bool showBarcode = true;
        private bool showNfc = true;
        private bool disableConnection;
        /// <summary>
        /// The nullable options stay null until set, meaning no value was given. For the session
        /// length, SessionManager names its 12-hour DefaultSessionDuration for that case.
        /// </summary>
        private bool? enablePullToRefresh;
        private int? numberOfConcurrentDownloads;
        private double? sessionDuration;
        /// <summary>
        /// A refresh interval of one day and an expired-data interval of 30 days unless set.
        /// </summary>
        private TimeSpan refreshInterval = TimeSpan.FromDays(1);
        private TimeSpan expiredDataInterval = TimeSpan.FromDays(30);
        private DateTime? lastDownloadedOn;
        private SettingsBase.MaximumPhotoSize? maximumPhotoSize;

        public event PropertyChangedEventHandler PropertyChanged;

        [Ignore, JsonIgnore]
        public Theme CurrentTheme
        {
            // Never returns null: after a null is set, the next read creates a new light Theme.
            // That creation raises no PropertyChanged.
            get => currentTheme ?? (currentTheme = new Theme());
            set => Set(ref currentTheme, value);
        }

        /// <summary>The settings page's "single page" switch is <see cref="SplitScreenEnabled"/>; navigation reads it here.</summary>
        [Ignore, JsonIgnore]
        public bool UseSingleScreen => SplitScreenEnabled;

        public bool SplitScreenEnabled
        {
            get => splitScreenEnabled;
            set
            {
                // Set returns true only on a real change. So UseSingleScreen is notified then
                // only, and after SplitScreenEnabled's own notification.
                if (Set(ref splitScreenEnabled, value))
                    OnPropertyChanged(nameof(UseSingleScreen));
            }
        }

        public bool NFCEditorCustomMessageEnabled { get => nfcEditorCustomMessageEnabled; set => Set(ref nfcEditorCustomMessageEnabled, value); }

        public bool ShowBarcode { get => showBarcode; set => Set(ref showBarcode, value); }

        public bool ShowNFC { get => showNfc; set => Set(ref showNfc, value); }

        public bool DisableConnection { get => disableConnection; set => Set(ref disableConnection, value); }

        public bool? EnablePullToRefresh { get => enablePullToRefresh; set => Set(ref enablePullToRefresh, value); }

        public int? NumberOfConcurrentDownloads { get => numberOfConcurrentDownloads; set => Set(ref numberOfConcurrentDownloads, value); }

        public double? SessionDuration { get => sessionDuration; set => Set(ref sessionDuration, value); }

        public TimeSpan RefreshInterval { get => refreshInterval; set => Set(ref refreshInterval, value); }

        public TimeSpan ExpiredDataInterval { get => expiredDataInterval; set => Set(ref expiredDataInterval, value); }

        public DateTime? LastDownloadedOn { get => lastDownloadedOn; set => Set(ref lastDownloadedOn, value); }

        public SettingsBase.MaximumPhotoSize? MaximumPhotoSize { get => maximumPhotoSize; set => Set(ref maximumPhotoSize, value); }

        /// <summary>
        /// Protected so a subclass can raise changes for properties it derives.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        private bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Theme as shown does not override Equals, so it compares by reference. Nullable
            // values compare by value, and null equals null.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            // CallerMemberName supplies the calling property's name, e.g. "ShowNFC" from the
            // ShowNFC setter.
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
