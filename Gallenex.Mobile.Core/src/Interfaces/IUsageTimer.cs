using System.Threading.Tasks;

namespace Gallenex.Mobile.Core.Interfaces
{
    /// <summary>Time the app has been in use since the last upload that was accepted.</summary>
    public interface IUsageTimer
    {
        /// <summary>Seconds of use accumulated since the last clear.</summary>
        Task<double?> GetAccumulatedTimeAsync();

        Task ClearAccumulatedTimeAsync();
    }
}
