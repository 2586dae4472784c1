using LANROLIA.MobileClient.Helpers;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace LANROLIA.MobileClient.Droid
{
	/// <summary>
	/// The SEND_SMS permission of the phone, which TelephonyControl needs for the alarm SMS; asked for the
	/// same way as the phone permission (Xamarin.Essentials).
	/// </summary>
	public class PermissionSMSSend : IPermissionSMSSend
	{
		public PermissionSMSSend() { }

		public Task<PermissionStatus> CheckStatusAsync() => Permissions.CheckStatusAsync<Permissions.Sms>();

		public Task<PermissionStatus> RequestAsync() => Permissions.RequestAsync<Permissions.Sms>();
	}
}
