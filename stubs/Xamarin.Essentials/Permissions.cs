// Stand-in for Xamarin.Essentials' Permissions (device build): this device grants every permission.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// In this stub every status is Granted and RequestAsync shows nothing. Xamarin.Essentials on
    /// Android reads the real grant state, asks the user on request, and throws from EnsureDeclared
    /// when a permission is missing from the manifest.
    /// </summary>
    public enum PermissionStatus
    {
        Unknown = 0,
        Denied = 1,
        Disabled = 2,
        Granted = 3,
        Restricted = 4
    }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().RequestAsync();

        public static bool ShouldShowRationale<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().ShouldShowRationale();

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();

            public abstract Task<PermissionStatus> RequestAsync();

            public abstract void EnsureDeclared();

            public abstract bool ShouldShowRationale();
        }

        /// <summary>A permission the platform checks; on this device every one is granted.</summary>
        public class BasePlatformPermission : BasePermission
        {
            /// <summary>The Android permissions behind it (name, runtime permission or not).</summary>
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => Array.Empty<(string, bool)>();

            public override Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);

            public override Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);

            public override void EnsureDeclared() { }

            public override bool ShouldShowRationale() => false;
        }

        public class Camera : BasePlatformPermission { }

        public class StorageRead : BasePlatformPermission { }

        public class StorageWrite : BasePlatformPermission { }

        public class Photos : BasePlatformPermission { }

        public class Media : BasePlatformPermission { }

        public class LocationWhenInUse : BasePlatformPermission { }

        public class LocationAlways : BasePlatformPermission { }

        public class NetworkState : BasePlatformPermission { }
    }
}
