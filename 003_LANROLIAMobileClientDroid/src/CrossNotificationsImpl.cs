/*
 * Shows and cancels the Android notifications for an incoming alarm and for an outdated app
 * version. ShowDeviceDependent first ensures a channel exists for the currently selected alarm
 * sound. It then builds an insistent alarm notification whose tap reopens MainActivity with the
 * serialized payload, and posts it under a fixed id. The static flag blocks further alarms until
 * Remove cancels that id. The channel id in use is also static, so channel state is shared by all
 * instances in the process.
 */
using LANROLIA.MobileClient.ConfigurationManager;
using LANROLIA.MobileClient.Helpers;
using LANROLIA.MobileClient.Resources;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using AndroidX.Core.App;
using Java.Lang;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Globalization;
using AppResource = LANROLIA.MobileClient.Resource;

namespace LANROLIA.MobileClient.Droid
{
	public class CrossNotificationsImpl : AppControl.ICrossNotifications
	{
		/// <summary>
		/// Intent extra key under which the serialized alarm payload reaches MainActivity, both
		/// from the notification tap and from the messaging service.
		/// </summary>
		public const string AlarmMessageIdent = "AlarmMessageIdent";
		const string c_channelId = "First-Aider";
		const string c_channelIdAlarm = "FA Alarm";
		/// <summary>
		/// Fixed id, so Remove can cancel the alarm and a repeated post would replace it; the
		/// version notice uses id 2.
		/// </summary>
		const int c_alarmMessageId = 100;
		/// <summary>
		/// Set from posting an alarm until Remove; while it is set, new alarms are dropped instead
		/// of shown.
		/// </summary>
		static bool _notificationDisplayed = false;
		/// <summary>
		/// The id of the alarm channel made in this process; it names the channel's sound.
		/// </summary>
		static string _channelIdAlarm = c_channelIdAlarm;

		public CrossNotificationsImpl() { }

		public void Show(ConfigurationManager.ConfigurationManager.EAlarmType alarmType)
		{
			return;
		}

		public static void ShowDeviceDependent(AppControl.FirstAiderPayload payload, byte[] payloadBinary)
		{
			if (_notificationDisplayed) return;

			CreateNotificationChannel();
			var alarmType = ModelHelpers.GetClientAlarmType(payload.Type);
			var alarmTypeConverter = new AlarmType2TextConverter();
			// Direct messages are labelled as first-responder alarms, and other alarms get the
			// converted alarm-type text. The format receives the type text, the distance and the
			// address, in that order.
			var text = string.Format(
					AppResources.NotificationMessage_Alarm_Text,
					payload.IsDirectMessage ? AppResources.AlarmType_FirstResponder : (string)alarmTypeConverter.Convert(alarmType, typeof(string), null, CultureInfo.CurrentCulture),
					payload.SiteDistance,
					payload.SiteAddress
				);
			// Uses the channel CreateNotificationChannel just ensured; before API 26 the channel
			// id is ignored, and the sound and vibration set here apply instead.
			var builder = new NotificationCompat.Builder(Application.Context, _channelIdAlarm)
				.SetContentTitle(AppResources.NotificationMessage_Alarm_Title)
				.SetContentText(text)
				.SetAutoCancel(true)
				.SetOngoing(true)
				.SetDefaults((int)NotificationDefaults.Sound | (int)NotificationDefaults.Vibrate)
				.SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Alarm))
				.SetCategory(NotificationCompat.CategoryAlarm)
				.SetStyle(new NotificationCompat.BigTextStyle().BigText(text))
				.SetColor(Color.Rgb(218, 37, 28));
			builder.SetSmallIcon(AppResource.Drawable.sysicon);
			builder.SetLargeIcon(
				BitmapFactory.DecodeResource(Application.Context.Resources, AppResource.Drawable.sysicon)
			);

			var notificationManager = NotificationManager.FromContext(Application.Context);
			var intent = new Intent(Application.Context, typeof(MainActivity));
			intent.SetFlags(ActivityFlags.NewTask);
			intent.PutExtra(AlarmMessageIdent, payloadBinary);

			var stackBuilder = Android.App.TaskStackBuilder.Create(Application.Context);
			stackBuilder.AddNextIntent(intent);
			// UpdateCurrent with request code 0 replaces the extras of an existing pending intent,
			// so a tap carries the latest payload.
			var pendingIntent = stackBuilder.GetPendingIntent(0, Android.App.PendingIntentFlags.UpdateCurrent);
			builder.SetContentIntent(pendingIntent);

			var notification = builder.Build();
			// Insistent makes the sound repeat until the notification is cancelled or the
			// notification shade is opened.
			notification.Flags |= NotificationFlags.Insistent;

			notificationManager.Notify(c_alarmMessageId, notification);
			_notificationDisplayed = true;
		}

		public void ShowCurrentVersionOutOfDate(Version currentVersion, Version minVersion)
		{
			var builder = new NotificationCompat.Builder(Application.Context, c_channelId)
				.SetContentTitle(AppResources.NotificationMessage_MinVersion_Title)
				.SetContentText(AppResources.NotificationMessage_MinVersion_Text)
				.SetAutoCancel(true)
				.SetOngoing(false)
				.SetColor(Color.Rgb(255, 255, 6));
			builder.SetSmallIcon(AppResource.Drawable.sysicon);
			builder.SetLargeIcon(
				BitmapFactory.DecodeResource(Application.Context.Resources, AppResource.Drawable.sysicon)
			);

			var notificationManager = NotificationManager.FromContext(Application.Context);
			// Notification channels exist only from API 26 on; creating an existing one changes nothing.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
				notificationManager.CreateNotificationChannel(new NotificationChannel(c_channelId, new Java.Lang.String(c_channelId), NotificationImportance.Default));
			notificationManager.Notify(2, builder.Build());
		}

		public void Remove()
		{
			// Only the alarm posted by ShowDeviceDependent is cancelled; the version notice stays.
			if (!_notificationDisplayed) return;

			var notificationManager = NotificationManager.FromContext(Application.Context);
			notificationManager.Cancel(c_alarmMessageId);
			_notificationDisplayed = false;
		}

		public Task<bool> AskTrackingAuthorization()
		{
			return Task.FromResult(true);
		}

		private static void CreateNotificationChannel()
		{
			if (Build.VERSION.SdkInt < BuildVersionCodes.O) return;

			var configurationManager = ConfigurationManager.ConfigurationManager.Instance;
			// The channel sound is the alarm sound selected now. A channel's sound cannot be changed
			// once it is created, and a deleted channel created again with the same id gets its old
			// settings back, so each sound has a channel id of its own.
			var filename = configurationManager.AvailableAlarmSounds[configurationManager.SelectedAlarmSoundIdx].Item2;
			var channelId = c_channelIdAlarm + " " + filename;
			// While the selection is unchanged, nothing is recreated. For example, sound x gives
			// the id "FA Alarm x", and a later call with the same sound returns here.
			if (channelId == _channelIdAlarm) return;

			var name = new Java.Lang.String(c_channelIdAlarm);
			// Timings in milliseconds that alternate wait and vibrate, starting with a 100 ms
			// wait.
			var vibrationPattern = new long[] { 100, 100, 100, 500, 500, 500, 100, 100, 100 };
			var att = new AudioAttributes.Builder().SetContentType(AudioContentType.Sonification).SetUsage(AudioUsageKind.Alarm).SetFlags(AudioFlags.AudibilityEnforced).Build();

			var channel = new NotificationChannel(channelId, name, NotificationImportance.Max)
			{
				Description = "Dispo App delayed service"
			};

			// The resource id of the chosen file forms the android.resource URI used as the
			// channel sound.
			var resourceId = (int)typeof(MobileClient.Resource.Raw).GetField(filename).GetValue(null);
			var uri = Android.Net.Uri.Parse($"{ContentResolver.SchemeAndroidResource}://{Android.App.Application.Context.PackageName}/{resourceId}");

			channel.EnableLights(true);
			channel.LightColor = (int)Color.Red;
			channel.SetSound(uri, att);
			channel.EnableVibration(true);
			channel.SetVibrationPattern(vibrationPattern);
			channel.LockscreenVisibility = NotificationVisibility.Public;
			var notificationManager = NotificationManager.FromContext(Application.Context);
			// The channel of the sound used before goes, so one alarm channel is listed.
			notificationManager.DeleteNotificationChannel(_channelIdAlarm);
			notificationManager.CreateNotificationChannel(channel);
			_channelIdAlarm = channelId;
		}
	}
}
