using System;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Interfaces;

namespace Gallenex.Mobile.Core.Services
{
    public class RestProvider : IRestProvider
    {
        public RestProvider(IEventTrace trace)
        {
        }

        public Task<T> GetData<T>(string relativeUri, bool authenticated = true) => throw new NotImplementedException();

        public Task<T> PostData<T>(string relativeUri, object payload, bool authenticated, bool upload, bool throwOnError) => throw new NotImplementedException();
    }
}
