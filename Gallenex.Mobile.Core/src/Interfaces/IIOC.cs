using System.Threading.Tasks;

namespace Gallenex.Mobile.Core.Interfaces
{
    public interface IIOC
    {
        /// <summary>Closes the popup on top.</summary>
        Task PopPopup();
    }
}
