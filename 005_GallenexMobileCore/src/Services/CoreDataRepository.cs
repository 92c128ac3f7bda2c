using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Messages;
using Gallenex.Mobile.Core.Model;

namespace Gallenex.Mobile.Core.Services
{
    public abstract class CoreDataRepository : ICoreDataRepository
    {
        protected CoreDataRepository(IRestProvider restProvider, IEventTrace trace, IUsageTimer usageTimer, IPlatform platform)
        {
            RestProvider = restProvider;
            Trace = trace;
            UsageTimer = usageTimer;
            Platform = platform;
        }

        protected abstract string RepositoryMidpoint { get; }
        protected IRestProvider RestProvider { get; }
        protected IEventTrace Trace { get; }
        protected IUsageTimer UsageTimer { get; }
        protected IPlatform Platform { get; }

        protected virtual bool VerifySupportedFunctionality(SupportedFunctionality functionality) => true;

        public Task<T> GetSettings<T>(MobilePC mobile = null) where T : SettingsBase => throw new NotImplementedException();
        public Task<SupportedFunctionality> GetSupportedFunctionality() => throw new NotImplementedException();
        public Task<(SupportedFunctionality functionality, LoginFailedReason? failure)> CheckSupportedFunctionality() => throw new NotImplementedException();
        public Task<IList<MobilePC>> GetMobilePCs() => throw new NotImplementedException();
        public Task<IList<T>> GetActivities<T>(MobilePC mobile = null) where T : DataCollectionSetBase => throw new NotImplementedException();
        public Task StartHistory(PersistentReference<Persistent> synchronizationHistoryId, MobilePC mobile = null) => throw new NotImplementedException();
        public Task EndHistory(PersistentReference<Persistent> synchronizationHistoryId, MobilePC mobile = null) => throw new NotImplementedException();
        public Task<bool?> PostMobileActivity(IMobileActivity activity, MobilePC mobile = null) => throw new NotImplementedException();
    }
}
