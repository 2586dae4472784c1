using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using LANROLIA.MobileClient.AppControl;
using LANROLIA.MobileClient.Helpers;
using LANROLIA.MobileClient.ServerCommunication;
using LANROLIA.MobileClient.TelephonyManagement;
using LANROLIA.MobileClient.Views;
using Plugin.CurrentActivity;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

// LinkLabel's RoutingEffect asks for "Xamarin.UnderlineEffect".
[assembly: ResolutionGroupName("Xamarin")]
[assembly: ExportEffect(typeof(MasterDetails.Droid.Helpers.UnderlineEffect), "UnderlineEffect")]

namespace LANROLIA.MobileClient.Droid
{
	/// <summary>
	/// The app's only Forms activity. SingleTop: an alarm intent sent while it is on top (foreground alarm,
	/// tapped notification) arrives in OnNewIntent instead of starting a second app.
	/// </summary>
	[Activity(Label = "First Aider", Icon = "@drawable/sysicon", Theme = "@style/MainTheme", LaunchMode = LaunchMode.SingleTop,
		ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.SmallestScreenSize)]
	public class MainActivity : FormsAppCompatActivity
	{
		/// <summary>
		/// One switch for the process: App keeps it and AppControl sets it from the debug-messages setting.
		/// </summary>
		private static readonly LoggingLevelSwitch s_levelSwitch = new LoggingLevelSwitch(LogEventLevel.Information);
		private static readonly object s_setupLock = new object();
		private static bool s_platformServicesRegistered;

		private ILogger ClassLog => Log.ForContext<MainActivity>();

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetupLogging();
			ClassLog.Information("Creating main activity");

			CrossCurrentActivity.Current.Init(this, savedInstanceState);
			UserDialogs.Init(this);
			Forms.Init(this, savedInstanceState);
			RegisterPlatformServices();

			LoadApplication(new App(s_levelSwitch));
			// Asked before the app starts up (OnStart), where TelephonyControl starts only with both granted.
			RequestPhonePermissions();

			// First run 20 s from now; the receiver re-arms itself after each run.
			PeriodicUpdateReceiver.StartService(this);

			HandleAlarmIntent(Intent);
		}

		protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);
			HandleAlarmIntent(intent);
		}

		protected override void OnResume()
		{
			base.OnResume();
			ConfigurationManager.ConfigurationManager.Instance.ApplicationIsInForeground = true;
		}

		protected override void OnPause()
		{
			ConfigurationManager.ConfigurationManager.Instance.ApplicationIsInForeground = false;
			base.OnPause();
		}

		/// <summary>
		/// The runtime permissions for calling the emergency number and sending the alarm SMS.
		/// </summary>
		private async void RequestPhonePermissions()
		{
			try
			{
				var granted = await TelephonyControl.Instance.EnsurePermissions();
				ClassLog.Information("Phone and SMS permissions granted: {Granted}", granted);
			}
			catch (Exception e)
			{
				ClassLog.Error(e, "Exception while asking for the phone permissions");
			}
		}

		private static void SetupLogging()
		{
			lock (s_setupLock)
			{
				if (Log.Logger is Logger)
				{
					// Set up by an earlier instance of this activity.
					return;
				}
				Log.Logger = new LoggerConfiguration()
					.MinimumLevel.ControlledBy(s_levelSwitch)
					.WriteTo.Sink(new LogcatSink())
					.CreateLogger();
			}
		}

		/// <summary>
		/// The Android implementations of the app's platform interfaces, which the shared code gets from
		/// the DependencyService.
		/// </summary>
		private static void RegisterPlatformServices()
		{
			lock (s_setupLock)
			{
				if (s_platformServicesRegistered)
				{
					return;
				}
				DependencyService.Register<ITelephonyControlImpl, TelephonyControlImpl>();
				DependencyService.Register<INotificationService, NotificationService>();
				DependencyService.Register<IAppControlImpl, AppControlImpl>();
				DependencyService.Register<ICrossNotifications, CrossNotificationsImpl>();
				DependencyService.Register<IAudioPlayerControlDeviceSpecific, AudioPlayerControlDroid>();
				DependencyService.Register<IPermissionSMSSend, PermissionSMSSend>();
				s_platformServicesRegistered = true;
			}
		}

		/// <summary>
		/// An alarm accepted by FirstAiderMessagingService comes as the serialized FirstAiderPayload in the
		/// intent extra; it is handed to the first aider's alarm handling once, then removed from the intent.
		/// </summary>
		private void HandleAlarmIntent(Intent intent)
		{
			var payloadBinary = intent?.GetByteArrayExtra(CrossNotificationsImpl.AlarmMessageIdent);
			if (payloadBinary == null)
			{
				return;
			}
			intent.RemoveExtra(CrossNotificationsImpl.AlarmMessageIdent);

			try
			{
				var payload = ModelHelpers.ByteArrayToObject<FirstAiderPayload>(payloadBinary);
				if (payload == null)
				{
					ClassLog.Error("Alarm intent without a readable payload -> ignored");
					return;
				}
				ClassLog.Information("Alarm {Id} received through intent", payload.Id);
				if (!AppControl.AppControl.Instance.FirstAiderControl.OnAskForHelpForSite(payload))
				{
					ClassLog.Information("Alarm {Id} not taken (an alarm is active or it is no alarm type)", payload.Id);
				}
			}
			catch (Exception e)
			{
				ClassLog.Error(e, "Exception while handling the alarm intent");
			}
		}
	}
}
