/*
 * Configures a text input popup: the starting name, an async callback that receives the entered
 * text, the names already taken, and the popup's title, button and error texts, with defaults from
 * Resources for any left null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Gallenex.Mobile.Inspections.Collections
{
    public class TextInputInformation
    {
        public string Name { get; }
        public Func<string, Task> SetName { get; }
        public IEnumerable<string> TakenNames { get; }
        public string PopupTitle { get; }
        public string PopupOk { get; }
        public string PopupClose { get; }
        public string EmptyErrorMessage { get; }
        public string DuplicateErrorMessage { get; }

        public TextInputInformation(string name, Func<string, Task> setName, IEnumerable<string> takenNames, string popupTitle = null, string popupOk = null, string popupClose = null, string emptyErrorMessage = null, string duplicateErrorMessage = null)
        {
            Name = name;
            SetName = setName;
            TakenNames = takenNames;
            PopupTitle = popupTitle ?? Resources.TextInputTitle;
            // Both error messages default to an empty string rather than a resource text, so a
            // caller that passes none gets blank messages.
            EmptyErrorMessage = emptyErrorMessage ?? string.Empty;
            DuplicateErrorMessage = duplicateErrorMessage ?? string.Empty;
            PopupOk = popupOk ?? Resources.TextInputOk;
            PopupClose = popupClose ?? Resources.TextInputClose;
        }

        /// <summary>
        /// Preset for renaming that supplies the edit-name title, save button text and empty and
        /// duplicate messages, while the close button keeps its default text.
        /// </summary>
        public static TextInputInformation EditNameInformation(string name, Func<string, Task> setName, IEnumerable<string> takenNames) =>
            new TextInputInformation(name, setName, takenNames, popupTitle: Resources.EditNameTitle, popupOk: Resources.EditNameSave, emptyErrorMessage: Resources.EditNameEmpty, duplicateErrorMessage: Resources.EditNameExisting);

    }
}
