using Gallenex.Mobile.Core.Interfaces;

namespace Gallenex.Mobile.Core.Services
{
    /// <summary>Base of the app's release notes.</summary>
    public abstract class CoreReleaseNotes : IReleaseNotes
    {
        public abstract string GetReleaseNotes();
    }
}
