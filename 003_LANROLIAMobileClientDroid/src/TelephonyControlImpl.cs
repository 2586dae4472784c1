/*
 * Connects the shared telephony abstraction to Android: it places calls and sends SMS through
 * intents or SmsManager, and keeps the TelephonyControl singleton updated with call state, country
 * code, rescue number and network state. Initialize waits one second, subscribes to configuration
 * changes, and then starts or stops the nested StateListener depending on whether the application
 * is in the foreground. While listening, StateListener polls every two seconds. Each poll maps the
 * Android call state and refreshes network state, and every fourth poll refreshes country info by
 * looking up a GPS fix in a bundled country database. Call refuses to dial unless the shared call
 * state is idle, so it relies on that polling being current.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LANROLIA.Common.Framework.CountryDB;
using LANROLIA.MobileClient.ConfigurationManager;
using LANROLIA.MobileClient.TelephonyManagement;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.Telephony;
using Android.Util;

using AndroidX.Core.App;
using AndroidX.Core.Content;

using Plugin.CurrentActivity;
using Plugin.Geolocator;

using Serilog;

using Xamarin.Essentials;

using Application = Android.App.Application;
using ConnectionProfile = Xamarin.Essentials.ConnectionProfile;
using Permission = Android.Content.PM.Permission;
using Process = Android.OS.Process;
using TelephonyManager = Android.Telephony.TelephonyManager;

namespace LANROLIA.MobileClient.Droid
{
    public class TelephonyControlImpl : ITelephonyControlImpl
    {
        /// <summary>
        /// The listener is created eagerly. Its constructor reads the telephony and connectivity
        /// managers from the application context and writes the phone number into TelephonyControl,
        /// so construction needs both the Android application context and the configuration to be
        /// available.
        /// </summary>
        public TelephonyControlImpl()
        {
            m_stateListener = new StateListener();
        }

        public void Initialize()
        {
            // The work runs on a background task and Initialize returns at once. The one-second
            // delay postpones both the subscription and the first listener decision, so polling
            // has not started when Initialize returns.
            Task.Factory.StartNew(async () =>
            {
                ClassLog.Debug("Initialize: initializing...");
                await Task.Delay(1000);
                ConfigurationManager.ConfigurationManager.Instance.PropertyChanged += OnConfigurationChanged;
                DefineListenerState();
                return;
            });
        }

        public void Call(string phoneNumber)
        {
            // This state is only as fresh as the last poll, up to two seconds old, and it stops
            // updating while the listener is stopped in the background.
            if (TelephonyControl.Instance.CallState != TelephonyControl.ECallState.Idle)
            {
                ClassLog.Error("Phone already busy. Cn NOT call phone number {PhoneNumber}", phoneNumber);
                return;
            }

            ClassLog.Information("Calling phone number {PhoneNumber}", phoneNumber);
            // ActionCall dials directly instead of opening the dialer. The intent is started from
            // the activity that CrossCurrentActivity currently tracks.
            var uri = Android.Net.Uri.Parse($"tel:{phoneNumber}");
            var intent = new Intent(Intent.ActionCall, uri);
            CrossCurrentActivity.Current.Activity.StartActivity(intent);
        }

        /// <summary>
        /// Call status comes from the polling listener. Ending a call is reported as unsupported,
        /// so callers should check IsEndCallFunctionSupported before calling EndCall.
        /// </summary>
        public bool IsCallStatusFunctionSupported => true;
        public bool IsEndCallFunctionSupported => false;

        public void EndCall()
        {
            ClassLog.Information("Ending phone call");
            DoEndCall();
        }

        private void DoEndCall()
        {
        }

        /// <summary>
        /// Opens the SMS app with the recipient and body prefilled instead of sending the message.
        /// A null message becomes empty, and a blank recipient gives a bare smsto: URI so the user
        /// picks the recipient. Failures are logged, not thrown.
        /// </summary>
        public void SendSms(string recipient, string message)
        {
            try
            {
                if (message == null)
                    message = string.Empty;

                var uri = string.IsNullOrWhiteSpace(recipient) ? Android.Net.Uri.Parse("smsto:") : Android.Net.Uri.Parse("smsto:" + recipient);
                var intent = new Intent(Intent.ActionSendto, uri);
                intent.PutExtra("sms_body", message);
                // SetFlags replaces any existing flags with ClearTop, and AddFlags then adds
                // NewTask. NewTask is needed because the activity is started from the application
                // context rather than from an activity.
                intent.SetFlags(ActivityFlags.ClearTop);
                intent.AddFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(intent);
            }
            catch (Exception x)
            {
                ClassLog.Error(x, "Exception while sending SMS");
            }
        }

        public bool CanSendSmsInBackground => true;

        /// <summary>
        /// Sends with no user interaction. DivideMessage splits text longer than one SMS into parts
        /// that go out as one multipart message. No sent or delivery intents are passed, so success
        /// is never reported, and exceptions are only logged.
        /// </summary>
        public void SendSmsInBackground(string recipient, string message)
        {
            try
            {
                var smsManager = SmsManager.Default;
                var parts = smsManager.DivideMessage(message);
                smsManager.SendMultipartTextMessage(recipient, null, parts, null, null);
            }
            catch (Exception x)
            {
                ClassLog.Error(x, "Exception during sending background SMS");
            }
        }

        private void OnConfigurationChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the foreground flag triggers a change; other configuration properties are
            // ignored.
            if (e.PropertyName == nameof(ConfigurationManager.ConfigurationManager.ApplicationIsInForeground))
            {
                DefineListenerState();
            }


        }

        /// <summary>
        /// Polling runs only while the app is in the foreground. StartListening ignores repeated
        /// calls while a loop is running, and StopListening only clears a flag, so the loop ends
        /// after its current delay.
        /// </summary>
        private void DefineListenerState()
        {
            if (ConfigurationManager.ConfigurationManager.Instance.ApplicationIsInForeground)
            {
                ClassLog.Debug("DefineListenerState: Starting listener");
                m_stateListener.StartListening();
                return;
            }

            ClassLog.Debug("DefineListenerState: Stopping listener");
            m_stateListener.StopListening();
        }

        protected ILogger ClassLog => m_classLog;

        public class StateListener
        {
            #region Private Constants

            /// <summary>
            /// Milliseconds between polls. With country info refreshed every fourth poll, that
            /// lookup happens roughly every eight seconds.
            /// </summary>
            private const int c_busyListeningInterval = 2000;

            #endregion

            #region Constructor

            public StateListener()
            {
                TelephonyManager = TelephonyManager.FromContext(Application.Context);
                ConnectivityManager = ConnectivityManager.FromContext(Application.Context);
                if (string.IsNullOrEmpty(ConfigurationManager.ConfigurationManager.Instance.DevicePhoneNumber))
                {
                    // When no number is configured, this readable placeholder is stored instead of
                    // an empty value.
                    TelephonyControl.Instance.PhoneNumber = "Not Present on SIM";
                }
                else
                {
                    TelephonyControl.Instance.PhoneNumber = ConfigurationManager.ConfigurationManager.Instance.DevicePhoneNumber;   
                }
            }

            #endregion

            #region Public Methods

            public void StartListening()
            {
                // This guard keeps a second call from starting another polling loop while one is
                // running. A loop runs on only while it is the last one started, so one left over
                // from a stop and start within its interval ends.
                if (m_listen)
                {
                    return;
                }

                m_listen = true;
                // Each start gets a new loop id, and the loop compares it with m_listenLoop on
                // every pass.
                var l_loop = Interlocked.Increment(ref m_listenLoop);

                Task.Factory.StartNew(async () =>
                {
                    // initial gather
                    await UpdateStates();

                    // The initial gather can run with a counter left over from an earlier loop and
                    // skip the country lookup. Resetting the counter here makes the first timed
                    // poll, two seconds later, always refresh country info.
                    _countryUpdateCounter = 0;
                    while (m_listen && l_loop == m_listenLoop)
                    {
                        await Task.Delay(c_busyListeningInterval);
                        await UpdateStates();
                    }
                });
            }

            public void StopListening()
            {
                m_listen = false;
            }

            #endregion

            #region Public Properties

            public TelephonyManager TelephonyManager { get; private set; } 
            public ConnectivityManager ConnectivityManager { get; private set; }

            #endregion

            #region Private Methods

            private async Task UpdateStates()
            {
                try
                {
                    // Any call state not matched below leaves the previous shared value unchanged.
                    var callState = TelephonyManager.CallState;

                    switch (callState)
                    {
                        case Android.Telephony.CallState.Idle:
                            TelephonyControl.Instance.CallState = TelephonyControl.ECallState.Idle;
                            break;
                        case Android.Telephony.CallState.Offhook:
                            TelephonyControl.Instance.CallState = TelephonyControl.ECallState.OffHook;
                            break;
                        case Android.Telephony.CallState.Ringing:
                            TelephonyControl.Instance.CallState = TelephonyControl.ECallState.Ringing;
                            break;
                    }

                    // The counter cycles 0, 1, 2, 3 and back to 0, so country info is refreshed on
                    // the first, fifth, ninth poll and so on.
                    if (_countryUpdateCounter == 0)
                    {
                        ClassLog.Debug("Updating country info");
                        await UpdateCountryInfo();
                    }

                    _countryUpdateCounter++;
                    if (_countryUpdateCounter == 4)
                        _countryUpdateCounter = 0;

                    ClassLog.Debug("Updating network state");
                    UpdateNetworkState(ConnectivityManager);

                    ClassLog.Debug("Phone state={State} at country={Country} and rescue number={No}", callState, TelephonyControl.Instance.CellularISOCountryCode, TelephonyControl.Instance.CellularRescueNumber);
                }
                catch (Exception x)
                {
                    // The exception is logged and swallowed so that one failed poll does not end
                    // the polling loop.
                    ClassLog.Fatal(x, "Exception during updating states");
                }

                return;
            }

            /// <summary>
            /// Always receives a CountryInfo, because GetCurrentCountryInfo returns a fallback
            /// instead of throwing.
            /// </summary>
            public async Task UpdateCountryInfo()
            {
                var countryInfo = await GetCurrentCountryInfo();
                var telephonyControl = TelephonyControl.Instance;
                telephonyControl.CellularISOCountryCode = countryInfo.IsoCode;
                telephonyControl.CellularRescueNumber = countryInfo.RescueNumber;
            }

            #endregion

            #region Public Static Methods

            /// <summary>
            /// Returns the country for the device's GPS position. If location permission is
            /// missing, no fix arrives within one second, or no country matches, the error goes to
            /// the Android log and the fallback code DEF with rescue number 112 is returned.
            /// </summary>
            public static async Task<CountryInfo> GetCurrentCountryInfo()
            {
                try
                {
                    if (Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>().Result != PermissionStatus.Granted)
                    {
                        throw new ApplicationException("Permission not given to read location");
                    }

                    var cancelSource = new CancellationTokenSource();
                    // The one-second cancellation bounds how long each poll can wait for a
                    // position.
                    cancelSource.CancelAfter(TimeSpan.FromSeconds(1.0));

                    var position = await CrossGeolocator.Current.GetPositionAsync(null, cancelSource.Token);
                    if (position == null)
                    {
                        throw new ApplicationException("No position found");
                    }

                    // The static lock ensures the shared database is loaded only once, even when
                    // several listeners or callers run at the same time, and it also serializes
                    // lookups on it.
                    lock (_lock)
                    {
                        if (_countryDb == null)
                        {
                            // The reader loads the countries.offmap asset through
                            // AppControlImpl.GetAssetAsStream, a cost paid only on the first
                            // lookup.
                            _countryDb = new CountryDBReader(() => AppControlImpl.GetAssetAsStream(c_countryMapName), c_countryMapName);
                            _countryDb.ReadDB();
                        }

                        var result = _countryDb.GetCountryForPosition(position.Latitude, position.Longitude);
                        if (result == null)
                        {
                            throw new ApplicationException($"No country info found for {position.Latitude}/{position.Longitude}");
                        }

                        return result;
                    }
                }
                catch (Exception x)
                {
                    Android.Util.Log.Error(c_tag, "Exception during GetCurrentCountryInfo", x);
                    return new CountryInfo { IsoCode = "DEF", RescueNumber = "112" };
                }
            }


            /// <summary>
            /// Passes a fresh snapshot to Assign on the existing shared NetworkState object instead
            /// of replacing the object itself.
            /// </summary>
            public static void UpdateNetworkState(ConnectivityManager manager = null)
            {
                TelephonyControl.Instance.NetworkState.Assign(GetNetworkState(manager));
            }

            /// <summary>
            /// The data, Wi-Fi and cellular flags come from Xamarin.Essentials Connectivity.
            /// Roaming is false on Wi-Fi; otherwise it is true when the active network lacks the
            /// NotRoaming capability. If an exception occurs, the partly filled snapshot is
            /// returned with any unset fields at their defaults.
            /// </summary>
            public static NetworkState GetNetworkState(ConnectivityManager manager = null)
            {
                var networkState = new NetworkState();
                try
                {
                    if (manager == null)
                        manager = ConnectivityManager.FromContext(Application.Context);

                    networkState.HasDataConnection = Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet;
                    networkState.IsWifiConnection = Xamarin.Essentials.Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi);
                    networkState.HasCellularConnection = Xamarin.Essentials.Connectivity.ConnectionProfiles.Contains(ConnectionProfile.Cellular);
                    networkState.Roaming = !networkState.IsWifiConnection && !manager.GetNetworkCapabilities(manager.ActiveNetwork).HasCapability(NetCapability.NotRoaming);
                }
                catch (Exception x)
                {
                    Android.Util.Log.Error("TelephonyControlImpl.StateListener", "Exception during network state retrieval." + x);
                }

                return networkState;
            }

            #endregion

            #region Properties

            private ILogger ClassLog => Serilog.Log.ForContext<StateListener>();

            #endregion

            #region Private Members

            /// <summary>
            /// Static and shared by all StateListener instances. It is created lazily under _lock
            /// on the first country lookup.
            /// </summary>
            private static CountryDBReader _countryDb;

            #endregion

            #region private Members

            /// <summary>
            /// m_listen is the stop flag the loop reads, and m_listenLoop holds the id of the most
            /// recently started loop.
            /// </summary>
            private bool m_listen;
            private int m_listenLoop;

            private const string c_tag = "StateListener";
            private const string c_countryMapName = "countries.offmap";

            #endregion

            #region Data Members

            private static object _lock = new object();
            /// <summary>
            /// Per-instance poll counter that runs from 0 to 3 and decides when country info is
            /// refreshed.
            /// </summary>
            private int _countryUpdateCounter;


            #endregion
        }

        #region Private Members

        private StateListener m_stateListener;
        private ILogger m_classLog = Serilog.Log.ForContext<TelephonyControlImpl>();

        #endregion

    }
}
