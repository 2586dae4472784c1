using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Firebase.Messaging;
using LANROLIA.MobileClient.AppControl;
using LANROLIA.MobileClient.Droid;
using LANROLIA.MobileClient.Generated;
using LANROLIA.MobileClient.ServerCommunication;
using LANROLIA.MobileClient.TelephonyManagement;
using LANROLIA.MobileClient.Views;
using PhoneStandIn;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using Config = LANROLIA.MobileClient.ConfigurationManager.ConfigurationManager;

namespace LANROLIA.Tests.Droid
{
    /// <summary>
    /// The Android head on the phone stand-in: the start from the launcher, alarms pushed to
    /// FirstAiderMessagingService, the out-of-date notice and the periodic update.
    /// </summary>
    [Collection("Server")]
    public class PhoneTests : IDisposable
    {
        private const double c_siteLatitude = 47.0502;
        private const double c_siteLongitude = 8.3093;
        private const string c_password = "Droid-Pass1";

        private readonly ServerFixture m_server;
        private readonly AndroidPhone m_phone;
        private readonly IPlatformServices m_headlessPlatform;

        public PhoneTests(ServerFixture server)
        {
            m_server = server;
            Forms.Init();
            m_headlessPlatform = Device.PlatformServices;
            PhoneState.Reset();
            m_phone = AndroidPhone.Boot(typeof(MainActivity).Assembly);
            m_phone.CloseApp();

            // Each test logs in itself, if at all: a login an earlier test left ends.
            ServerCommunicationManager.Instance.Logout();
            var config = Config.Instance;
            config.ServerBaseAddress = server.BaseAddress;
            config.SetupWizardCompleted = true;
            config.FirstAiderState = Config.EFirstAiderState.None;
        }

        public void Dispose()
        {
            if (Config.Instance.FirstAiderState == Config.EFirstAiderState.OfferingHelp)
            {
                // The alarm rings until answered: decline it, as the user would.
                m_phone.MainLooper.Invoke(() => AppControl.Instance.DeclineHelp());
            }
            m_phone.CloseApp();
            // The other tests run the headless platform as it is (main-thread work on the calling thread).
            Device.PlatformServices = m_headlessPlatform;
        }

        [Fact]
        public void LauncherStartsSplashThenMainActivityShowingTheAppsFirstPage()
        {
            m_phone.LaunchApp();

            // The splash has no history: only MainActivity stays.
            Assert.IsType<MainActivity>(Assert.Single(m_phone.Activities));
            Assert.True(WaitFor(() => PhoneScreen.VisiblePage is DetailPageCallHelp));
            Assert.True(Config.Instance.ApplicationIsInForeground);
            Assert.Contains(m_phone.Alarms.Alarms, a => a.Target == nameof(PeriodicUpdateReceiver));
        }

        [Fact]
        public void StartAsksForTheDeniedPhonePermissionAlthoughSmsIsGranted()
        {
            PhoneState.SetPermission("Phone", Xamarin.Essentials.PermissionStatus.Denied);
            PhoneState.SetPermission("Sms", Xamarin.Essentials.PermissionStatus.Granted);

            m_phone.LaunchApp();

            Assert.True(WaitFor(() => PhoneState.GetPermission("Phone") == Xamarin.Essentials.PermissionStatus.Granted));
        }

        [Fact]
        public void AlarmPushedToAFirstAiderOnDutyShowsTheAskPage()
        {
            StartAsFirstAider(onDuty: true);

            m_phone.DeliverPush(AlarmMessage()).Wait();

            Assert.True(WaitFor(() => PhoneScreen.TopPage is AskForHelpPage));
            Assert.Equal(Config.EFirstAiderState.OfferingHelp, Config.Instance.FirstAiderState);
            Assert.Equal(4711, Config.Instance.PendingAlarmID);
        }

        [Fact]
        public void AlarmPushedToAFirstAiderOffDutyIsDropped()
        {
            StartAsFirstAider(onDuty: false);
            var logged = Android.Util.Log.Tail(int.MaxValue).Count;

            m_phone.DeliverPush(AlarmMessage()).Wait();

            Assert.Contains(Android.Util.Log.Tail(int.MaxValue).Skip(logged), l => l.EndsWith("FirstAiderMessagingService: Received message but user does not want to act as first aider -> discard message"));
            Assert.False(WaitFor(() => PhoneScreen.TopPage is AskForHelpPage, TimeSpan.FromSeconds(3)));
            Assert.Equal(Config.EFirstAiderState.None, Config.Instance.FirstAiderState);
        }

        [Fact]
        public void AlarmPushedInTheBackgroundRingsWithTheAlarmSoundSelectedLast()
        {
            StartAsFirstAider(onDuty: true);
            m_phone.PressHome();
            Assert.True(WaitFor(() => !Config.Instance.ApplicationIsInForeground));

            foreach (var sound in new[] { 1, 2 })
            {
                Config.Instance.SelectedAlarmSoundIdx = sound;
                m_phone.DeliverPush(AlarmMessage()).Wait();

                var expected = $"raw/{Config.Instance.AvailableAlarmSounds[sound].Item2} for notification 100, repeating";
                Assert.True(WaitFor(() => PhoneState.Requests.Any(r => r.Kind == PhoneRequest.Sound && r.Detail == expected)));
                m_phone.MainLooper.Invoke(() => CrossNotifications.Notification().Remove());
            }
        }

        [Fact]
        public async Task LoggingInToABackendThatWantsANewerVersionPostsTheOutOfDateNotice()
        {
            using var server = new ServerFixture("--MinimumClientVersion", "9.0.0");
            await server.RegisterConfirmedUserAsync("droid.outdated@example.org", c_password, "DroidOutdated");
            StartAsFirstAider(onDuty: false);
            Config.Instance.ServerBaseAddress = server.BaseAddress;

            await LogIn("droid.outdated@example.org");

            Assert.True(WaitFor(() => m_phone.Notifications.Posted.Any(n => n.Key == 2 && n.Value.Title == "Update needed")));
        }

        [Fact]
        public async Task ThePeriodicUpdateLeavesTheAlarmRegionAbroadUnlessHelpingAbroad()
        {
            await m_server.RegisterConfirmedUserAsync("droid.abroad@example.org", c_password, "DroidAbroad", "DE");
            var regions = new AlarmRegionSubscriptionsProxyService(await m_server.LoginClientAsync("droid.abroad@example.org", c_password));
            var config = StartForPeriodicUpdates();
            PhoneState.SetGpsPosition(48.137, 11.575);
            await LogIn("droid.abroad@example.org");
            Assert.Equal("DE", await AlarmRegionsAfterPeriodicUpdate(regions, "DE"));

            PhoneState.SetGpsPosition(c_siteLatitude, c_siteLongitude);
            Assert.Equal("", await AlarmRegionsAfterPeriodicUpdate(regions, ""));
            Assert.Equal("", config.CurrentRegisteredAlarmISOCountryCode);

            // Logged out, the app leaves the region to the periodic update (logged in, it would
            // subscribe to the phone network's region itself at once).
            ServerCommunicationManager.Instance.Logout();
            config.DoHelpAbroad = true;
            Assert.Equal("CH", await AlarmRegionsAfterPeriodicUpdate(regions, "CH"));
            Assert.Equal("CH", config.CurrentRegisteredAlarmISOCountryCode);
        }

        [Fact]
        public void ThePeriodicUpdateSchedulesItsNextRunAfterARunThatFailed()
        {
            var config = StartForPeriodicUpdates();
            config.CurrentRegisteredAlarmISOCountryCode = string.Empty;
            // Without a home country the run fails when it compares it with the country it is in.
            var homeCountry = config.UserInfo.TwoCharISOCodeHomeCountry;
            config.UserInfo.TwoCharISOCodeHomeCountry = null;
            config.UserInfo.Persist();

            var logged = RunPeriodicUpdate();

            Assert.Contains(m_phone.Alarms.Alarms, a => a.Target == nameof(PeriodicUpdateReceiver));
            Assert.Contains(logged, l => l.Contains("PeriodicUpdateReceiver: Exception occurred"));
            config.UserInfo.TwoCharISOCodeHomeCountry = homeCountry;
            config.UserInfo.Persist();
        }

        private async Task LogIn(string email)
        {
            var userInfo = Config.Instance.UserInfo;
            userInfo.EMail = email;
            userInfo.Password = c_password;
            userInfo.IsValid = true;
            Assert.True(WaitFor(() => TelephonyControl.Instance.NetworkState.HasDataConnection));
            Assert.True(await ServerCommunicationManager.Instance.LoginAndUpdateUserInfo());
        }

        /// <summary>
        /// Fires the periodic update the app scheduled and waits until that run has ended: its last
        /// line tells that it scheduled the next run. Returns the lines logged meanwhile.
        /// </summary>
        private IReadOnlyList<string> RunPeriodicUpdate()
        {
            Assert.True(WaitFor(() => m_phone.Alarms.Alarms.Any(a => a.Target == nameof(PeriodicUpdateReceiver))));
            var before = Android.Util.Log.Tail(int.MaxValue).Count;
            m_phone.FireAlarms(true);
            IReadOnlyList<string> logged = null;
            Assert.True(WaitFor(() => (logged = Android.Util.Log.Tail(int.MaxValue).Skip(before).ToList())
                .Any(l => l.Contains("PeriodicUpdateReceiver: Scheduled next update"))));
            return logged;
        }

        /// <summary>
        /// Runs the periodic update and returns the user's alarm regions on the backend once they are
        /// as expected, or after 5 s (an unsubscription is sent without waiting for it).
        /// </summary>
        private async Task<string> AlarmRegionsAfterPeriodicUpdate(AlarmRegionSubscriptionsProxyService regionsOnServer, string expected)
        {
            RunPeriodicUpdate();
            var regions = "";
            for (var deadline = DateTime.UtcNow.AddSeconds(5); DateTime.UtcNow < deadline; await Task.Delay(100))
            {
                regions = string.Join(",", (await regionsOnServer.Get()).Select(r => r.AlarmRegion));
                if (regions == expected) break;
            }
            return regions;
        }

        private void StartAsFirstAider(bool onDuty)
        {
            var config = Config.Instance;
            config.LastTimeUserWasLoggedIn = true;
            config.LoginAtStartup = false;
            config.SetInactivity(0);
            config.DoHelpAsFirstAider = onDuty;
            // The app asks for it once per process: granted before, as the user did.
            PhoneState.SetPermission("LocationWhenInUse", Xamarin.Essentials.PermissionStatus.Granted);
            PhoneState.SetGpsPosition(c_siteLatitude + 0.002, c_siteLongitude);
            m_phone.LaunchApp();
            Assert.True(WaitFor(() => PhoneScreen.VisiblePage is DetailPageCallHelp));
        }

        /// <summary>
        /// Starts the app as a first aider on duty whose periodic updates log in by themselves and
        /// help at home only. Nobody logged in last time: with login at startup on, the app would log
        /// in the account stored last by itself when it gets its push token, which may come after the
        /// start, so the user info stays the test's.
        /// </summary>
        private Config StartForPeriodicUpdates()
        {
            StartAsFirstAider(onDuty: true);
            var config = Config.Instance;
            config.LastTimeUserWasLoggedIn = false;
            config.LoginAtStartup = true;
            config.DoHelpAbroad = false;
            return config;
        }

        /// <summary>A real (no test) emergency 220 m away, within the 1000 m the server asks for.</summary>
        private static RemoteMessage AlarmMessage()
        {
            return new RemoteMessage(new Dictionary<string, string>
            {
                ["Id"] = "4711",
                ["Type"] = "3",
                ["IsTestAlarm"] = "False",
                ["IsDirectMessage"] = "False",
                ["Latitude"] = c_siteLatitude.ToString(System.Globalization.CultureInfo.InvariantCulture),
                ["Longitude"] = c_siteLongitude.ToString(System.Globalization.CultureInfo.InvariantCulture),
                ["MaxSiteDistance"] = "1000",
                ["SiteAddress"] = "Kapellplatz 1, 6004 Luzern",
            });
        }

        /// <summary>Waits (the app works on the phone's main thread and in the background) until the condition holds.</summary>
        private bool WaitFor(Func<bool> condition, TimeSpan? timeout = null)
        {
            var deadline = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(15));
            while (DateTime.UtcNow < deadline)
            {
                if (m_phone.MainLooper.Invoke(condition)) return true;
                Thread.Sleep(100);
            }
            return false;
        }
    }
}
