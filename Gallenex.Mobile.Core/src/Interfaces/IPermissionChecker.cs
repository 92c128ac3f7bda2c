using System.Threading.Tasks;
using FreshMvvm;
using Xamarin.Essentials;

namespace Gallenex.Mobile.Core.Interfaces
{
    public interface IPermissionChecker
    {
        /// <summary>
        /// True when the permission is granted, asking for it when it is not yet. With <paramref name="showRationale"/>,
        /// a refusal is explained to the user through <paramref name="coreMethods"/>.
        /// </summary>
        Task<bool> CheckPermissionsAsync<TPermission>(IPageModelCoreMethods coreMethods, IPlatform platform, bool showRationale = false)
            where TPermission : Permissions.BasePermission, new();
    }
}
