using System.Collections.Generic;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Messages;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.Services;

namespace Gallenex.Mobile.Core.Interfaces
{
    /// <summary>The server's data as the core knows it; null results mean the call failed.</summary>
    public interface ICoreDataRepository
    {
        Task<T> GetSettings<T>(MobilePC mobile = null) where T : SettingsBase;

        /// <summary>The server's capabilities, or null when they cannot be had or do not suit the app.</summary>
        Task<SupportedFunctionality> GetSupportedFunctionality();

        /// <summary>The server's capabilities and, when they cannot be used, why not.</summary>
        Task<(SupportedFunctionality functionality, LoginFailedReason? failure)> CheckSupportedFunctionality();

        Task<IList<MobilePC>> GetMobilePCs();

        Task<IList<T>> GetActivities<T>(MobilePC mobile = null) where T : DataCollectionSetBase;

        Task StartHistory(PersistentReference<Persistent> synchronizationHistoryId, MobilePC mobile = null);

        Task EndHistory(PersistentReference<Persistent> synchronizationHistoryId, MobilePC mobile = null);

        /// <summary>Uploads a checksheet built on the device; true when the server accepted it.</summary>
        Task<bool?> PostMobileActivity(IMobileActivity activity, MobilePC mobile = null);
    }
}
