/*
 * Handles one first aider's response to help requests. It decides whether an incoming alarm is
 * close enough to handle, records the pending alarm in the configuration manager, and reports the
 * user's engagement to the real or test alarm services, chosen by IsPendingAlarmATest. Engagement
 * changes include being on the way, reaching the site, declining, tool changes and position moves.
 * While m_alarmPending is true, a background loop polls the alarm, refreshes site info and tells
 * AppControl when help is no longer needed. m_updateProxy holds the engagement being updated:
 * NotifyIHelp or CheckIfHelpStillIsNeeded set it, and NotifySiteReached or NotifyHelpDeclined stop
 * polling, detach the location handler and clear it. The change handlers send updates only while
 * it is set.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LANROLIA.Common.PositionUtils;
using LANROLIA.MobileClient.ConfigurationManager;
using LANROLIA.MobileClient.Generated;
using LANROLIA.MobileClient.Helpers;
using LANROLIA.MobileClient.LocationManagement;
using LANROLIA.MobileClient.Resources;
using LANROLIA.MobileClient.ServerCommunication;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Serilog;

namespace LANROLIA.MobileClient.AppControl
{
    public class FirstAiderManager: IFirstAiderControl, IFirstAider
    {
        /// <summary>
        /// Milliseconds allowed for one geolocator fix before that attempt is cancelled and
        /// retried.
        /// </summary>
        private const int c_positionRetrievalTimeout = 200;

        /// <summary>
        /// Taken once from LocationProvider in the constructor; the location-change handler is
        /// attached to and detached from its Location.
        /// </summary>
        private readonly LocationPosition m_currentPosition;

        //
        //
        // Related to active alarm /active engagement
        private AlarmEngagementUpdateProxy m_updateProxy;
        /// <summary>
        /// Keeps the DoUpdateAlarmInfo polling loop alive; setting it false stops every running
        /// loop at its next check.
        /// </summary>
        private bool m_alarmPending;

        /// <summary>
        /// Id of the alarm most recently accepted by OnAskForHelpForSite; CheckIfHelpStillIsNeeded
        /// skips the server check when the pending alarm matches it.
        /// </summary>
        private int m_newAlarmId;

        //
        //
        // Alarm type and engagement w.r.t. server

        private const int c_firstAiderUpdateConnectionLostDelay = 10;
        /// <summary>
        /// Seconds between regular polls of an active alarm.
        /// </summary>
        private const int c_firstAiderUpdateDelay = 2;

        /// <summary>
        /// Site-move threshold; DoUpdateAlarmInfo divides it by 1000 before comparing it with
        /// CalculateDistance, so a move above 30 of the units compared after scaling replaces the
        /// site info.
        /// </summary>
        private const int c_minDistanceForSiteUpdate = 30;

        protected ILogger ClassLog { get; } = Log.ForContext<FirstAiderManager>();

        public FirstAiderInfo Info { get; private set; }



        public FirstAiderManager()
        {
            Info = new FirstAiderInfo();
            // Subscribed for the manager's lifetime; the handler itself ignores changes while no
            // engagement is active.
            Info.PropertyChanged += OnFirstAiderInfoChanged;

            m_currentPosition = LocationProvider.Instance.CurrentPosition;
        }




        /// <summary>
        /// Revalidates an alarm already marked pending in the configuration. The guards run in
        /// order: no active alarm, FirstAiderState at or past OfferingHelp in the enum order, an
        /// alarm just accepted in this run, or a logged-out user. The first three return quietly;
        /// the logged-out case also declines help.
        /// </summary>
        public void CheckIfHelpStillIsNeeded()
        {
            var configMgr = ConfigurationManager.ConfigurationManager.Instance;

            if (!configMgr.AlarmIsActive)
            {
                ClassLog.Debug("CheckIfHelpStillIsNeeded: no alarm is pending->nothing to check");
                return; // alarm no more there
            }

            if (configMgr.FirstAiderState >= ConfigurationManager.ConfigurationManager.EFirstAiderState.OfferingHelp)
            {
                ClassLog.Debug("CheckIfHelpStillIsNeeded: we are not helping->nothing to check");
                return; // alarm no more there
            }

            if (configMgr.PendingAlarmID == m_newAlarmId)
            {
                // Our new alarm should be checked on server if it still is active
                // do not check again

                ClassLog.Debug("CheckIfHelpStillIsNeeded: Our new alarm should be checked on server if it still is active -> do not check again");
                return;
            }

            if (configMgr.LoginState == ConfigurationManager.ConfigurationManager.ELoginState.eLoggedOut)
            {
                ClassLog.Error("This user was helping someone else at last app usage but now the user is marked as not logging in->" +
                    "Inconsistency detected->Correct state");
                AppControl.Instance.DeclineHelp();
                return;
            }

            // Set before the background check so the info reflects the stored test flag even if
            // the server call is slow.
            Info.TestAlarm = configMgr.IsPendingAlarmATest;
            // ReSharper disable once MethodSupportsCancellation
#pragma warning disable 4014
            Task.Factory.StartNew(async () =>
            {
                ClassLog.Information("CheckIfHelpStillIsNeeded: Is our help still needed. IsTestAlarm={IsTestAlarm}, AlarmId={AlarmID}",
                    configMgr.IsPendingAlarmATest,
                    configMgr.PendingAlarmID);

                ClassLog.Debug("CheckIfHelpStillIsNeeded: check on server in state {LoginState}", configMgr.LoginState);

                var alarmInfo = configMgr.IsPendingAlarmATest ? 
                    await ServerCommunicationManager.Instance.TestAlarmService.Get(configMgr.PendingAlarmID) :
                    await ServerCommunicationManager.Instance.AlarmService.Get(configMgr.PendingAlarmID);
                ClassLog.Debug("CheckIfHelpStillIsNeeded: alarm info returned: alarm info retrieved={Retrieved}, state={AlarmState}", 
                    alarmInfo!=null,
                    alarmInfo ?.Status);

                // A missing reply is treated like a finished alarm, so a failed fetch here also
                // ends the user's help.
                if (alarmInfo == null || alarmInfo.Status!=AlarmStatus.Active)
                {
                    ClassLog.Information("CheckIfHelpStillIsNeeded: Our help is not needed anymore");

                    AppControl.Instance.DeclineHelp();
                    return;
                }

                //
                // Search our engagement
                var myEngagement = alarmInfo.AlarmEngagements.FirstOrDefault(a => a.NickName == configMgr.UserInfo.Nickname);
                if (myEngagement == null)
                {
                    ClassLog.Information("CheckIfHelpStillIsNeeded: alarm still active but our engagement was not found anymore");
                    AppControl.Instance.DeclineHelp();
                    return;
                }

                ClassLog.Information("CheckIfHelpStillIsNeeded: Our help is still needed->Update alarm info");
                UpdateSiteInfoFromAlarmPayload(alarmInfo);

                //
                // Seems that our engagement is still active -> continue
                m_updateProxy = new AlarmEngagementUpdateProxy
                {
                    Id = myEngagement.Id,
                    Status = myEngagement.Status,
                    TransportationType = myEngagement.TransportationType,
                    Position = myEngagement.Position,
                    AvailableTools = ModelHelpers.GetEngagementTools(Info),
                };
                // Location tracking and polling are resumed only after the proxy exists, so the
                // first position change already sends an update.
                m_currentPosition.Location.PropertyChanged += OnCurrentLocationChanged;
                m_alarmPending = true;
                DoUpdateAlarmInfo();
            });
        }

        /// <summary>
        /// alarmType is not used here; only the test flag is stored. Each call adds one
        /// subscription to location changes, and NotifySiteReached and NotifyHelpDeclined each
        /// remove one.
        /// </summary>
        public void NotifyAskingForHelp(ConfigurationManager.ConfigurationManager.EAlarmType alarmType, bool isTestAlarm)
        {
            Info.TestAlarm = isTestAlarm;

            //
            // Update engagement info if position has changed significantly (10 meters)
            m_currentPosition.Location.PropertyChanged += OnCurrentLocationChanged;
        }

        /// <summary>
        /// Posts a new OnHisWay engagement with the current position, then builds the update proxy
        /// from the returned id. As an async void method, callers cannot wait for it, and the proxy
        /// and polling start only after the post completes.
        /// </summary>
        public async void NotifyIHelp()
        {
            var configMgr = ConfigurationManager.ConfigurationManager.Instance;

            var engagement = new AlarmEngagementProxy
            {
                AlarmId = configMgr.PendingAlarmID,
                Status = EngagementStatus.OnHisWay,
                EngagedByDirectMessage = configMgr.PendingAlarmFromDirectMessage,

                NickName = configMgr.UserInfo.Nickname,
                TransportationType = Info.HelpByFeet ? TransportationType.ByFoot : TransportationType.Car,
                Position = new PositionProxy
                {
                    Latitude = m_currentPosition.Location.Latitude,
                    Longitude = m_currentPosition.Location.Longitude,
                },
                AvailableTools = ModelHelpers.GetEngagementTools(Info),
            };

            // Announce our engagement for this alarm to the server
            var engagementId = configMgr.IsPendingAlarmATest ?
                await ServerCommunicationManager.Instance.TestAlarmEngagementService.Post(engagement) :
                await ServerCommunicationManager.Instance.AlarmEngagementService.Post(engagement);

            ClassLog.Information("Server notified we will help. AlarmId={AlarmId}, TestAlarm={TestAlarm}, EngagementId={EngagementId}", 
                configMgr.PendingAlarmID, 
                configMgr.IsPendingAlarmATest,
                engagementId);

            //
            // Create update proxy to keep current engagement info updated
            m_updateProxy = new AlarmEngagementUpdateProxy
            {
                Id = engagementId,
                Status = engagement.Status,
                TransportationType = engagement.TransportationType,
                Position = engagement.Position,
                AvailableTools = engagement.AvailableTools,
            };

            // Polling begins only once the server has assigned the engagement id used by later
            // updates.
            m_alarmPending = true;
            DoUpdateAlarmInfo();
        }

        public void NotifySiteReached()
        {
            // Stops the polling loop at its next check.
            m_alarmPending = false;

            var configMgr = ConfigurationManager.ConfigurationManager.Instance;

            //
            // Generate alarm update to announce that we reached the site
            if (m_updateProxy != null)
            {
                m_updateProxy.Status = EngagementStatus.SiteReached;
                // SendEngagementUpdateToServer evaluates m_updateProxy before its first await, so
                // clearing the field below does not drop this update.
                SendEngagementUpdateToServer();

                ClassLog.Information("Server notified about site reached. AlarmId={AlarmId}, TestAlarm={TestAlarm}",
                    configMgr.PendingAlarmID,
                    configMgr.IsPendingAlarmATest);
            }

            //
            // Remove position reference for better performance (calculation of distance to site)
            ClearPositionData();
            m_currentPosition.Location.PropertyChanged -= OnCurrentLocationChanged;

            m_updateProxy = null;
        }

        /// <summary>
        /// Posts a Declined engagement for the pending alarm, carrying only the alarm id and
        /// direct-message flag. Cleanup waits for the post, so until it completes m_updateProxy
        /// stays set and location or tool changes can still send updates.
        /// </summary>
        public async void NotifyHelpDeclined()
        {
            m_alarmPending = false;

            var configMgr = ConfigurationManager.ConfigurationManager.Instance;

            var engagement = new AlarmEngagementProxy
            {
                AlarmId = configMgr.PendingAlarmID,
                Status = EngagementStatus.Declined,
                EngagedByDirectMessage = configMgr.PendingAlarmFromDirectMessage,
            };

            //
            // Generate alarm update to announce that we will not help
            if (configMgr.IsPendingAlarmATest)
            {
                await ServerCommunicationManager.Instance.TestAlarmEngagementService.Post(engagement);
            }
            else
            {
                await ServerCommunicationManager.Instance.AlarmEngagementService.Post(engagement);
            }

            ClassLog.Information("Server notified about help declined. AlarmId={AlarmId}, TestAlarm={TestAlarm}",
                configMgr.PendingAlarmID,
                configMgr.IsPendingAlarmATest);

            //
            // Remove position reference for better performance (calculation of distance to site)
            ClearPositionData();
            m_currentPosition.Location.PropertyChanged -= OnCurrentLocationChanged;

            m_updateProxy = null;
        }

        /// <summary>
        /// Accepts a help request only when no alarm is active and the payload maps to a real alarm
        /// type; on acceptance it stores the site, records the alarm as pending, and asks
        /// AppControl to prompt the user. Returns whether the request was taken.
        /// </summary>
        public bool OnAskForHelpForSite(AlarmPayload payload)
        {
            if (ConfigurationManager.ConfigurationManager.Instance.AlarmIsActive)
            {
                return false; // We have a pending alarm -->Don't disturb while helping
            }

            var alarmType = payload.Type.GetClientAlarmType();
            if (alarmType == ConfigurationManager.ConfigurationManager.EAlarmType.NoAlarm)
            {
                ClassLog.Error("Got help request (testAlarm={TestAlarm}) for 'no alarm'", payload.IsTestAlarm);
                return false;
            }

            UpdateSiteInfoFromAlarmPayload(payload);

            var configMgr = ConfigurationManager.ConfigurationManager.Instance;
            configMgr.PendingAlarmID = payload.Id;
            configMgr.IsPendingAlarmATest = payload.IsTestAlarm;
            configMgr.PendingAlarmFromDirectMessage = payload.IsDirectMessage;
            // Remembered so that a later CheckIfHelpStillIsNeeded does not recheck this freshly
            // received alarm.
            m_newAlarmId = payload.Id;

            ClassLog.Information("Site request close enough: Got help request (testAlarm={TestAlarm}) for alarmtype={Alarmtype} at position ({Latitude}/{Longitude}) with maxSiteDistance={MaxSiteDistance}->siteDistance={SiteDistance}",
                payload.IsTestAlarm,
                alarmType,
                payload.Latitude,
                payload.Longitude,
                payload.MaxSiteDistance,
                Info.SiteDistance
            );

            AppControl.Instance.AskForHelp(alarmType, payload.IsTestAlarm);
            return true;
        }

        /// <summary>
        /// Decides whether a pushed alarm is near enough to handle and, if so, writes the current
        /// position and distance into the payload. Any exception, including geolocator failures,
        /// yields false.
        /// </summary>
        public static async Task<bool> ShouldHandleAlarmPayload(FirstAiderPayload payload)
        {
            try
            {
                var alarmType = payload.Type.GetClientAlarmType();
                if (alarmType == ConfigurationManager.ConfigurationManager.EAlarmType.NoAlarm)
                {
                    Log.Error("Got help request (testAlarm={TestAlarm}) for 'no alarm'", payload.IsTestAlarm);
                    return false;
                }


                //
                // Retrieve current place
                var locationRetrievalCount = 0; //retry 5 times
                Position currentPos;
                double distFromSite;
                do
                {
                    currentPos = await GetCurrentPosition();
                    if (currentPos == null)
                    {
                        return false;
                    }

                    // CalculateDistance is scaled by 1000 so it matches the units of
                    // MaxSiteDistance and Accuracy.
                    distFromSite = LocationUtils.CalculateDistance(payload.Latitude, payload.Longitude, currentPos.Latitude, currentPos.Longitude) * 1000;
                    // The fix's accuracy widens the allowed radius; for example, MaxSiteDistance
                    // 500 with accuracy 150 accepts a distance of 600, since 600 is not above 650.
                    // Test alarms skip this check, and a rejection on any attempt ends the loop at
                    // once.
                    if (!payload.IsTestAlarm && (distFromSite > (payload.MaxSiteDistance + currentPos.Accuracy)))
                    {
                        Log.Information("Site request to far away: Got help request (testAlarm={TestAlarm}) for alarmtype={Alarmtype} at site location ({Latitude}/{Longitude}) with maxSiteDistance={MaxSiteDistance}->siteDistance={SiteDistance}",
                            payload.IsTestAlarm,
                            alarmType,
                            payload.Latitude,
                            payload.Longitude,
                            payload.MaxSiteDistance,
                            distFromSite);
                        return false;
                    }

                    locationRetrievalCount++;

                    // Retry to retrieve if accuracy is low
                } while (currentPos.Accuracy>=200d && locationRetrievalCount< 5);

                Log.Information("Site request close enough: Got help request (testAlarm={TestAlarm}) for alarmtype={Alarmtype} at position ({Latitude}/{Longitude}) with maxSiteDistance={MaxSiteDistance}->siteDistance={SiteDistance}",
                    payload.IsTestAlarm,
                    alarmType,
                    payload.Latitude,
                    payload.Longitude,
                    payload.MaxSiteDistance,
                    distFromSite
                );

                // Mutates the caller's payload so the handler can reuse the measured position and
                // distance.
                payload.CurrentLatitude = currentPos.Latitude;
                payload.CurrentLongitude = currentPos.Longitude;
                payload.SiteDistance = distFromSite;
                return true;

            }
            catch(Exception ex)
            {
                Log.Error(ex,"ShouldHandleAlarm: Exception occurred --> do not handle alarm");
            }

            return false;
        }

        /// <summary>
        /// Tries up to 3 fixes, each cancelled after c_positionRetrievalTimeout. A cancelled
        /// attempt is retried, a null fix returns null at once, and other exceptions reach the
        /// caller. If all 3 attempts time out, the method returns null.
        /// </summary>
        private static async Task<Position> GetCurrentPosition()
        {
            Position currentPos = null;
            var retryCount = 3;
            do
            {
                try
                {
                    using var cancellationSource = new CancellationTokenSource();
                    cancellationSource.CancelAfter(TimeSpan.FromMilliseconds(c_positionRetrievalTimeout));
                    currentPos = await CrossGeolocator.Current.GetPositionAsync(cancelToken: cancellationSource.Token, includeHeading: false);

                    if (currentPos == null)
                    {
                        Log.Error("Could not retrieve current location --> do not handle alarm");
                        return null;
                    }

                    
                } 
                catch(TaskCanceledException)
                {
                    Log.Information("Position retrieval not completed within 200 ms -> retry");
                } 
                finally
                {
                    // Runs on every path, so each attempt, cancelled or not, uses up one retry.
                    retryCount--;
                }

            } while (currentPos == null && retryCount > 0);

            return currentPos;
        }




        /// <summary>
        /// Resends the engagement when one of the three tool flags changes, and only while an
        /// engagement proxy exists.
        /// </summary>
        private void OnFirstAiderInfoChanged(object sender, PropertyChangedEventArgs e)
        {
            if (m_updateProxy == null)
            {
                return;// not engaged anymore
            }

            if (e.PropertyName == nameof(FirstAiderInfo.LANROLIAAvailable) ||
                e.PropertyName == nameof(FirstAiderInfo.EmergencyBoxAvailable) ||
                e.PropertyName == nameof(FirstAiderInfo.O2Available))
            {
                m_updateProxy.AvailableTools = ModelHelpers.GetEngagementTools(Info);
                SendEngagementUpdateToServer();
                ClassLog.Information("Server notified about new available tools. Tools={Tools}", m_updateProxy.AvailableTools);
            }
        }


        /// <summary>
        /// IsValid stays false while the two coordinates are written one after the other, so the
        /// location is marked valid only once both hold the payload's values. A missing address
        /// triggers a geocoder lookup.
        /// </summary>
        private void UpdateSiteInfoFromAlarmPayload(AlarmPayload payload)
        {
            Info.SiteLocation.IsValid = false;
            Info.SiteLocation.Latitude= payload.Latitude;
            Info.SiteLocation.Longitude = payload.Longitude;
            Info.SiteAddress = payload.SiteAddress;
            Info.SiteLocation.IsValid = true;

            UpdateSiteAddressIfNecessary();
        }
        /// <summary>
        /// Same as the payload overload, and also copies the alarm message to SiteMessage.
        /// </summary>
        private void UpdateSiteInfoFromAlarmPayload(AlarmProxy alarmInfo)
        {
            Info.SiteLocation.IsValid = false;
            Info.SiteLocation.Latitude = alarmInfo.Position.Latitude;
            Info.SiteLocation.Longitude = alarmInfo.Position.Longitude;
            Info.SiteAddress = alarmInfo.SiteAddress;
            Info.SiteLocation.IsValid = true;

            Info.SiteMessage = alarmInfo.AlarmMessage;

            UpdateSiteAddressIfNecessary();
        }

        /// <summary>
        /// Ignores notifications while the location is invalid and reacts only to Latitude or
        /// Longitude changes. It recomputes the site distance and, while engaged, sends the new
        /// position and current tools.
        /// </summary>
        private void OnCurrentLocationChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            
            if (!m_currentPosition.Location.IsValid)
            {
                ClassLog.Debug("Got Position change notification but location is not valid");
                return;
            }

            if (propertyChangedEventArgs.PropertyName == nameof(LocationPoint.Latitude) ||
                propertyChangedEventArgs.PropertyName == nameof(LocationPoint.Longitude))
            {
                Info.CalculateSiteDistance();

                if (m_updateProxy != null)
                {
                    // Inform server that position has changed
                    m_updateProxy.Position.Latitude = m_currentPosition.Location.Latitude;
                    m_updateProxy.Position.Longitude = m_currentPosition.Location.Longitude;
                    m_updateProxy.AvailableTools = ModelHelpers.GetEngagementTools(Info);
                    SendEngagementUpdateToServer();
                }
            }
        }

        /// <summary>
        /// Chooses the test or real engagement service by the flag at call time and sends
        /// m_updateProxy as read when called. Callers do not wait for the Put.
        /// </summary>
        private async void SendEngagementUpdateToServer()
        {
            if (ConfigurationManager.ConfigurationManager.Instance.IsPendingAlarmATest)
            {
                await ServerCommunicationManager.Instance.TestAlarmEngagementService.Put(m_updateProxy);
            }
            else
            {
                await ServerCommunicationManager.Instance.AlarmEngagementService.Put(m_updateProxy);
            }
        }

        /// <summary>
        /// Only runs when the site address is empty; it then reverse-geocodes the site location
        /// and, if any address comes back, stores the first one's FullAddress. The lookup completes
        /// later, so SiteAddress may still be empty when this returns.
        /// </summary>
        private void UpdateSiteAddressIfNecessary()
        {
            if (!string.IsNullOrEmpty(Info.SiteAddress))
            {
                return;
            }

            ClassLog.Information("Site address is not given by server->try to get it from geolocator");

            //
            // No site address given (or not implemented by server) -> retrieve it from geolocator
            const string apiKeyForGeolocator = null; // Use default api key for android
            CrossGeolocator.Current.GetAddressesForPositionAsync(new Position(Info.SiteLocation.Latitude, 
                Info.SiteLocation.Longitude), apiKeyForGeolocator).ContinueWith(t =>
            {
                var addresses = t.Result;
                if (addresses == null)
                {
                    return;
                }

                var firstAddress = addresses.FirstOrDefault();
                if (firstAddress == null)
                {
                    return;
                }

                var address = new LocationAddress
                {
                    CountryName = firstAddress.CountryName,
                    Postalcode = firstAddress.PostalCode,
                    Sublocality = firstAddress.SubLocality,
                    Street = firstAddress.Thoroughfare,
                    Street2 = firstAddress.SubThoroughfare,
                    City = firstAddress.Locality,
                    AdminArea = firstAddress.AdminArea,
                    SubAdminArea = firstAddress.SubAdminArea,
                    IsValid = true,
                };

                Info.SiteAddress = address.FullAddress;
            });
        }

        /// <summary>
        /// Drops site location and address when the engagement ends.
        /// </summary>
        private void ClearPositionData()
        {
            Info.SiteLocation.Clear();
            Info.SiteAddress = null;
        }

        /// <summary>
        /// Starts a polling loop that is not awaited. Each call starts its own loop, and every loop
        /// ends once m_alarmPending is false.
        /// </summary>
        private void DoUpdateAlarmInfo()
        {
            Task.Factory.StartNew(async () =>
            {
                var configMgr = ConfigurationManager.ConfigurationManager.Instance;
                var serverMgr = ServerCommunicationManager.Instance;

                while (m_alarmPending)
                {
                    ClassLog.Debug("Checking if pending alarm still is active");

                    var alarmInfo = configMgr.IsPendingAlarmATest ? await serverMgr.TestAlarmService.Get(configMgr.PendingAlarmID) : await serverMgr.AlarmService.Get(configMgr.PendingAlarmID);

                    // A null reply is treated as a lost connection and retried after 10 seconds
                    // without ending help.
                    if (alarmInfo == null)
                    {
                        ClassLog.Debug("Check pending alarm failed: Connection lost -> waiting a while");
                        // in any case loop until alarm state is "Dismissed"
                        await Task.Delay(TimeSpan.FromSeconds(c_firstAiderUpdateConnectionLostDelay));
                        continue;
                    }

                    // The alarm type is pushed to AppControl on every successful poll, so a
                    // server-side type change reaches the UI within one poll interval.
                    AppControl.Instance.ChangeAlarmType(alarmInfo.Type.GetClientAlarmType());

                    // Any status other than Active ends the help and stops this loop.
                    if (alarmInfo.Status != AlarmStatus.Active)
                    {
                        AppControl.Instance.HelpNotNeededAnymore();
                        m_alarmPending = false;
                        break;
                    }

                    // Example: a site that moved by 0.05 in CalculateDistance units exceeds
                    // 30/1000 = 0.03, so the user sees a toast and the site info is replaced.
                    // Smaller moves only refresh the message.
                    if (LocationUtils.CalculateDistance(Info.SiteLocation.Latitude, Info.SiteLocation.Longitude, 
                        alarmInfo.Position.Latitude, alarmInfo.Position.Longitude)> c_minDistanceForSiteUpdate/1000d)
                    {
                        UserDialogs.Instance.Toast(AppResources.FirstAiderManager_Toast_SiteChaged, TimeSpan.FromSeconds(3));
                        UpdateSiteInfoFromAlarmPayload(alarmInfo);
                    }
                    else
                    {
                        Info.SiteMessage = alarmInfo.AlarmMessage;
                    }
                    

                    // in any case loop until alarm state is "Dismissed"
                    await Task.Delay(TimeSpan.FromSeconds(c_firstAiderUpdateDelay));
                }
            });
        }
    }




    /// <summary>
    /// Alarm payload extended with the first aider's position and site distance, which
    /// ShouldHandleAlarmPayload fills in on acceptance.
    /// </summary>
    [Serializable]
    public class FirstAiderPayload: AlarmPayload
    {
        public double CurrentLatitude { get; set; }
        public double CurrentLongitude { get; set; }
        /// <summary>
        /// Distance to the site as computed in ShouldHandleAlarmPayload, i.e. CalculateDistance
        /// times 1000.
        /// </summary>
        public double SiteDistance { get; set; }
    }
}
