/*
 * Backs a settings screen. ViewIsAppearingAsync loads the stored user settings into bindable
 * properties for the user to edit. OkCommand copies them back into the same settings object,
 * applies session length and connectivity at once, persists the object through SQL and leaves the
 * page. CancelCommand leaves without writing anything. The photo-size picker shows localized
 * labels read by reflection from Resources, and PhotoSizeDict maps each label back to a
 * MaximumPhotoSize, so labels are the link between picker, load and save. Every bindable property
 * raises PropertyChanged only when its value actually changes.
 */
using Gallenex.Mobile.Core.Interfaces;
using static Gallenex.Mobile.Core.Model.SettingsBase;
using Gallenex.Mobile.Core.Services;
using Gallenex.Mobile.Inspections.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Gallenex.Mobile.Inspections.PageModels
{
    public class SettingsPageModel : BaseInspectionsPageModel<object, object>
    {
        private bool _splitScreen;

        public bool SplitScreen
        {
            get => _splitScreen;
            set
            {
                if (_splitScreen == value)
                {
                    return;
                }

                _splitScreen = value;
                OnPropertyChanged();
            }
        }

        private bool _nfcEditorCustomMessage;

        public bool NFCEditorCustomMessage
        {
            get => _nfcEditorCustomMessage;
            set
            {
                if (_nfcEditorCustomMessage == value)
                {
                    return;
                }

                _nfcEditorCustomMessage = value;
                OnPropertyChanged();
            }
        }

        private bool _isNFCCustomEditorAvailable;

        public bool IsNFCCustomEditorAvailable
        {
            get => _isNFCCustomEditorAvailable;
            set
            {
                if (_isNFCCustomEditorAvailable == value)
                {
                    return;
                }

                _isNFCCustomEditorAvailable = value;
                OnPropertyChanged();
            }
        }

        private bool _disableConnection;

        public bool DisableConnection
        {
            get => _disableConnection;
            set
            {
                if (_disableConnection == value)
                {
                    return;
                }

                _disableConnection = value;
                OnPropertyChanged();
            }
        }

        private bool _showNFC;

        public bool ShowNFC
        {
            get => _showNFC;
            set
            {
                if (_showNFC == value)
                {
                    return;
                }

                _showNFC = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Nullable, so null is kept as its own state and written back unchanged by OkAsync.
        /// </summary>
        private bool? _enablePullToRefresh;

        public bool? EnablePullToRefresh
        {
            get => _enablePullToRefresh;
            set
            {
                if (_enablePullToRefresh == value)
                {
                    return;
                }

                _enablePullToRefresh = value;
                OnPropertyChanged();
            }
        }

        private bool _showBarcode;

        public bool ShowBarcode
        {
            get => _showBarcode;
            set
            {
                if (_showBarcode == value)
                {
                    return;
                }

                _showBarcode = value;
                OnPropertyChanged();
            }
        }

        private string _photoSize;

        public string PhotoSize
        {
            get => _photoSize;
            set
            {
                if (string.Equals(_photoSize, value, StringComparison.Ordinal))
                {
                    return;
                }

                _photoSize = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Measured in hours; a null value is saved but leaves the session manager's duration
        /// untouched.
        /// </summary>
        private double? _sessionDuration;

        public double? SessionDuration
        {
            get => _sessionDuration;
            set
            {
                if (_sessionDuration == value)
                {
                    return;
                }

                _sessionDuration = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Display labels in picker order. After the constructor's Move this order differs from
        /// PhotoSizeDict's insertion order, which the label lookups do not depend on.
        /// </summary>
        private ObservableCollection<string> _photoSizes = new ObservableCollection<string>();
        private Dictionary<string, MaximumPhotoSize> _photoSizeDict = new Dictionary<string, MaximumPhotoSize>();

        public ObservableCollection<string> PhotoSizes
        {
            get => _photoSizes;
            set
            {
                if (Equals(_photoSizes, value))
                {
                    return;
                }

                _photoSizes = value;
                OnPropertyChanged();
            }
        }

        public Dictionary<string, MaximumPhotoSize> PhotoSizeDict
        {
            get => _photoSizeDict;
            set
            {
                if (Equals(_photoSizeDict, value))
                {
                    return;
                }

                _photoSizeDict = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Built once per type from the properties of Resources, keyed by property name, so a
        /// localized label can be found from a composed key such as PhotoSize_ followed by an enum
        /// name.
        /// </summary>
        public static readonly Dictionary<string, PropertyInfo> ResourcesProperties = typeof(Resources)
            .GetRuntimeProperties()
            .ToDictionary(prop => prop.Name);

        public IAsyncCommand OkCommand { get; }
        public IAsyncCommand CancelCommand { get; }

        public SettingsPageModel(
            ILoginProvider loginProvider,
            ISQLiteInstance db,
            IEventTrace trace,
            IUsageTimer usageTimer,
            IPlatform platform,
            IUserSettings userSettings,
            IIOC ioc,
            IConnection connectivity,
            IDataRepository repository)
            : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc, connectivity, repository)
        {
            Title = Resources.SettingsPageTitle;

            OkCommand = AddCommand(OkAsync, nameof(OkCommand));
            CancelCommand = AddCommand(CancelAsync, nameof(CancelCommand));
            UserSettings = userSettings;

            // Enumerates MaximumPhotoSize. Each value's label is looked up under the key
            // PhotoSize_{name}, and that label is mapped to the enum value whose number equals its
            // position i.
            var sizes = Enum.GetValues(typeof(MaximumPhotoSize)).OfType<MaximumPhotoSize>().ToList();
            for (var i = 0; i < sizes.Count; i++)
            {
                try
                {
                    var key = string.Format("PhotoSize_{0}", sizes[i]);
                    // GetValue(default) passes a null target, which reads a static property. A
                    // missing key throws KeyNotFoundException, the exception is traced, and that
                    // size is left out of both collections.
                    var value = ResourcesProperties[key].GetValue(default).ToString();
                    PhotoSizes.Add(value);
                    PhotoSizeDict.Add(value, (MaximumPhotoSize)i);
                }
                catch (Exception ex)
                {
                    Trace.TrackException(ex);
                }
            }

            // Moves the first label to the second-to-last slot of the picker: with four sizes A,
            // B, C, D the list becomes B, C, A, D. Only the list is reordered, so PhotoSizeDict
            // lookups are unaffected.
            PhotoSizes.Move(0, sizes.Count - 2);
        }

        public override async Task ViewIsAppearingAsync()
        {
            await base.ViewIsAppearingAsync();

            // The setter ignores unchanged values, so passing through true guarantees at least one
            // PropertyChanged for false, whatever the prior value.
            IsNFCCustomEditorAvailable = true;
            IsNFCCustomEditorAvailable = false; // for bindings

            // A stored row, when present, replaces the injected settings object; otherwise the
            // injected one is shown and later saved.
            var sqlSettings = await SQL.GetFirstResult<UserSettings>();

            if (sqlSettings != null)
            {
                UserSettings = sqlSettings;
            }

            SplitScreen = UserSettings.SplitScreenEnabled;
            NFCEditorCustomMessage = UserSettings.NFCEditorCustomMessageEnabled;
            ShowBarcode = UserSettings.ShowBarcode;
            ShowNFC = UserSettings.ShowNFC;
            DisableConnection = UserSettings.DisableConnection;
            EnablePullToRefresh = UserSettings.EnablePullToRefresh;
            SessionDuration = UserSettings.SessionDuration;

            // If the stored size has no label, PhotoSize stays null, and OkAsync then keeps the
            // stored MaximumPhotoSize.
            string photoSize = null;
            try
            {
                var size = UserSettings.MaximumPhotoSize;
                var key = string.Format("PhotoSize_{0}", size);
                photoSize = ResourcesProperties[key].GetValue(default).ToString();
            }
            catch (Exception ex)
            {
                Trace.TrackException(ex);
            }

            PhotoSize = photoSize;
        }

        protected async Task OkAsync()
        {
            UserSettings.SplitScreenEnabled = SplitScreen;
            UserSettings.NFCEditorCustomMessageEnabled = NFCEditorCustomMessage;
            UserSettings.ShowBarcode = ShowBarcode;
            UserSettings.ShowNFC = ShowNFC;
            UserSettings.DisableConnection = DisableConnection;
            UserSettings.EnablePullToRefresh = EnablePullToRefresh;
            UserSettings.SessionDuration = SessionDuration;

            // For example, 1.5 becomes a TimeSpan of 1 hour 30 minutes.
            if (SessionDuration.HasValue)
            {
                SessionManager.Instance.SessionDuration = TimeSpan.FromHours(SessionDuration.Value);
            }

            // The setting is phrased as a disable flag, so it is inverted here.
            Connectivity.AllowConnectivity = !DisableConnection;

            // PhotoSize must be one of the labels built in the constructor, or the dictionary
            // indexer throws.
            if (PhotoSizeDict != null && PhotoSize != null)
            {
                UserSettings.MaximumPhotoSize = PhotoSizeDict[PhotoSize];
            }

            // Removing every UserSettings row before inserting leaves only the edited object for
            // the first-result read in ViewIsAppearingAsync.
            await SQL.DeleteAll<UserSettings>();
            await SQL.Insert(UserSettings);

            await PopPageModel();
        }

        /// <summary>
        /// Nothing is copied into UserSettings or saved; edits live only in this model's
        /// properties.
        /// </summary>
        protected async Task CancelAsync()
        {
            await PopPageModel();
        }
    }
}
