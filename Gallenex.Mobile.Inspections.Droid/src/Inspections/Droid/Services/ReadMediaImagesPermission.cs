using Gallenex.Mobile.Core.Interfaces;
using Xamarin.Essentials;

namespace Gallenex.Mobile.Inspections.Droid.Services
{
    /// <summary>Android 13's permission to read the pictures in the gallery.</summary>
    public class ReadMediaImagesPermission : Permissions.BasePlatformPermission, IReadMediaImagesPermission
    {
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
            new[] { ("android.permission.READ_MEDIA_IMAGES", true) };
    }
}
