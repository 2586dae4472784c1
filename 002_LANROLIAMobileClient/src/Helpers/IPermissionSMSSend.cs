/*
 * Checks or requests the SMS-send permission asynchronously, each yielding a Xamarin.Essentials
 * PermissionStatus.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace LANROLIA.MobileClient.Helpers
{
    public interface IPermissionSMSSend
    {
        Task<PermissionStatus> CheckStatusAsync();

        Task<PermissionStatus> RequestAsync();
    }
}
