using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Gallenex.Mobile.Core.PageModels;
using Gallenex.Mobile.Inspections.Model;
using FreshMvvm;
using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.PageModels
{
    public class ChecksheetDocumentPageModel : ListItemPageModel<ChecksheetDocument>
    {
        #region Properties

        private Color _borderColour;
        public Color BorderColour { get => _borderColour; set => _borderColour = value; }
        
        #endregion

        #region Commands

        public ICommand ChecksheetDocumentClickedCommand => new Command<ChecksheetDocumentPageModel>(async checksheet => await ChecksheetDocumentClicked(checksheet));
        
        #endregion

        #region Methods

        private async Task ChecksheetDocumentClicked(ChecksheetDocumentPageModel checksheetDocument)
        {
            // Selection is set before the push, so it is already in place while the view page is
            // shown.
            SelectItem(checksheetDocument);

            var parameter = new Dictionary<string, object>();
            parameter.Add(AppConstants.NavParam_SelectedDocumentId, checksheetDocument);

            // Pushed non-modally with animation; the dictionary is the data the view page model
            // receives.
            await CoreMethods.PushPageModel<ChecksheetDocumentViewPageModel>(parameter, false, true);
        }

        #endregion
    }
}
