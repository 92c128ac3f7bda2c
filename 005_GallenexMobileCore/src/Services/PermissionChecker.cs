using System.Threading.Tasks;
using FreshMvvm;
using Gallenex.Mobile.Core.Interfaces;
using Xamarin.Essentials;

namespace Gallenex.Mobile.Core.Services
{
    /// <summary>Runtime permissions over Xamarin.Essentials Permissions.</summary>
    public class PermissionChecker : IPermissionChecker
    {
        /// <summary>Title and text of the alert shown when a permission is refused; the app may set them from its resources.</summary>
        public static string RationaleTitle { get; set; } = "Permission needed";

        public static string RationaleMessage { get; set; } = "Allow this in the app's settings to use this function.";

        public static string RationaleOk { get; set; } = "OK";

        public async Task<bool> CheckPermissionsAsync<TPermission>(IPageModelCoreMethods coreMethods, IPlatform platform, bool showRationale = false)
            where TPermission : Permissions.BasePermission, new()
        {
            var status = await Permissions.CheckStatusAsync<TPermission>();
            if (status == PermissionStatus.Granted)
                return true;
            status = await Permissions.RequestAsync<TPermission>();
            if (status == PermissionStatus.Granted)
                return true;
            if (showRationale && coreMethods != null)
                await coreMethods.DisplayAlert(RationaleTitle, RationaleMessage, RationaleOk);
            return false;
        }
    }
}
