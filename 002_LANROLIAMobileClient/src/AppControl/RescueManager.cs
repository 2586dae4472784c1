/*
 * Drives this device's own alarm through a serial queue. Alarm, ChangeAlarmType, AlarmFinished and
 * the pending-alarm check each enqueue an operation that starts only after the previous one has
 * completed, so their server calls never overlap. The alarm's identity lives in the configuration
 * singleton (RescueAlarmID, IsRescueAlarmATest, RescueAlarmValidationKey) and decides which server
 * service each read, update and end goes to. Once an alarm exists, a background loop reads it
 * about every two seconds and mirrors its engagements into FirstAiderInfos and ToolInfos. When the
 * server no longer reports the alarm active, the loop queues ForgetAlarm, which clears the stored
 * identity, the shown first aiders and the site.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LANROLIA.Common.PositionUtils;
using LANROLIA.MobileClient.Generated;
using LANROLIA.MobileClient.LocationManagement;
using LANROLIA.MobileClient.ServerCommunication;
using LANROLIA.MobileClient.TelephonyManagement;
using Plugin.Geolocator;
using Serilog;
using static LANROLIA.MobileClient.ConfigurationManager.ConfigurationManager;

namespace LANROLIA.MobileClient.AppControl
{
    /// <summary>
    /// The alarm this device raises when its user asks for help: sends it to the server (as a
    /// test alarm in test mode, as an unregistered alarm when logged out), follows the first
    /// aiders who answer it and ends it.
    /// </summary>
    public class RescueManager : IRescueManagerControl
    {
        /// <summary>
        /// Metres around the site within which first aiders handle the alarm.
        /// </summary>
        private const double c_maxSiteDistance = 2000;
        private const int c_updateDelay = 2;                 // s between polls
        private const int c_updateConnectionLostDelay = 10;  // s after a failed poll

        /// <summary>
        /// Order of the entries in ToolInfos.
        /// </summary>
        public static readonly EngagementTools[] ToolOrder = { EngagementTools.EmergencyBox, EngagementTools.O2, EngagementTools.LANROLIA };

        protected ILogger ClassLog { get; } = Log.ForContext<RescueManager>();

        /// <summary>
        /// Guards m_lastOperation so concurrent Enqueue calls extend the chain one after another.
        /// </summary>
        private readonly object m_lock = new object();
        /// <summary>
        /// Maps each engagement Id to the object shown in FirstAiderInfos, so polls update existing
        /// entries in place instead of replacing them.
        /// </summary>
        private readonly Dictionary<int, RescueManagerFirstAiderInfo> m_firstAidersByEngagement = new Dictionary<int, RescueManagerFirstAiderInfo>();
        /// <summary>
        /// Cancellation source of the running poll loop; null when no loop runs.
        /// </summary>
        private CancellationTokenSource m_pollCancellation;
        /// <summary>
        /// Tail of the operation queue; it starts completed so the first enqueued operation runs at
        /// once.
        /// </summary>
        private Task m_lastOperation = Task.CompletedTask;

        public RescueManager()
        {
            // Adds one entry per tool, in ToolOrder's order, so ToolInfos[i] always stands for
            // ToolOrder[i] in UpdateFirstAiders.
            foreach (var tool in ToolOrder)
            {
                ToolInfos.Add(new RescueManagerToolInfo());
            }
        }

        /// <summary>
        /// The first aiders who answered the alarm and did not decline.
        /// </summary>
        public ObservableCollection<RescueManagerFirstAiderInfo> FirstAiderInfos { get; } = new ObservableCollection<RescueManagerFirstAiderInfo>();

        /// <summary>
        /// One entry per tool of ToolOrder: present when a first aider brings it.
        /// </summary>
        public ObservableCollection<RescueManagerToolInfo> ToolInfos { get; } = new ObservableCollection<RescueManagerToolInfo>();

        public LocationPoint SiteLocation { get; } = new LocationPoint();

        public LocationAddress SiteAddress { get; } = new LocationAddress();

        /// <summary>
        /// The last alarm operation started (alarm, type change, end, restore); lets callers wait for it.
        /// </summary>
        internal Task LastOperation
        {
            get { lock (m_lock) { return m_lastOperation; } }
        }

        /// <summary>
        /// Runs the operations one after the other, in the order they were asked for.
        /// </summary>
        private Task Enqueue(Func<Task> operation)
        {
            lock (m_lock)
            {
                // ContinueWith starts the next operation when the previous task ends, whether it
                // succeeded or faulted, so one failing operation does not block the rest. Unwrap
                // makes the tail complete only when the async operation itself finishes, not when
                // it has merely started.
                m_lastOperation = m_lastOperation.ContinueWith(_ => operation()).Unwrap();
                return m_lastOperation;
            }
        }

        #region IRescueManagerControl

        /// <summary>
        /// Sends the alarm for the current position; while an alarm of this device is running it
        /// is moved to the current position and given the new type instead.
        /// </summary>
        public void Alarm(EAlarmType alarmType)
        {
            // The returned task is dropped; callers that must wait use LastOperation.
            Enqueue(() => DoAlarm(alarmType));
        }

        public void ChangeAlarmType(EAlarmType alarmType)
        {
            Enqueue(() => UpdateAlarm(alarmType, null));
        }

        public void AlarmFinished()
        {
            Enqueue(DoAlarmFinished);
        }

        public void CheckIfAlarmIsPending()
        {
            // The boolean result is not needed here and is discarded.
            RestorePendingAlarm();
        }

        #endregion

        /// <summary>
        /// Looks whether the alarm this device raised before a restart is still running; if so the
        /// first aiders are followed again and true is returned, else the alarm is forgotten. Runs
        /// in turn with the other operations, so an alarm asked for meanwhile waits for it.
        /// </summary>
        internal Task<bool> RestorePendingAlarm()
        {
            // A separate completion source hands the caller a boolean result while the queue
            // chains only plain tasks. Every path sets it, and an exception becomes false.
            var result = new TaskCompletionSource<bool>();
            Enqueue(async () =>
            {
                try
                {
                    result.SetResult(await DoRestorePendingAlarm());
                }
                catch (Exception e)
                {
                    ClassLog.Error(e, "Own alarm could not be restored");
                    result.SetResult(false);
                }
            });
            return result.Task;
        }

        private async Task<bool> DoRestorePendingAlarm()
        {
            var configMgr = ConfigurationManager.ConfigurationManager.Instance;
            // An ID of 0 means no alarm of this device is stored.
            if (configMgr.RescueAlarmID == 0)
            {
                return false;
            }

            var alarm = await GetAlarm();
            // An alarm that cannot be read is treated like an ended one and forgotten, just like
            // any status other than Active.
            if (alarm == null || alarm.Value.Status != AlarmStatus.Active)
            {
                ClassLog.Information("Own alarm {AlarmId} is not running anymore", configMgr.RescueAlarmID);
                ForgetAlarm();
                return false;
            }

            ClassLog.Information("Own alarm {AlarmId} still running -> following first aiders again", configMgr.RescueAlarmID);
            // A missing position gives coordinates 0, 0, and SetSite still marks the site valid.
            SetSite(alarm.Value.Position?.Latitude ?? 0, alarm.Value.Position?.Longitude ?? 0);
            // Shows the current engagements at once; polling keeps them up to date from here on.
            UpdateFirstAiders(alarm.Value.Engagements);
            StartPolling();
            return true;
        }

        private async Task DoAlarm(EAlarmType alarmType)
        {
            var configMgr = ConfigurationManager.ConfigurationManager.Instance;
            var serverMgr = ServerCommunicationManager.Instance;

            var position = LocationProvider.Instance.CurrentPosition.Location;
            // Without a valid position the site keeps whatever SiteLocation already holds, and the
            // alarm is sent with those values.
            if (position.IsValid)
            {
                SetSite(position.Latitude, position.Longitude);
            }
            else
            {
                ClassLog.Error("Alarm without known position");
            }

            try
            {
                // The address lookup runs first so that a new alarm can carry SiteAddress.
                await UpdateSiteAddress();
                // With an alarm already stored, a second Alarm call becomes an update: the new
                // type, plus the current position only when it is valid.
                if (configMgr.RescueAlarmID != 0)
                {
                    await UpdateAlarm(alarmType, position.IsValid ? position : null);
                    return;
                }

                var type = ToServerAlarmType(alarmType);
                var siteAddress = SiteAddress.IsValid ? SiteAddress.FullAddress : null;
                var sitePosition = new PositionProxy { Latitude = SiteLocation.Latitude, Longitude = SiteLocation.Longitude };
                var loggedIn = configMgr.LoginState == ELoginState.eLoggedIn;
                int alarmId;
                // Stays empty for logged-in alarms; an empty key later routes updates, reads and
                // the end to the registered or test services instead of the unregistered ones.
                var validationKey = string.Empty;

                if (loggedIn)
                {
                    // The phone number prefers the device number and falls back to the account's.
                    var alarm = new AlarmProxy
                    {
                        Type = type,
                        Status = AlarmStatus.Active,
                        Position = sitePosition,
                        SiteAddress = siteAddress,
                        AlarmRegion = AlarmRegion(),
                        MaxSiteDistance = c_maxSiteDistance,
                        Nickname = configMgr.UserInfo.Nickname,
                        PhoneNumber = string.IsNullOrEmpty(configMgr.DevicePhoneNumber) ? configMgr.UserInfo.PhoneNumber : configMgr.DevicePhoneNumber,
                    };
                    // Test mode posts to the test service instead of the regular one.
                    alarmId = configMgr.TestMode ?
                        await serverMgr.TestAlarmService.Post(alarm) :
                        await serverMgr.AlarmService.Post(alarm);
                }
                else if (configMgr.TestMode)
                {
                    // Test alarms go to the sender's test group, which needs a login; a test must
                    // never reach real first aiders.
                    ClassLog.Information("Test alarm while logged out -> no alarm sent to first aiders");
                    return;
                }
                else
                {
                    // A fresh key for each unregistered alarm, formatted as 32 hex digits without
                    // dashes. It is stored and sent with every later read, update and end of this
                    // alarm.
                    validationKey = Guid.NewGuid().ToString("N");
                    alarmId = await serverMgr.AlarmService.AddUnregisteredUserAlarm(new AlarmUnregisteredProxy
                    {
                        Type = type,
                        Position = sitePosition,
                        SiteAddress = siteAddress,
                        AlarmRegion = AlarmRegion(),
                        MaxSiteDistance = c_maxSiteDistance,
                        PhoneNumber = configMgr.DevicePhoneNumber,
                        ValidationKey = validationKey,
                    });
                }

                // An ID of 0 counts as rejection: nothing is stored and no polling starts, so a
                // later Alarm call tries a new alarm.
                if (alarmId == 0)
                {
                    ClassLog.Error("Alarm could not be sent to the server (testAlarm={TestAlarm}, loggedIn={LoggedIn})", configMgr.TestMode, loggedIn);
                    return;
                }

                configMgr.RescueAlarmID = alarmId;
                // Only a logged-in test alarm is marked as a test, matching the branch that posted
                // to TestAlarmService.
                configMgr.IsRescueAlarmATest = loggedIn && configMgr.TestMode;
                configMgr.RescueAlarmValidationKey = validationKey;
                ClassLog.Information("Alarm {AlarmId} sent (type={AlarmType}, testAlarm={TestAlarm}, loggedIn={LoggedIn})",
                    alarmId, alarmType, configMgr.IsRescueAlarmATest, loggedIn);

                // Polling starts only after the identity is stored, because GetAlarm reads it from
                // the configuration.
                StartPolling();
            }
            catch (Exception e)
            {
                // Any failure, in the address lookup or the server call, ends here; when the post
                // itself failed, no ID is stored.
                ClassLog.Error(e, "Alarm could not be sent");
            }
        }

        /// <summary>
        /// Changes type and (when given) position of the running alarm.
        /// </summary>
        private async Task UpdateAlarm(EAlarmType alarmType, LocationPoint position)
        {
            var configMgr = ConfigurationManager.ConfigurationManager.Instance;
            // Does nothing when no alarm is stored, for example after ChangeAlarmType before a
            // successful Alarm.
            if (configMgr.RescueAlarmID == 0)
            {
                return;
            }

            var serverMgr = ServerCommunicationManager.Instance;
            var type = ToServerAlarmType(alarmType);
            // A null position leaves Position null in the update; DoAlarm passes null when the
            // current position is invalid.
            var positionProxy = position == null ? null : new PositionProxy { Latitude = position.Latitude, Longitude = position.Longitude };
            bool success;
            // A stored key means the alarm was sent unregistered and must be addressed with that
            // key; otherwise the test flag picks the test or regular service.
            if (!string.IsNullOrEmpty(configMgr.RescueAlarmValidationKey))
            {
                success = await serverMgr.AlarmService.UpdateUnregisteredUserAlarm(new AlarmUpdateUnregisteredProxy
                {
                    Id = configMgr.RescueAlarmID,
                    ValidationKey = configMgr.RescueAlarmValidationKey,
                    Type = type,
                    Position = positionProxy,
                });
            }
            else
            {
                var update = new AlarmUpdateProxy { Id = configMgr.RescueAlarmID, Type = type, Position = positionProxy };
                success = configMgr.IsRescueAlarmATest ?
                    await serverMgr.TestAlarmService.Put(update) :
                    await serverMgr.AlarmService.Put(update);
            }
            // A false result is only logged; the alarm stays stored.
            ClassLog.Information("Alarm {AlarmId} updated to type {AlarmType}: success={Success}", configMgr.RescueAlarmID, alarmType, success);
        }

        private async Task DoAlarmFinished()
        {
            // Stopping the loop first keeps it from reading the Finished status and reporting the
            // end as happening elsewhere.
            StopPolling();

            var configMgr = ConfigurationManager.ConfigurationManager.Instance;
            var alarmId = configMgr.RescueAlarmID;
            if (alarmId != 0)
            {
                try
                {
                    var serverMgr = ServerCommunicationManager.Instance;
                    bool success;
                    if (!string.IsNullOrEmpty(configMgr.RescueAlarmValidationKey))
                    {
                        success = await serverMgr.AlarmService.UpdateUnregisteredUserAlarm(new AlarmUpdateUnregisteredProxy
                        {
                            Id = alarmId,
                            ValidationKey = configMgr.RescueAlarmValidationKey,
                            Status = AlarmStatus.Finished,
                        });
                    }
                    else
                    {
                        var update = new AlarmUpdateProxy { Id = alarmId, Status = AlarmStatus.Finished };
                        success = configMgr.IsRescueAlarmATest ?
                            await serverMgr.TestAlarmService.Put(update) :
                            await serverMgr.AlarmService.Put(update);
                    }
                    ClassLog.Information("Alarm {AlarmId} finished: success={Success}", alarmId, success);
                }
                catch (Exception e)
                {
                    ClassLog.Error(e, "Alarm {AlarmId} could not be finished on the server", alarmId);
                }
            }

            // Runs even when the server call failed or threw, so the device always drops the alarm
            // locally.
            ForgetAlarm();
        }

        private void ForgetAlarm()
        {
            StopPolling();
            var configMgr = ConfigurationManager.ConfigurationManager.Instance;
            configMgr.RescueAlarmID = 0;
            configMgr.IsRescueAlarmATest = false;
            configMgr.RescueAlarmValidationKey = string.Empty;
            // An empty list removes every shown first aider and marks all ToolInfos absent.
            UpdateFirstAiders(new List<Engagement>());
            SiteLocation.Clear();
            SiteAddress.IsValid = false;
        }

        #region Following the first aiders

        /// <summary>
        /// Common shape for the two engagement types the server returns, registered and
        /// unregistered; Distance is in metres.
        /// </summary>
        private struct Engagement
        {
            public int Id;
            public string NickName;
            public EngagementStatus Status;
            public double Distance;
            public EngagementTools Tools;
        }

        /// <summary>
        /// What GetAlarm returns, whichever service answered.
        /// </summary>
        private struct AlarmState
        {
            public AlarmStatus Status;
            public PositionProxy Position;
            public List<Engagement> Engagements;
        }

        private void StartPolling()
        {
            // Any earlier loop is cancelled first, so at most one loop is active at a time.
            StopPolling();
            var cancellation = new CancellationTokenSource();
            m_pollCancellation = cancellation;
            // Each loop captures its own token, so cancellation still reaches it after
            // m_pollCancellation is replaced or set to null.
            var token = cancellation.Token;
            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    var alarm = await GetAlarm();
                    // Checked again after the read, which may take a while, so a loop cancelled
                    // meanwhile neither applies stale results nor ends the alarm.
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }
                    if (alarm == null)
                    {
                        ClassLog.Debug("Own alarm could not be read -> waiting a while");
                        // After a failed read the loop waits 10 s instead of 2 s and keeps the
                        // alarm.
                        await Delay(c_updateConnectionLostDelay, token);
                        continue;
                    }
                    if (alarm.Value.Status != AlarmStatus.Active)
                    {
                        ClassLog.Information("Own alarm was finished elsewhere");
                        // Forgetting goes through the queue so it cannot interleave with an
                        // operation already running, and the app is then told the alarm ended; the
                        // loop exits without waiting for it.
                        _ = Enqueue(() =>
                        {
                            ForgetAlarm();
                            AppControl.Instance.OwnAlarmEnded();
                            return Task.CompletedTask;
                        });
                        break;
                    }
                    UpdateFirstAiders(alarm.Value.Engagements);
                    // With every read succeeding, engagements refresh every 2 s plus the time each
                    // read takes.
                    await Delay(c_updateDelay, token);
                }
            });
        }

        private void StopPolling()
        {
            // Only signals the token; a loop in the middle of a read finishes it and exits at its
            // next check.
            m_pollCancellation?.Cancel();
            m_pollCancellation = null;
        }

        /// <summary>
        /// Cancellation ends the wait early without an exception, leaving the loop to exit through
        /// its token check.
        /// </summary>
        private static async Task Delay(int seconds, CancellationToken token)
        {
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(seconds), token);
            }
            catch (TaskCanceledException)
            {
            }
        }

        /// <summary>
        /// Reads the own alarm with its engagements; null when it cannot be read.
        /// </summary>
        private async Task<AlarmState?> GetAlarm()
        {
            var configMgr = ConfigurationManager.ConfigurationManager.Instance;
            var serverMgr = ServerCommunicationManager.Instance;
            try
            {
                // Unregistered alarms are read with their key, and distances are computed here
                // from each engagement's position; registered and test alarms arrive with
                // DistanceToSite from the server.
                if (!string.IsNullOrEmpty(configMgr.RescueAlarmValidationKey))
                {
                    var alarm = await serverMgr.AlarmService.GetUnregisteredAlarm(configMgr.RescueAlarmID, configMgr.RescueAlarmValidationKey);
                    if (alarm == null)
                    {
                        return null;
                    }
                    // A missing engagement list becomes an empty one, so UpdateFirstAiders removes
                    // any first aiders still shown.
                    return new AlarmState
                    {
                        Status = alarm.Status,
                        Position = alarm.Position,
                        Engagements = (alarm.AlarmEngagements ?? new List<AlarmEngagementProxy>())
                            .Select(e => ToEngagement(e, DistanceToSite(e.Position))).ToList(),
                    };
                }

                var alarmEx = configMgr.IsRescueAlarmATest ?
                    await serverMgr.TestAlarmService.GetExtendedWithId(configMgr.RescueAlarmID) :
                    await serverMgr.AlarmService.GetExtendedWithId(configMgr.RescueAlarmID);
                if (alarmEx == null)
                {
                    return null;
                }
                return new AlarmState
                {
                    Status = alarmEx.Status,
                    Position = alarmEx.Position,
                    Engagements = (alarmEx.AlarmEngagements ?? new List<AlarmEngagementDtoExProxy>())
                        .Select(e => ToEngagement(e, e.DistanceToSite)).ToList(),
                };
            }
            catch (Exception e)
            {
                // Any exception reads as null, which callers treat as an unreadable alarm: polling
                // waits and retries, while restoring forgets the alarm.
                ClassLog.Error(e, "Own alarm could not be read");
                return null;
            }
        }

        private static Engagement ToEngagement(AlarmEngagementProxy engagement, double distance)
        {
            return new Engagement
            {
                Id = engagement.Id,
                NickName = engagement.NickName,
                Status = engagement.Status,
                Distance = distance,
                Tools = engagement.AvailableTools,
            };
        }

        private double DistanceToSite(PositionProxy position)
        {
            // Without a reported position or a valid site, the distance is shown as 0.
            if (position == null || !SiteLocation.IsValid)
            {
                return 0;
            }
            // The result is multiplied by 1000 into the metres Distance holds; for example, 1.25
            // becomes 1250.
            return LocationUtils.CalculateDistance(position.Latitude, position.Longitude, SiteLocation.Latitude, SiteLocation.Longitude) * 1000;
        }

        /// <summary>
        /// Brings FirstAiderInfos in line with the engagements, keeping the objects of first aiders
        /// already shown; declined engagements are left out.
        /// </summary>
        private void UpdateFirstAiders(List<Engagement> engagements)
        {
            // Declined engagements are dropped before matching, so a first aider who declines
            // disappears from the list on the next poll.
            var active = engagements.Where(e => e.Status != EngagementStatus.Declined).ToList();
            lock (m_firstAidersByEngagement)
            {
                // ToList copies the keys to remove before the loop changes the dictionary.
                foreach (var gone in m_firstAidersByEngagement.Keys.Except(active.Select(e => e.Id)).ToList())
                {
                    FirstAiderInfos.Remove(m_firstAidersByEngagement[gone]);
                    m_firstAidersByEngagement.Remove(gone);
                }
                foreach (var engagement in active)
                {
                    // Existing objects are updated in place, so bound views keep their items; if
                    // one list holds the same Id twice, the later engagement's values win.
                    if (!m_firstAidersByEngagement.TryGetValue(engagement.Id, out var info))
                    {
                        info = new RescueManagerFirstAiderInfo();
                        m_firstAidersByEngagement.Add(engagement.Id, info);
                        FirstAiderInfos.Add(info);
                    }
                    info.FirstAiderName = engagement.NickName;
                    info.Distance = engagement.Distance;
                    // Only SiteReached counts as helping; every other non-declined status shows as
                    // on the way.
                    info.State = engagement.Status == EngagementStatus.SiteReached ?
                        RescueManagerFirstAiderInfo.EFirstAiderState.Helping :
                        RescueManagerFirstAiderInfo.EFirstAiderState.OnHisWay;
                    // Tools is a flag set; for example, EmergencyBox | O2 marks Box and O2 present
                    // and LANROLIA absent.
                    info.Box.ToolPresent = (engagement.Tools & EngagementTools.EmergencyBox) != 0;
                    info.O2.ToolPresent = (engagement.Tools & EngagementTools.O2) != 0;
                    info.LANROLIA.ToolPresent = (engagement.Tools & EngagementTools.LANROLIA) != 0;
                }
            }
            // A tool counts as present for the alarm when at least one active first aider brings
            // it; index i matches ToolOrder[i] because of how the constructor filled ToolInfos.
            for (var i = 0; i < ToolOrder.Length; i++)
            {
                ToolInfos[i].ToolPresent = active.Any(e => (e.Tools & ToolOrder[i]) != 0);
            }
        }

        #endregion

        private void SetSite(double latitude, double longitude)
        {
            // IsValid is dropped while both coordinates are written and set again afterwards, so
            // the point is marked valid only once latitude and longitude belong together.
            SiteLocation.IsValid = false;
            SiteLocation.Latitude = latitude;
            SiteLocation.Longitude = longitude;
            SiteLocation.IsValid = true;
        }

        /// <summary>
        /// Looks up the address of the site for display; keeps it invalid when none is found.
        /// </summary>
        private async Task UpdateSiteAddress()
        {
            // Cleared first so a failed or empty lookup never leaves the previous site's address
            // marked valid.
            SiteAddress.IsValid = false;
            if (!SiteLocation.IsValid)
            {
                return;
            }
            try
            {
                const string apiKeyForGeolocator = null; // default key of the platform
                var addresses = await CrossGeolocator.Current.GetAddressesForPositionAsync(
                    new Plugin.Geolocator.Abstractions.Position(SiteLocation.Latitude, SiteLocation.Longitude), apiKeyForGeolocator);
                // Only the first returned address is used.
                var address = addresses?.FirstOrDefault();
                if (address == null)
                {
                    return;
                }
                SiteAddress.CountryName = address.CountryName;
                SiteAddress.Postalcode = address.PostalCode;
                SiteAddress.Sublocality = address.SubLocality;
                SiteAddress.Street = address.Thoroughfare;
                SiteAddress.Street2 = address.SubThoroughfare;
                SiteAddress.City = address.Locality;
                SiteAddress.AdminArea = address.AdminArea;
                SiteAddress.SubAdminArea = address.SubAdminArea;
                SiteAddress.IsValid = true;
            }
            catch (Exception e)
            {
                // A failed lookup is logged at information level, and the alarm is still sent
                // without an address.
                ClassLog.Information("Site address could not be found: {Message}", e.Message);
            }
        }

        /// <summary>
        /// The region whose first aiders are alarmed: the country the phone is in, else the one
        /// registered for alarms, else the home country.
        /// </summary>
        private static string AlarmRegion()
        {
            var configMgr = ConfigurationManager.ConfigurationManager.Instance;
            var cellular = TelephonyControl.Instance.CellularISOCountryCode;
            if (!string.IsNullOrEmpty(cellular))
            {
                // The cellular country code wins; for example, "de" becomes "DE" followed by the
                // upper-cased RegionPostfix.
                return (cellular + ServerCommunicationManager.RegionPostfix).ToUpper(CultureInfo.InvariantCulture);
            }
            if (!string.IsNullOrEmpty(configMgr.CurrentRegisteredAlarmISOCountryCode))
            {
                // The registered code is returned unchanged, without the postfix or any case
                // conversion.
                return configMgr.CurrentRegisteredAlarmISOCountryCode;
            }
            var home = configMgr.UserInfo.TwoCharISOCodeHomeCountry;
            // Empty when no source has a code.
            return string.IsNullOrEmpty(home) ? string.Empty : (home + ServerCommunicationManager.RegionPostfix).ToUpper(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The server's alarm type for a client alarm type (NoAlarm has none: Emergency is sent).
        /// </summary>
        public static AlarmType ToServerAlarmType(EAlarmType alarmType)
        {
            // Every value without its own case, NoAlarm included, maps to Emergency.
            switch (alarmType)
            {
                case EAlarmType.eHeartProblems:
                    return AlarmType.Heart;
                case EAlarmType.eTrafficAccident:
                    return AlarmType.Traffic;
                case EAlarmType.eDiveAccident:
                    return AlarmType.Dive;
                default:
                    return AlarmType.Emergency;
            }
        }
    }
}
