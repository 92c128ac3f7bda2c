using System.Threading.Tasks;

namespace Gallenex.Mobile.Core.Interfaces
{
    /// <summary>Secret values kept by the device's secure storage.</summary>
    public interface ISecure
    {
        /// <summary>The value under <paramref name="key"/>, or null.</summary>
        Task<string> GetAsync(string key);

        Task SetAsync(string key, string value);

        bool Remove(string key);
    }
}
