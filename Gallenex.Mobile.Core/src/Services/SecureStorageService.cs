/*
 * Passes string secrets by key straight through to Xamarin.Essentials SecureStorage. Nothing is
 * cached or transformed here.
 */
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Interfaces;
using Xamarin.Essentials;

namespace Gallenex.Mobile.Core.Services
{
    /// <summary>Secret values in the device's secure storage (Xamarin.Essentials SecureStorage).</summary>
    public class SecureStorageService : ISecure
    {
        public Task<string> GetAsync(string key) => SecureStorage.GetAsync(key);

        public Task SetAsync(string key, string value) => SecureStorage.SetAsync(key, value);

        /// <summary>
        /// Returns the bool from SecureStorage.Remove, which reports whether the key was removed.
        /// </summary>
        public bool Remove(string key) => SecureStorage.Remove(key);
    }
}
