/*
 * Drives a rename popup. Through the TextInputInformation passed to Initialize, the caller
 * supplies the starting name, the names already in use, the popup's texts and an async SetName
 * callback. SaveCommand checks the edited Name against those inputs, showing an alert and keeping
 * the popup open on failure; otherwise it hands the name to the callback and closes the popup.
 * ClosePopupCommand just closes it. Initialize must run before Save, since TakenNames and SetName
 * start out null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Inspections.Collections;

namespace Gallenex.Mobile.Inspections.PageModels
{
    public class TextInputPageModel : BaseInspectionsPageModel<TextInputInformation, object>
    {
        private string _name;

        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Supplied by the caller; this model never stores the final name itself, it only awaits
        /// this callback.
        /// </summary>
        private Func<string, Task> _setName;

        public Func<string, Task> SetName
        {
            get => _setName;
            set
            {
                if (Equals(_setName, value))
                {
                    return;
                }

                _setName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Compared with Name case-insensitively under the current culture in Save.
        /// </summary>
        private IEnumerable<string> _takenNames;

        public IEnumerable<string> TakenNames
        {
            get => _takenNames;
            set
            {
                if (Equals(_takenNames, value))
                {
                    return;
                }

                _takenNames = value;
                OnPropertyChanged();
            }
        }

        private string _popupTitle;

        public string PopupTitle
        {
            get => _popupTitle;
            set
            {
                if (string.Equals(_popupTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _popupTitle = value;
                OnPropertyChanged();
            }
        }

        private string _popupOk;

        public string PopupOk
        {
            get => _popupOk;
            set
            {
                if (string.Equals(_popupOk, value, StringComparison.Ordinal))
                {
                    return;
                }

                _popupOk = value;
                OnPropertyChanged();
            }
        }

        private string _popupClose;

        public string PopupClose
        {
            get => _popupClose;
            set
            {
                if (string.Equals(_popupClose, value, StringComparison.Ordinal))
                {
                    return;
                }

                _popupClose = value;
                OnPropertyChanged();
            }
        }

        private string _emptyErrorMessage;

        public string EmptyErrorMessage
        {
            get => _emptyErrorMessage;
            set
            {
                if (string.Equals(_emptyErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _emptyErrorMessage = value;
                OnPropertyChanged();
            }
        }

        private string _duplicateErrorMessage;

        public string DuplicateErrorMessage
        {
            get => _duplicateErrorMessage;
            set
            {
                if (string.Equals(_duplicateErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _duplicateErrorMessage = value;
                OnPropertyChanged();
            }
        }

        public IAsyncCommand ClosePopupCommand { get; }

        public IAsyncCommand SaveCommand { get; }

        public TextInputPageModel(
            ILoginProvider loginProvider,
            ISQLiteInstance db,
            IEventTrace trace,
            IUsageTimer usageTimer,
            IPlatform platform,
            IUserSettings userSettings,
            IIOC ioc)
            : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc)
        {
            ClosePopupCommand = AddCommand(Close, nameof(ClosePopupCommand));
            SaveCommand = AddCommand(Save, nameof(SaveCommand));
        }

        /// <summary>
        /// Copies each field as given and fills in no defaults, so null texts stay null.
        /// </summary>
        public override void Initialize(TextInputInformation initData)
        {
            Name = initData.Name;
            SetName = initData.SetName;
            TakenNames = initData.TakenNames;

            PopupTitle = initData.PopupTitle;
            PopupOk = initData.PopupOk;
            PopupClose = initData.PopupClose;

            EmptyErrorMessage = initData.EmptyErrorMessage;
            DuplicateErrorMessage = initData.DuplicateErrorMessage;
        }

        /// <summary>
        /// Used both by ClosePopupCommand and after a successful save.
        /// </summary>
        private async Task Close()
        {
            await IOC.PopPopup();
        }

        private async Task Save()
        {
            // The duplicate check runs before the empty check. With TakenNames containing Pump A,
            // typing pump a shows DuplicateErrorMessage. A blank name that also appears in
            // TakenNames gets the duplicate message, not the empty one.
            if (TakenNames.Any(x => string.Equals(x, Name, StringComparison.CurrentCultureIgnoreCase)))
            {
                Trace.TrackEvent<TextInputPageModel>("Cannot edit name to be the same as an existing name");

                // After the alert the method returns and leaves Name as typed, so the user can
                // correct it in place.
                await DisplayAlert(
                    PopupTitle,
                    DuplicateErrorMessage,
                    Resources.TextInputOk);

                return;
            }

            // Null, empty and whitespace-only names are all rejected.
            if (string.IsNullOrWhiteSpace(Name))
            {
                Trace.TrackEvent<TextInputPageModel>("Cannot edit name to be empty");

                await DisplayAlert(
                    PopupTitle,
                    EmptyErrorMessage,
                    Resources.TextInputOk);

                return;
            }

            // The callback is awaited before closing, so the popup stays open while it runs; if it
            // throws, Close is not reached.
            await SetName(Name);
            await Close();
        }
    }
}
