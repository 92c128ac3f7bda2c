/*
 * Checks one runtime permission and asks the user for it only when it is not already granted. If
 * the user still refuses, it can optionally show a rationale alert, and the call then returns
 * false.
 */
using System.Threading.Tasks;
using FreshMvvm;
using Gallenex.Mobile.Core.Interfaces;
using Xamarin.Essentials;

namespace Gallenex.Mobile.Core.Services
{
    /// <summary>Runtime permissions over Xamarin.Essentials Permissions.</summary>
    public class PermissionChecker : IPermissionChecker
    {
        public async Task<bool> CheckPermissionsAsync<TPermission>(IPageModelCoreMethods coreMethods, IPlatform platform, bool showRationale = false)
            where TPermission : Permissions.BasePermission, new()
        {
            var status = await Permissions.CheckStatusAsync<TPermission>();
            if (status == PermissionStatus.Granted)
                return true;
            // Reached only when the check above was not Granted. Any status from the request other
            // than Granted, such as Denied or Restricted, ends in false.
            status = await Permissions.RequestAsync<TPermission>();
            if (status == PermissionStatus.Granted)
                return true;
            if (showRationale && coreMethods != null)
                await coreMethods.DisplayAlert(Resources.PermissionRationaleTitle, Resources.PermissionRationaleMessage, Resources.PermissionRationaleOk);
            return false;
        }
    }
}
