/*
 * Receives Firebase push messages and turns those meant for an available first aider into an
 * alarm. Stored minimum settings are checked in order: logged in last time, active, willing to
 * help, and no pending alarm. The first check that fails discards the message. A passing message
 * becomes a payload that the shared manager may still reject. An accepted payload is serialized
 * and handed straight to MainActivity as an intent extra when the app is in the foreground, and
 * shown as an alarm notification otherwise. Token refreshes are forwarded to the server
 * communication layer.
 */
using LANROLIA.MobileClient.AppControl;
using LANROLIA.MobileClient.Helpers;
using LANROLIA.MobileClient.ServerCommunication;
using LANROLIA.MobileClient.Views;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Util;
using Firebase.Iid;
using Firebase.Messaging;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LANROLIA.MobileClient.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
	public class FirstAiderMessagingService : FirebaseMessagingService
	{
		const string c_tag = "FirstAiderMessagingService";

		public override void OnNewToken(string token)
		{
			base.OnNewToken(token);
			Log.Info(c_tag, "Refreshed token");
			// Runs the server update on another thread so the callback returns at once.
			Task.Factory.StartNew(() => ServerCommunicationManager.Instance.NotificationTokenChanged());
		}

		// Although the method is async void, the try block surrounds the await, so failures after
		// it are still caught below.
		public override async void OnMessageReceived(RemoteMessage msg)
		{
			try
			{
				App.InitCrashHandling();
				Log.Info(c_tag, "Received message from server->parse it");

				// The checks below use these stored settings, not ConfigurationManager.Instance.
				var mins = ConfigurationManager.ConfigurationManager.LoadMinimumSettings();

				if (!mins.LastTimeUserWasLoggedIn)
				{
					var message = "Received message but user was not logged in last time -> discard message";
					LogMessage(message);
					Log.Info(c_tag, message);
					return;
				}

				if (!mins.IsUserActive)
				{
					var message = "Received message but user is not active -> discard message";
					LogMessage(message);
					Log.Info(c_tag, message);
					return;
				}

				if (!mins.DoHelpAsFirstAider)
				{
					var message = "Received message but user does not want to act as first aider -> discard message";
					LogMessage(message);
					Log.Info(c_tag, message);
					return;
				}

				if (mins.FirstAiderState != ConfigurationManager.ConfigurationManager.EFirstAiderState.None)
				{
					var message = "Received message but first aider is dealing with a pending alarm-> discard message";
					LogMessage(message);
					Log.Info(c_tag, message);
					return;
				}

				var payload = GetPayloadFromMessage(msg);

				var ok = await AppControl.FirstAiderManager.ShouldHandleAlarmPayload(payload);
				if (!ok)
				{
					var message = "Received message parsed successfully but should not handle this alarm";
					LogMessage(message);
					Log.Info(c_tag, message);
					return;
				}

				byte[] binData = ModelHelpers.SerializableObjectToByteArray(payload);

				var forwardMessage = "Received message parsed successfully->pass it to the application as intent extra data";
				LogMessage(forwardMessage);
				Log.Info(c_tag, forwardMessage);

				// In the foreground the activity is started directly with the payload, and no
				// notification is posted.
				if (ConfigurationManager.ConfigurationManager.Instance.ApplicationIsInForeground)
				{
					var context = Application.Context;
					var intent = new Intent(context, typeof(MainActivity));
					intent.AddCategory(Intent.CategoryLauncher);
					intent.SetAction(Intent.ActionMain);
					intent.AddFlags(ActivityFlags.NewTask);
					intent.PutExtra(CrossNotificationsImpl.AlarmMessageIdent, binData);
					context.StartActivity(intent);
				}
				else
				{
					CrossNotificationsImpl.ShowDeviceDependent(payload, binData);
				}

			} catch (System.Exception e)
            {
				Log.Info(c_tag, "Exception during message retrieval: " + e);
				// After a failure, the base class handling runs with the original message.
				base.OnMessageReceived(msg);
			}
		}

		private void LogMessage(string message)
		{
		}

		// Copies the message data into a dictionary; an entry that fails to add is logged and
		// skipped. The payload is returned even when ModelHelpers.FromMessage reports failure, so
		// it may be only partly filled.
		private AppControl.FirstAiderPayload GetPayloadFromMessage(RemoteMessage msg)
		{
			var data = msg.Data;
			var properties = new Dictionary<string, string>();
			foreach (var item in data)
			{
				try
				{
					properties.Add(item.Key, item.Value);
					Log.Debug(c_tag, $"Received message property: Key={item.Key} value={item.Value}");
				}
				catch (System.Exception e)
				{
					Log.Debug(c_tag, $"Exception during parsing properties: {e}");
				}
			}

			var payload = new AppControl.FirstAiderPayload();
			if (!ModelHelpers.FromMessage(payload, properties))
			{
				Log.Error(c_tag, "Received message could not being parsed->discard the message");
				return payload;
			}

			return payload;
		}
	}
}
