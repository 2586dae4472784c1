/*
 * Keeps a self-rescheduling alarm loop that keeps a saved alarm registration in step with the
 * device's current country. Boot completion or StartService brings the first broadcast about 20
 * seconds later. Each OnReceive run holds a partial wake lock on a background task, loads the
 * minimum settings, checks inactivity and, when registration is needed, compares the current
 * country code with the registered one before saving the settings. Every run ends by scheduling
 * the next broadcast, and StopService cancels that same pending intent.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using static LANROLIA.MobileClient.ConfigurationManager.ConfigurationManager;
using static LANROLIA.MobileClient.ServerCommunication.ServerCommunicationManager;
using static LANROLIA.MobileClient.TelephonyManagement.TelephonyControl;
using CountryInfo = LANROLIA.Common.Framework.CountryDB.CountryInfo;

namespace LANROLIA.MobileClient.Droid {
  [BroadcastReceiver, IntentFilter(new[] { Intent.ActionBootCompleted }, Categories = new[] { Intent.CategoryDefault })]
  public class PeriodicUpdateReceiver : BroadcastReceiver {
    private const string c_tag = "PeriodicUpdateReceiver";
    // Delays are milliseconds added to elapsed realtime: 20 seconds after start, 10 minutes while
    // the user is active, 60 minutes while inactive.
    private const int c_startupCheckDelay = 20 * 1000;
    private const int c_activeCheckDelay = 10 * 60 * 1000;
    private const int c_inactiveCheckDelay = 60 * 60 * 1000;

    public static void StartService(Context context) {
      var alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);
      var alarmIntent = new Intent(context, typeof(PeriodicUpdateReceiver));
      // Request code 0 with the same receiver intent makes this pending intent match the ones
      // built in StopService and OnReceive, so a new alarm replaces the pending one and Cancel
      // finds it.
      PendingIntent pi = PendingIntent.GetBroadcast(context, 0, alarmIntent, 0);
      alarmManager.Set(AlarmType.ElapsedRealtimeWakeup, SystemClock.ElapsedRealtime() + c_startupCheckDelay, pi);
    }

    public static void StopService(Context context) {
      var alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);
      var alarmIntent = new Intent(context, typeof(PeriodicUpdateReceiver));
      PendingIntent pi = PendingIntent.GetBroadcast(context, 0, alarmIntent, 0);
      alarmManager.Cancel(pi);
    }

    public override void OnReceive(Context context, Intent intent) {
      Log.Info(c_tag, "Update request received");

#pragma warning disable 4014
      // The work runs on a started task that is not awaited, so OnReceive returns at once while
      // the wake lock keeps the CPU running.
      Task.Factory.StartNew(async () => {
        Log.Debug(c_tag, "Locking power manager");
        var powerManager = (PowerManager)context.GetSystemService(Context.PowerService);
        PowerManager.WakeLock wakeLock = powerManager.NewWakeLock(WakeLockFlags.Partial, c_tag);
        wakeLock.Acquire();
        // Declared outside the try so the finally block can choose the next delay even when
        // loading threw and it is still null.
        MinimumSettings settings = null;
        try {
          Log.Debug(c_tag, "Loading minimum settings");
          settings = LoadMinimumSettings();
          Log.Debug(c_tag, "Checking inactivity");
          CheckInactivity(settings);

          // The country lookup and any registration change happen only when the settings call for
          // one; settings are saved either way.
          if (IsAlarmRegistrationNeeded(settings)) {
            Log.Debug(c_tag, "Update ISO country code");
            CountryInfo country = await TelephonyControlImpl.StateListener.GetCurrentCountryInfo();
            string isoCountryCode = country.IsoCode;
            Log.Debug(c_tag, "Handle possible ISO country code change for country=" + isoCountryCode);
            HandlePossibleISOCountryCodeChange(isoCountryCode, settings);
          }
          Log.Info(c_tag, "Saving minimum settings");
          SaveMinimumSettings(settings);
        } catch (Exception ex) {
          Log.Wtf(c_tag, "Exception occurred: " + ex);
        } finally {
          // kick off again in X minutes 
          long now = SystemClock.ElapsedRealtime();
          Intent alarmIntent = new Intent(Android.App.Application.Context, typeof(PeriodicUpdateReceiver));
          var pi = PendingIntent.GetBroadcast(Android.App.Application.Context, 0, alarmIntent, 0);
          var alarmManager = (AlarmManager)Android.App.Application.Context.GetSystemService(Android.App.Application.AlarmService);
          // The next run is one alarm scheduled at the end of each run, a failed run included;
          // settings that could not be loaded count as an active user, their default.
          long newTime = now + (settings == null || settings.IsUserActive ? c_activeCheckDelay : c_inactiveCheckDelay);
          alarmManager.Set(AlarmType.ElapsedRealtimeWakeup, newTime, pi);
          Log.Info(c_tag, "Scheduled next update: Current=" + now + ", new=" + newTime);
          // Released only after the next alarm is set, so the device cannot sleep between
          // finishing the work and scheduling the next run.
          wakeLock.Release();
        }
      });
#pragma warning restore 4014
    }

    // RegionPostfix is appended before any comparison, so the stored registered code carries it
    // too. An unchanged code does nothing.
    private void HandlePossibleISOCountryCodeChange(string countryCode, MinimumSettings settings) {
      countryCode += RegionPostfix;
      if (countryCode == settings.CurrentRegisteredAlarmISOCountryCode) {
        Log.Info(c_tag, "Iso country code still is '" + countryCode + "'. Nothing changed->Have a sleep again");
        return;
      }
      // With help abroad off, a country other than the home one, which is uppercased with
      // invariant culture, unregisters the alarm instead of moving it.
      if (!settings.DoHelpAbroad && countryCode != settings.UserInfo.TwoCharISOCodeHomeCountry.ToUpper(CultureInfo.InvariantCulture)) {
        UnregisterAlarmFromCurrentRegion(settings);
        return;
      }

      RegisterAlarmToNewRegion(settings, countryCode);
      Log.Info(c_tag, "Registered alarm to new region '" + countryCode + "'.");
    }
  }
}
