/*
 * Adds a border colour to the checksheet document list row; the value is kept in a plain backing
 * field, and setting it raises no property-changed event.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Gallenex.Mobile.Core.PageModels;
using Gallenex.Mobile.Inspections.Model;
using FreshMvvm;
using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.PageModels
{
    public partial class ChecksheetDocumentPageModel : ListItemPageModel<ChecksheetDocument>
    {
        #region Properties

        private Color _borderColour;
        public Color BorderColour { get => _borderColour; set => _borderColour = value; }
        
        #endregion
    }
}
