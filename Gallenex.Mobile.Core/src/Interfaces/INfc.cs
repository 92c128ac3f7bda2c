using System.Threading;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Services;

namespace Gallenex.Mobile.Core.Interfaces
{
    /// <summary>NFC tags, implemented by the platform from its tag intents.</summary>
    public interface INfc
    {
        bool IsAvailable { get; }

        /// <summary>Waits for a tag and returns the text it holds.</summary>
        Task<NfcResult> ReadTagAsync(CancellationToken cancellationToken);

        /// <summary>Waits for a tag and writes <paramref name="payload"/> to it.</summary>
        Task<NfcResult> WriteTagAsync(string payload, CancellationToken cancellationToken);
    }
}
