/*
 * Constructs ChecksheetDocumentPageModel by passing the checksheet document item and user settings
 * straight to the ListItemPageModel base, with no further setup.
 */
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.PageModels;
using Gallenex.Mobile.Inspections.Interfaces;
using Gallenex.Mobile.Inspections.Model;
using Gallenex.Mobile.Inspections.Pages;

namespace Gallenex.Mobile.Inspections.PageModels
{
    public partial class ChecksheetDocumentPageModel : ListItemPageModel<ChecksheetDocument>
    {
        public ChecksheetDocumentPageModel(ChecksheetDocument item, IUserSettings userSettings) : base(item, userSettings)
        {
        }
    }
}
