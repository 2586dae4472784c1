/*
 * Checks that the settings written through Config.Instance are read back both by a newly built
 * Config and by LoadMinimumSettings, as a restart or a background receiver would. It also checks
 * that CheckInactivity ends a break whose end time has passed. The tests share the process-wide
 * settings, hence the shared collection.
 */
using System;
using LANROLIA.MobileClient.ConfigurationManager;
using Xunit;
using Config = LANROLIA.MobileClient.ConfigurationManager.ConfigurationManager;

namespace LANROLIA.Tests.Core
{
    /// <summary>
    /// In the "Server" collection because they change the process-wide settings.
    /// </summary>
    [Collection("Server")]
    public class ConfigurationManagerTests
    {
        [Fact]
        public void SettingsSurviveARestartAndReachTheBackgroundReceivers()
        {
            var config = Config.Instance;
            // TickCount makes the number differ between runs, so a value stored by an earlier run
            // cannot pass the test.
            var number = "+49170" + Environment.TickCount % 1000000;
            config.DevicePhoneNumber = number;
            config.CurrentRegisteredAlarmRegionSubscriptionId = 4711;
            config.LastTimeUserWasLoggedIn = true;

            // A new instance reads the stored settings rather than sharing state with
            // Config.Instance.
            var restarted = new Config();
            var background = Config.LoadMinimumSettings();

            Assert.Equal(number, restarted.DevicePhoneNumber);
            Assert.Equal(4711, background.CurrentRegisteredAlarmRegionSubscriptionId);
            Assert.True(background.LastTimeUserWasLoggedIn);
        }

        [Fact]
        public void CheckInactivityMakesTheUserActiveWhenHisBreakIsOver()
        {
            var config = Config.Instance;
            // 60 is read back below as a remaining duration of 59 to 60, since time passes between
            // the two calls.
            config.SetInactivity(60);
            var settings = Config.LoadMinimumSettings();
            Config.CheckInactivity(settings);
            // While the break lasts, CheckInactivity leaves the user inactive.
            Assert.False(settings.IsUserActive);
            Assert.InRange(config.RemainingInactivationDuration, 59, 60);

            // Moving the end of the break one minute into the past makes it over.
            settings.InactiveUntilTicks = DateTime.UtcNow.AddMinutes(-1).Ticks;
            Config.CheckInactivity(settings);
            // Saving is what lets Config.Instance see the change; the two assertions on config
            // below depend on it.
            Config.SaveMinimumSettings(settings);

            Assert.True(settings.IsUserActive);
            Assert.True(config.IsUserActive);
            Assert.Equal(0, config.RemainingInactivationDuration);
        }
    }
}
