// Stand-in for Xamarin.Essentials' Permissions: the status of a permission and a request for it go to the
// phone (PhoneStandIn.PhoneState), which holds each permission's status and the user's answer.
using System.Threading.Tasks;
using PhoneStandIn;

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
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>()
            where TPermission : BasePermission, new()
        {
            return new TPermission().CheckStatusAsync();
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>()
            where TPermission : BasePermission, new()
        {
            return new TPermission().RequestAsync();
        }

        /// <summary>
        /// A permission of the phone, known to the phone by its class name.
        /// </summary>
        public abstract class BasePermission
        {
            public virtual string Name => GetType().Name;

            public virtual Task<PermissionStatus> CheckStatusAsync()
            {
                return Task.FromResult(PhoneState.GetPermission(Name));
            }

            public virtual Task<PermissionStatus> RequestAsync()
            {
                return Task.FromResult(PhoneState.RequestPermission(Name));
            }
        }

        public class LocationWhenInUse : BasePermission
        {
        }

        public class LocationAlways : BasePermission
        {
        }

        public class Phone : BasePermission
        {
        }

        public class Sms : BasePermission
        {
        }
    }
}
