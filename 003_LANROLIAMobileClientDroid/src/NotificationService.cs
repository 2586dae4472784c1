/*
 * Gives shared code the device's current Firebase push token.
 */
using LANROLIA.MobileClient.ServerCommunication;
using Firebase.Iid;

namespace LANROLIA.MobileClient.Droid
{
	public class NotificationService : INotificationService
	{
		public NotificationService() { }
		public string Token => FirebaseInstanceId.Instance.Token;
	}
}
