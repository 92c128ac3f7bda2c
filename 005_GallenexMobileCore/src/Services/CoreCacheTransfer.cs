using System;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Interfaces;

namespace Gallenex.Mobile.Core.Services
{
    public abstract class CoreCacheTransfer
    {
        protected CoreCacheTransfer(ISQLiteInstance sql, ISecure secureStorage, IServerFlags serverFlags, IEventTrace trace)
        {
            SQL = sql;
            SecureStorage = secureStorage;
            ServerFlags = serverFlags;
            Trace = trace;
        }

        protected ISQLiteInstance SQL { get; }
        protected ISecure SecureStorage { get; }
        protected IServerFlags ServerFlags { get; }
        protected IEventTrace Trace { get; }
        protected string AkavacheDatabase => throw new NotImplementedException();

        public virtual Task TransferCacheToDatabase() => Task.CompletedTask;

        public T DeserializeObject<T>(byte[] value) => throw new NotImplementedException();

        public static Type GetType(string typeName) => throw new NotImplementedException();
    }
}
