// COMPILE STUB for the non-UI half of the core: the theme belongs to the UI half, whose writer replaces this file.
namespace Gallenex.Mobile.Core.Styles
{
    /// <summary>The app's colour theme (stub until the UI half provides it).</summary>
    public class Theme
    {
    }
}
