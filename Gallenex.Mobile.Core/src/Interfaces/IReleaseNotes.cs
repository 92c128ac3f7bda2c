/*
 * Declares one member that returns the app's release notes as text.
 */
namespace Gallenex.Mobile.Core.Interfaces
{
    public interface IReleaseNotes
    {
        string GetReleaseNotes();
    }
}
