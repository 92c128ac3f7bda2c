namespace Gallenex.Mobile.Core.Interfaces
{
    /// <summary>
    /// Android 13's READ_MEDIA_IMAGES permission. The platform registers an implementation that derives from
    /// Xamarin.Essentials.Permissions.BasePermission.
    /// </summary>
    public interface IReadMediaImagesPermission
    {
    }
}
