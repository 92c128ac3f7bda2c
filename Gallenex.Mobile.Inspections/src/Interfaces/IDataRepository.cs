using System.Collections.Generic;
using System.Threading.Tasks;

using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Inspections.Model;

namespace Gallenex.Mobile.Inspections.Interfaces
{
    /// <summary>
    /// Every call takes an optional MobilePC, null by default.
    /// </summary>
    public interface IDataRepository : ICoreDataRepository
    {
        /// <summary>
        /// download the CheckSheet or one of its children
        /// </summary>
        Task<T> GetDataCollectionSetContent<T>(DataCollectionSet forDataCollectionSet, MobilePC mobile = null) where T : TaskBase;

        /// <summary>
        /// post an image to the web services
        /// </summary>
        Task<bool?> PostImage(Image toPost, MobilePC mobile = null);

        /// <summary>
        /// T must be Persistent with a parameterless constructor, so items can be created
        /// generically.
        /// </summary>
        Task<IList<T>> GetList<T>(MobilePC mobile = null, System.Action<T> afterDownloadAction = null) where T : Persistent, new();

        Task<IList<IndicatorReading>> GetPreviousReadings(MobilePC mobile = null);

        Task<bool?> PostUploadTransactions(UploadTransactionGroup group, MobilePC mobile = null);
    }
}
