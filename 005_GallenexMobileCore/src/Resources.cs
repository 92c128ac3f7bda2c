// COMPILE STUB for the non-UI half of the core: the core's resource strings (Resources.resx) belong to the UI half,
// whose writer replaces this file with the resx and its designer class.
namespace Gallenex.Mobile.Core
{
    public class Resources
    {
        public static string InitBasePageModelError => "The page model was initialised without data.";
    }
}
