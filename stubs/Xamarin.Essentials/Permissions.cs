// Stand-in for Xamarin.Essentials Permissions: a permission is denied until requested, and a request is granted,
// as Android does once the user agrees in its permission dialog.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public static partial class Permissions
    {
        static readonly HashSet<Type> _granted = new HashSet<Type>();

        public abstract class BasePermission
        {
            public virtual Task<PermissionStatus> CheckStatusAsync()
            {
                lock (_granted)
                    return Task.FromResult(_granted.Contains(GetType()) ? PermissionStatus.Granted : PermissionStatus.Denied);
            }

            public virtual Task<PermissionStatus> RequestAsync()
            {
                lock (_granted)
                    _granted.Add(GetType());
                return Task.FromResult(PermissionStatus.Granted);
            }

            /// <summary>Android asks for a rationale only after a refusal, and the user here never refuses.</summary>
            public virtual bool ShouldShowRationale() => false;
        }

        public class LocationWhenInUse : BasePermission { }

        public class Camera : BasePermission { }

        public class StorageRead : BasePermission { }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().RequestAsync();

        public static bool ShouldShowRationale<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().ShouldShowRationale();
    }
}
