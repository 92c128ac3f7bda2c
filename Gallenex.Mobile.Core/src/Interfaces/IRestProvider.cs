using System.Threading.Tasks;

namespace Gallenex.Mobile.Core.Interfaces
{
    /// <summary>JSON over HTTP with the signed-in server; URIs are relative to its address.</summary>
    public interface IRestProvider
    {
        /// <summary>GETs <paramref name="relativeUri"/> and reads the answer as T; default (null) on any failure.</summary>
        Task<T> GetData<T>(string relativeUri, bool authenticated = true);

        /// <summary>
        /// POSTs <paramref name="payload"/> as JSON and reads the answer as T; default (null) on failure unless
        /// <paramref name="throwOnError"/>. With <paramref name="upload"/>, members marked [JsonUploadProperty] are written too.
        /// </summary>
        Task<T> PostData<T>(string relativeUri, object payload, bool authenticated, bool upload, bool throwOnError);
    }
}
