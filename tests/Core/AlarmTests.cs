/*
 * Drives the app's alarm flows end to end against a running server: calling for help as a
 * logged-out user, offering and declining help as a logged-in first aider, filtering incoming
 * alarms by distance, dropping help for an alarm that has ended, and moving the alarm region
 * subscription. Config, AppControl, ServerCommunicationManager, LocationProvider and
 * TelephonyControl are shared instances, so each test sets the state it needs and puts back
 * whatever would disturb the other tests. The phone's position is set through PhoneState and then
 * read in through LocationProvider. Server-side effects are read back through the alarm's
 * validation key. Work that runs in the background is awaited either through
 * RescueManager.LastOperation or by polling with WaitUntil.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LANROLIA.MobileClient.AppControl;
using LANROLIA.MobileClient.Database;
using LANROLIA.MobileClient.Generated;
using LANROLIA.MobileClient.LocationManagement;
using LANROLIA.MobileClient.ServerCommunication;
using LANROLIA.MobileClient.TelephonyManagement;
using PhoneStandIn;
using Xamarin.Forms;
using Xunit;
using Config = LANROLIA.MobileClient.ConfigurationManager.ConfigurationManager;

namespace LANROLIA.Tests.Core
{
    /// <summary>
    /// The alarm jobs of AppControl, RescueManager and FirstAiderManager against the backend
    /// stand-in. The app's parts are process-wide singletons, as on the phone.
    /// </summary>
    [Collection("Server")]
    public class AlarmTests
    {
        private const double c_siteLatitude = 48.137;
        private const double c_siteLongitude = 11.575;
        private const string c_helperEmail = "core.helper@example.org";
        private const string c_helperPassword = "Helper-Pass1";
        /// <summary>
        /// Static because xUnit creates a new class instance for each test, while the server keeps
        /// the account for the whole run; the helper must be registered only once.
        /// </summary>
        private static bool s_helperRegistered;

        private readonly ServerFixture m_server;
        private readonly Config m_config = Config.Instance;
        private readonly AppControl m_app = AppControl.Instance;

        public AlarmTests(ServerFixture server)
        {
            m_server = server;
            // The notification service is registered only when missing, since the shared
            // DependencyService may already hold it from an earlier test.
            Forms.Init();
            // The core runs here without screens, as in the phone's background receivers; a
            // screen test's app is not left to react to these alarms.
            Application.Current = null;
            if (DependencyService.Get<INotificationService>() == null)
            {
                DependencyService.Register<INotificationService, TestNotificationToken>();
            }
            // The base address has to be set before Startup, so that the communication manager
            // talks to this server.
            m_config.ServerBaseAddress = server.BaseAddress;
            ServerCommunicationManager.Instance.Startup();
            TelephonyControl.Instance.NetworkState.HasDataConnection = true;
            // Test mode would replace the rescue number and mark alarms as tests, so every test
            // starts with it off.
            m_config.TestMode = false;
        }

        [Fact]
        public void RescueNumberIsTheTestNumberThenTheEventsThenTheCountrys()
        {
            // With neither a cellular rescue number nor an event at the position, the number falls
            // back to "112".
            TelephonyControl.Instance.CellularRescueNumber = null;
            LocationProvider.Instance.ActiveEventAtCurrentPosition = null;
            Assert.Equal("112", m_app.RescuePhoneNumber);

            TelephonyControl.Instance.CellularRescueNumber = "911";
            Assert.Equal("911", m_app.RescuePhoneNumber);

            // An active event at the current position takes precedence over the cellular number.
            LocationProvider.Instance.ActiveEventAtCurrentPosition = new DBEventInformationEntry { ID = 1, EventName = "Fair", PhoneNumber = "+49 89 1234" };
            Assert.Equal("+49 89 1234", m_app.RescuePhoneNumber);

            m_config.TestSettings.PhoneNumber = "+49 170 5555";
            // Test mode takes precedence over everything else, so the test settings' number wins.
            m_config.TestMode = true;
            Assert.Equal("+49 170 5555", m_app.RescuePhoneNumber);

            // Restores the shared state so that later tests see no event and no test mode.
            m_config.TestMode = false;
            LocationProvider.Instance.ActiveEventAtCurrentPosition = null;
        }

        [Fact]
        public async Task AHelpRequestCreatesAnAlarmAndEndsIt()
        {
            // Logged out, the app raises the alarm as an unregistered user, and the alarm is later
            // read back with the id and validation key kept in Config.
            ServerCommunicationManager.Instance.Logout();
            await SetPosition(c_siteLatitude, c_siteLongitude);
            PhoneState.SetAddresses(c_siteLatitude, c_siteLongitude, new[] { new Plugin.Geolocator.Abstractions.Address { Thoroughfare = "Marienplatz", Locality = "Muenchen" } });
            var rescue = (RescueManager)m_app.RescueManager;

            m_app.CallRescue(Config.EAlarmType.eEmergency, Config.EFirstAiderState.eWeNeedHelp);
            // CallRescue returns before its server call is done; awaiting LastOperation makes the
            // id and key in Config valid.
            await rescue.LastOperation;
            var alarmId = m_config.RescueAlarmID;
            var key = m_config.RescueAlarmValidationKey;
            var alarm = await ServerCommunicationManager.Instance.AlarmService.GetUnregisteredAlarm(alarmId, key);
            Assert.Equal(AlarmStatus.Active, alarm.Status);
            Assert.Equal(c_siteLatitude, alarm.Position.Latitude, 5);
            Assert.Contains("Marienplatz", alarm.SiteAddress);

            m_app.AlarmFinished();
            await rescue.LastOperation;
            alarm = await ServerCommunicationManager.Instance.AlarmService.GetUnregisteredAlarm(alarmId, key);
            Assert.Equal(AlarmStatus.Finished, alarm.Status);
            // Ending the alarm clears the stored alarm id to 0 and the first-aider state to None.
            Assert.Equal(0, m_config.RescueAlarmID);
            Assert.Equal(Config.EFirstAiderState.None, m_config.FirstAiderState);
        }

        [Fact]
        public async Task AFirstAidersEngagementIsPostedUpdatedAndDeclined()
        {
            var (alarmId, key) = await RaiseAlarmOfSomeoneElse();
            await LoginHelper();
            // 0.003 degrees of latitude is about 0.003 × 111.2 km ≈ 334 m north of the site, well
            // inside the MaxSiteDistance of 2000.
            await SetPosition(c_siteLatitude + 0.003, c_siteLongitude);

            var payload = new FirstAiderPayload { Id = alarmId, Type = AlarmType.Heart, Latitude = c_siteLatitude, Longitude = c_siteLongitude, MaxSiteDistance = 2000 };
            Assert.True(m_app.FirstAiderControl.OnAskForHelpForSite(payload));
            // Accepting the request moves the state to OfferingHelp, which AcceptHelp and
            // DeclineHelp below depend on.
            Assert.Equal(Config.EFirstAiderState.OfferingHelp, m_config.FirstAiderState);

            m_app.AcceptHelp();
            // The engagement is posted in the background, so the server's alarm is polled until
            // one is OnHisWay.
            var engagement = await WaitForEngagement(alarmId, key, e => e.Status == EngagementStatus.OnHisWay);
            Assert.Equal("CoreHelper", engagement.NickName);

            await Task.Delay(200); // the app takes the engagement id from the server's answer
            // Changing the tool flag must send an engagement update; this only reaches the right
            // engagement once its id has arrived.
            m_app.FirstAider.Info.O2Available = true;
            await WaitForEngagement(alarmId, key, e => e.AvailableTools == EngagementTools.O2);

            m_app.DeclineHelp();
            await WaitForEngagement(alarmId, key, e => e.Status == EngagementStatus.Declined);
            Assert.Equal(Config.EFirstAiderState.None, m_config.FirstAiderState);
            // The shared FirstAider info is reset so that later tests do not post oxygen as
            // available.
            m_app.FirstAider.Info.O2Available = false;
        }

        [Fact]
        public async Task ShouldHandleAlarmPayloadRejectsAFarAlarmButNotANearOrTestOne()
        {
            await SetPosition(c_siteLatitude, c_siteLongitude);
            // Only latitude and the test flag vary; the site's longitude and MaxSiteDistance of
            // 1000 stay fixed.
            FirstAiderPayload Payload(double latitude, bool test) => new FirstAiderPayload
            {
                Type = AlarmType.Traffic, Latitude = latitude, Longitude = c_siteLongitude, MaxSiteDistance = 1000, IsTestAlarm = test,
            };

            var near = Payload(c_siteLatitude + 0.005, false);
            // 0.005 degrees of latitude is about 556 m, inside the 1000 limit; the call also
            // writes the distance into the payload.
            Assert.True(await FirstAiderManager.ShouldHandleAlarmPayload(near));
            Assert.InRange(near.SiteDistance, 500, 600);
            // 0.1 degrees is about 11 km, beyond the limit, so the alarm is refused.
            Assert.False(await FirstAiderManager.ShouldHandleAlarmPayload(Payload(c_siteLatitude + 0.1, false)));
            // The same far alarm is accepted when it is marked as a test.
            Assert.True(await FirstAiderManager.ShouldHandleAlarmPayload(Payload(c_siteLatitude + 0.1, true)));
        }

        [Fact]
        public async Task CheckIfHelpStillIsNeededDeclinesWhenTheAlarmIsGone()
        {
            var (alarmId, key) = await RaiseAlarmOfSomeoneElse();
            // The alarm is ended on the server before the app checks it, so the app finds it no
            // longer active.
            await ServerCommunicationManager.Instance.AlarmService.UpdateUnregisteredUserAlarm(
                new AlarmUpdateUnregisteredProxy { Id = alarmId, ValidationKey = key, Status = AlarmStatus.Finished });
            await LoginHelper();
            m_config.PendingAlarmID = alarmId;
            m_config.IsPendingAlarmATest = false;
            // The app is made to believe it is helping with that alarm, so the check has something
            // to decline.
            m_config.FirstAiderState = Config.EFirstAiderState.eHelping;

            m_app.FirstAiderControl.CheckIfHelpStillIsNeeded();

            // CheckIfHelpStillIsNeeded works in the background; the state dropping to None shows
            // that it declined.
            await WaitUntil(() => m_config.FirstAiderState == Config.EFirstAiderState.None);
        }

        [Fact]
        public async Task ThePeriodicUpdateMovesTheAlarmRegionByItsOwnSettings()
        {
            await LoginHelper();
            // A second client logged in as the helper reads the server's subscriptions directly.
            var regions = new AlarmRegionSubscriptionsProxyService(await m_server.LoginClientAsync(c_helperEmail, c_helperPassword));
            // The background receiver read these settings; the app's own differ meanwhile.
            var settings = Config.LoadMinimumSettings();
            settings.UserInfo = new LANROLIA.MobileClient.ConfigurationManager.UserInformation { EMail = c_helperEmail, Password = c_helperPassword, IsValid = true };
            settings.LoginAtStartup = true;
            settings.IsUserActive = true;
            settings.DoHelpAsFirstAider = true;
            // The app's own flag is switched off, so success shows that RegisterAlarmToNewRegion
            // follows the passed settings and not Config.Instance.
            m_config.DoHelpAsFirstAider = false;

            Assert.True(ServerCommunicationManager.RegisterAlarmToNewRegion(settings, "AT"));
            Assert.Equal("AT", settings.CurrentRegisteredAlarmISOCountryCode);
            // Exactly one subscription must remain, so the old region is replaced rather than
            // added to.
            Assert.Equal("AT", Assert.Single(await regions.Get()).AlarmRegion);
        }

        private static async Task SetPosition(double latitude, double longitude)
        {
            PhoneState.SetGpsPosition(latitude, longitude);
            // UpdatePosition must succeed, or later distance checks would use an old position.
            Assert.True(await LocationProvider.Instance.UpdatePosition());
        }

        /// <summary>
        /// An alarm raised by a caller who is not logged in (his validation key reads it back).
        /// </summary>
        private static async Task<(int, string)> RaiseAlarmOfSomeoneElse()
        {
            // A fresh key for each alarm, as 32 hex digits without hyphens, so that alarms from
            // other tests cannot be read with it.
            var key = Guid.NewGuid().ToString("N");
            var id = await ServerCommunicationManager.Instance.AlarmService.AddUnregisteredUserAlarm(new AlarmUnregisteredProxy
            {
                Type = AlarmType.Heart,
                Position = new PositionProxy { Latitude = c_siteLatitude, Longitude = c_siteLongitude },
                MaxSiteDistance = 2000,
                ValidationKey = key,
            });
            // An id of 0 would mean the server created no alarm.
            Assert.NotEqual(0, id);
            return (id, key);
        }

        private async Task LoginHelper()
        {
            if (!s_helperRegistered)
            {
                await m_server.RegisterConfirmedUserAsync(c_helperEmail, c_helperPassword, "CoreHelper");
                s_helperRegistered = true;
            }
            var userInfo = m_config.UserInfo;
            // Login is skipped when the helper is already logged in, which saves a round trip in
            // each test.
            if (m_config.LoginState == Config.ELoginState.eLoggedIn && userInfo.EMail == c_helperEmail)
            {
                return;
            }
            // Any other account is logged out first, so that the shared user info can be replaced.
            ServerCommunicationManager.Instance.Logout();
            userInfo.EMail = c_helperEmail;
            userInfo.Password = c_helperPassword;
            userInfo.IsValid = true;
            Assert.True(await ServerCommunicationManager.Instance.LoginAndUpdateUserInfo());
        }

        private static async Task<AlarmEngagementProxy> WaitForEngagement(int alarmId, string key, Func<AlarmEngagementProxy, bool> condition)
        {
            AlarmEngagementProxy engagement = null;
            await WaitUntil(async () =>
            {
                var alarm = await ServerCommunicationManager.Instance.AlarmService.GetUnregisteredAlarm(alarmId, key);
                // The alarm or its engagement list may still be null while the server catches up;
                // both cases count as "not yet".
                engagement = alarm?.AlarmEngagements?.FirstOrDefault(condition);
                return engagement != null;
            });
            return engagement;
        }

        private static Task WaitUntil(Func<bool> condition)
        {
            // Wraps a synchronous condition so that both forms share one polling loop.
            return WaitUntil(() => Task.FromResult(condition()));
        }

        private static async Task WaitUntil(Func<Task<bool>> condition)
        {
            // The deadline is 10 seconds, polled every 50 ms. The condition is checked before any
            // wait, so one already met costs no delay, and the assertion fails the test once the
            // deadline has passed.
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!await condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "The condition was not met in time");
                await Task.Delay(50);
            }
        }

        /// <summary>
        /// The push token the platform's Firebase service would give.
        /// </summary>
        public class TestNotificationToken : INotificationService
        {
            /// <summary>
            /// A fixed token, so the server sees the same device in every test.
            /// </summary>
            public string Token => "core-test-device";
        }
    }
}
