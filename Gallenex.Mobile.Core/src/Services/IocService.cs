/*
 * Closes the top Rg.Plugins.Popup page when one is open; with none open, it completes at once.
 */
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Interfaces;
using Rg.Plugins.Popup.Services;

namespace Gallenex.Mobile.Core.Services
{
    public class IocService : IIOC
    {
        public Task PopPopup() =>
            PopupNavigation.Instance.PopupStack.Count > 0 ? PopupNavigation.Instance.PopAsync() : Task.CompletedTask;
    }
}
