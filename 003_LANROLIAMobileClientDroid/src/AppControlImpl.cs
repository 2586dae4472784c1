/*
 * Implements the shared app-control interface on Android: bringing MainActivity forward, creating
 * wake locks, opening packaged assets, checking and requesting exemption from battery
 * optimization, and reporting package version data. Most methods work from the process-wide
 * Application.Context. EnsurePermissions starts the settings request from the current activity,
 * and the configuration singleton's foreground flag decides when BringMainActivityToFront stops
 * retrying.
 */
using LANROLIA.MobileClient.ConfigurationManager;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using AndroidX.Core.Content.PM;
using Java.IO;
using Plugin.CurrentActivity;
using Serilog;
using System;
using System.IO;
using System.Threading.Tasks;
using Uri = Android.Net.Uri;

namespace LANROLIA.MobileClient.Droid
{
	public class AppControlImpl : AppControl.IAppControlImpl
	{
		public AppControlImpl() { }

		public void BringMainActivityToFront()
		{
			if (ConfigurationManager.ConfigurationManager.Instance.ApplicationIsInForeground) return;

			// Runs off the caller's thread. Each pass starts MainActivity again and waits one
			// second, so there are at most five launches over about five seconds, and the loop
			// ends early once the app is reported in the foreground.
			Task.Factory.StartNew(async () => 
			{
				for (var count = 5; !ConfigurationManager.ConfigurationManager.Instance.ApplicationIsInForeground && count > 0; count--)
				{
					var context = Application.Context;
					var intent = new Intent(context, typeof(MainActivity));
					intent.AddFlags(ActivityFlags.NewTask);
					context.StartActivity(intent);
					await Task.Delay(1000);
				}
			});
		}

		public AppControl.AppControlWakeLock CreateWakeLock() => AppControlWakeLockDroid.Factory();

		public Stream GetAssetStream(string filename) => GetAssetAsStream(filename);
		/// <summary>
		/// Any failure to open the asset, such as an unknown file name, returns null instead of
		/// throwing, so callers must check the result.
		/// </summary>
		public static Stream GetAssetAsStream(string filename)
		{
			try
			{
				return Application.Context.Assets.Open(filename);
			}
			catch (Exception)
			{
				return null;
			}
		}

		public Task<bool> CheckPermissions()
		{
			try
			{
				var context = Application.Context;
				var pkgName = context.PackageName;
				var powerManager = (PowerManager)context.GetSystemService(Context.PowerService);
				return Task.FromResult(powerManager.IsIgnoringBatteryOptimizations(pkgName));
			}
			catch (Exception e)
			{
				Log.Error(e, "CheckPermissions: Exception");
			}
			return Task.FromResult(false);
		}

		public Task<bool> EnsurePermissions()
		{
			try
			{
				var context = Application.Context;
				var pkgName = context.PackageName;
				var powerManager = (PowerManager)context.GetSystemService(Context.PowerService);
				// An existing exemption is success without showing anything; otherwise true only
				// means the system request screen was started, not that the user granted it.
				if (powerManager.IsIgnoringBatteryOptimizations(pkgName)) return Task.FromResult(true);
				var intent = new Intent();
				intent.SetAction(Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations);
				intent.SetData(Android.Net.Uri.Parse("package:" + pkgName));
				var currentActivity = (MainActivity)CrossCurrentActivity.Current.Activity;
				currentActivity.StartActivity(intent);
				return Task.FromResult(true);
			}
			catch (Exception e)
			{
				Log.Error(e, "EnsurePermissions: Exception");
			}
			return Task.FromResult(false);
		}

		public AppControl.ApplicationInfo GetApplicationInfo()
		{
			var info = new AppControl.ApplicationInfo();
			var context = Application.Context;
			var packageManager = context.PackageManager;
			var packageInfo = packageManager.GetPackageInfo(context.PackageName, (PackageInfoFlags)0);
			info.Version = packageInfo.VersionName;
			// The 64-bit version code is cast to int, so only its low 32 bits are kept.
			info.VersionCode = (int)PackageInfoCompat.GetLongVersionCode(packageInfo);
			info.AppURL = "https://firstaider.example";
			info.Company = "Contoso";
			info.CompanyURL = "https://www.contoso.example";
			return info;
		}
	}
}
