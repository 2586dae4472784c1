using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using Serilog;

namespace LANROLIA.MobileClient.ConfigurationManager
{
    /// <summary>
    /// Process-wide settings of the app. Persistent values live in a JSON file in the app's data
    /// folder (LocalApplicationData), so a new instance (a restart, a background receiver) reads
    /// what an earlier one wrote. Works without a Forms Application.
    /// </summary>
    public class ConfigurationManager : INotifyPropertyChanged
    {
        public enum ELoginState
        {
            eLoggedOut,
            eLoggingIn,
            eLoggedIn,
        }

        /// <summary>
        /// The state of this device's user in an alarm. States in which the user has accepted an
        /// alarm sort below OfferingHelp (FirstAiderManager.CheckIfHelpStillIsNeeded relies on it);
        /// OfferingHelp means an alarm is being offered and not answered yet; the last two are the
        /// states of a user who asked for help himself. None: no alarm.
        /// </summary>
        public enum EFirstAiderState
        {
            None,
            eHelping,
            OfferingHelp,
            eWeNeedHelp,
            eOnlyFirstAidersCalled,
        }

        /// <summary>
        /// Client side alarm type; NoAlarm stands for "no alarm" and is never sent.
        /// </summary>
        public enum EAlarmType
        {
            NoAlarm,
            eHeartProblems,
            eTrafficAccident,
            eDiveAccident,
            eEmergency,
        }

        /// <summary>
        /// The subset of the settings the background receivers (push messages, periodic update)
        /// need. Read with LoadMinimumSettings, written back with SaveMinimumSettings.
        /// </summary>
        public class MinimumSettings
        {
            /// <summary>
            /// Same value as ConfigurationManager.LastTimeUserWasLoggedIn.
            /// </summary>
            public bool LastTimeUserWasLoggedIn;

            public bool IsUserActive { get; set; }

            /// <summary>
            /// UTC ticks until which the user is inactive; 0 when active.
            /// </summary>
            public long InactiveUntilTicks { get; set; }

            public bool DoHelpAsFirstAider { get; set; }

            public bool DoHelpAbroad { get; set; }

            public bool LoginAtStartup { get; set; }

            public EFirstAiderState FirstAiderState { get; set; }

            public UserInformation UserInfo { get; set; }

            public string CurrentRegisteredAlarmISOCountryCode { get; set; }

            /// <summary>
            /// Same stored value as ConfigurationManager.CurrentRegisteredAlarmRegionSubscriptionId.
            /// </summary>
            public int CurrentRegisteredAlarmRegionSubscriptionId { get; set; }
        }

        private const string c_settingsFolder = "LANROLIA.MobileClient";
        private const string c_settingsFile = "settings.json";
        private const int c_inactivityCheckInterval = 60 * 1000; // ms

        private static readonly object s_instanceLock = new object();
        private static ConfigurationManager s_instance;

        public static ConfigurationManager Instance
        {
            get
            {
                lock (s_instanceLock)
                {
                    if (s_instance == null)
                    {
                        s_instance = new ConfigurationManager();
                    }
                    return s_instance;
                }
            }
        }

        /// <summary>
        /// The settings file: LocalApplicationData (from HOME on this machine)/LANROLIA.MobileClient/settings.json.
        /// </summary>
        public static string SettingsFilePath
        {
            get
            {
                var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                return System.IO.Path.Combine(folder, c_settingsFolder, c_settingsFile);
            }
        }

        protected static ILogger ClassLog { get; } = Log.ForContext<ConfigurationManager>();

        private readonly SettingsStore m_store;
        private readonly UserInformation m_userInfo;
        private readonly TestSettings m_testSettings;
        private Timer m_inactivityTimer;

        private ELoginState m_loginState = ELoginState.eLoggedOut;
        private bool m_applicationIsInForeground;

        /// <summary>
        /// Reads the settings file; a second instance sees everything an earlier one stored.
        /// Use Instance; the constructor is public so a restart can be simulated.
        /// </summary>
        public ConfigurationManager()
        {
            m_store = new SettingsStore(SettingsFilePath);
            m_userInfo = m_store.Get<UserInformation>(nameof(UserInfo), null) ?? new UserInformation();
            m_userInfo.Owner = this;
            m_testSettings = m_store.Get<TestSettings>(nameof(TestSettings), null) ?? new TestSettings();
            m_testSettings.PropertyChanged += (s, e) => m_store.Set(nameof(TestSettings), m_testSettings);
            UpdateInactivityTimer();
        }

        #region Login

        /// <summary>
        /// Not persisted: ServerCommunicationManager.Startup decides it at every start. Listeners
        /// compare against "LoginState", so that is the name raised.
        /// </summary>
        public ELoginState LoginState
        {
            get { return m_loginState; }
            set
            {
                if (m_loginState == value)
                {
                    return;
                }
                m_loginState = value;
                OnPropertyChanged("LoginState");
            }
        }

        public bool LastTimeUserWasLoggedIn
        {
            get { return m_store.Get(nameof(LastTimeUserWasLoggedIn), false); }
            set { SetStored(nameof(LastTimeUserWasLoggedIn), value); }
        }

        public bool LoginAtStartup
        {
            get { return m_store.Get(nameof(LoginAtStartup), true); }
            set { SetStored(nameof(LoginAtStartup), value); }
        }

        public UserInformation UserInfo => m_userInfo;

        internal void PersistUserInfo(UserInformation userInfo)
        {
            m_store.Set(nameof(UserInfo), userInfo);
            OnPropertyChanged(nameof(UserInfo));
        }

        #endregion

        #region Application state

        /// <summary>
        /// Kept by App.OnSleep/OnResume (and the platform's activity); not persisted.
        /// </summary>
        public bool ApplicationIsInForeground
        {
            get { return m_applicationIsInForeground; }
            set
            {
                if (m_applicationIsInForeground == value)
                {
                    return;
                }
                m_applicationIsInForeground = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set once the first-run wizard has been completed.
        /// </summary>
        public bool SetupWizardCompleted
        {
            get { return m_store.Get(nameof(SetupWizardCompleted), false); }
            set { SetStored(nameof(SetupWizardCompleted), value); }
        }

        public string DevicePhoneNumber
        {
            get { return m_store.Get<string>(nameof(DevicePhoneNumber), null); }
            set { SetStored(nameof(DevicePhoneNumber), value); }
        }

        /// <summary>
        /// Address of the backend, with a trailing slash. Empty until set; ServerCommunicationManager
        /// stores its default on first use.
        /// </summary>
        public string ServerBaseAddress
        {
            get { return m_store.Get(nameof(ServerBaseAddress), string.Empty); }
            set { SetStored(nameof(ServerBaseAddress), value); }
        }

        public bool EnableDebugMessages
        {
            get { return m_store.Get(nameof(EnableDebugMessages), false); }
            set { SetStored(nameof(EnableDebugMessages), value); }
        }

        /// <summary>
        /// Display name and the name of the platform's raw sound resource of each alarm sound.
        /// </summary>
        public List<Tuple<string, string>> AvailableAlarmSounds { get; } = new List<Tuple<string, string>>
        {
            Tuple.Create("Siren", "alarm_siren"),
            Tuple.Create("Bell", "alarm_bell"),
            Tuple.Create("Beeper", "alarm_beeper"),
        };

        public int SelectedAlarmSoundIdx
        {
            get
            {
                var idx = m_store.Get(nameof(SelectedAlarmSoundIdx), 0);
                return (idx >= 0 && idx < AvailableAlarmSounds.Count) ? idx : 0;
            }
            set { SetStored(nameof(SelectedAlarmSoundIdx), value); }
        }

        #endregion

        #region First aider

        public bool DoHelpAsFirstAider
        {
            get { return m_store.Get(nameof(DoHelpAsFirstAider), false); }
            set { SetStored(nameof(DoHelpAsFirstAider), value); }
        }

        public bool DoHelpAbroad
        {
            get { return m_store.Get(nameof(DoHelpAbroad), false); }
            set { SetStored(nameof(DoHelpAbroad), value); }
        }

        /// <summary>
        /// False while an inactivity period set through SetInactivity lasts.
        /// </summary>
        public bool IsUserActive => InactiveUntilTicks <= DateTime.UtcNow.Ticks;

        /// <summary>
        /// Whole minutes (rounded up) until the user is active again; 0 when active.
        /// </summary>
        public int RemainingInactivationDuration
        {
            get
            {
                var remaining = InactiveUntilTicks - DateTime.UtcNow.Ticks;
                return remaining <= 0 ? 0 : (int)Math.Ceiling(TimeSpan.FromTicks(remaining).TotalMinutes);
            }
        }

        private long InactiveUntilTicks => m_store.Get(nameof(MinimumSettings.InactiveUntilTicks), 0L);

        /// <summary>
        /// Makes the user inactive for the given minutes; 0 makes him active again.
        /// </summary>
        public void SetInactivity(int minutes)
        {
            var until = minutes <= 0 ? 0L : DateTime.UtcNow.AddMinutes(minutes).Ticks;
            m_store.Set(nameof(MinimumSettings.InactiveUntilTicks), until);
            ClassLog.Information("User inactive for {Minutes} min", minutes);
            UpdateInactivityTimer();
            OnPropertyChanged(nameof(IsUserActive));
            OnPropertyChanged(nameof(RemainingInactivationDuration));
        }

        /// <summary>
        /// While the user is inactive, the remaining time is announced every minute and the end of
        /// the period is noticed.
        /// </summary>
        private void UpdateInactivityTimer()
        {
            if (IsUserActive)
            {
                m_inactivityTimer?.Dispose();
                m_inactivityTimer = null;
                return;
            }
            if (m_inactivityTimer == null)
            {
                m_inactivityTimer = new Timer(OnInactivityTimer, null, c_inactivityCheckInterval, c_inactivityCheckInterval);
            }
        }

        private void OnInactivityTimer(object state)
        {
            if (IsUserActive)
            {
                SetInactivity(0);
                return;
            }
            OnPropertyChanged(nameof(RemainingInactivationDuration));
        }

        public string CurrentRegisteredAlarmISOCountryCode
        {
            get { return m_store.Get(nameof(CurrentRegisteredAlarmISOCountryCode), string.Empty); }
            set { SetStored(nameof(CurrentRegisteredAlarmISOCountryCode), value); }
        }

        public int CurrentRegisteredAlarmRegionSubscriptionId
        {
            get { return m_store.Get(nameof(MinimumSettings.CurrentRegisteredAlarmRegionSubscriptionId), 0); }
            set { SetStored(nameof(MinimumSettings.CurrentRegisteredAlarmRegionSubscriptionId), value); }
        }

        public EFirstAiderState FirstAiderState
        {
            get { return m_store.Get(nameof(FirstAiderState), EFirstAiderState.None); }
            set
            {
                if (SetStored(nameof(FirstAiderState), value))
                {
                    OnPropertyChanged(nameof(AlarmIsActive));
                }
            }
        }

        /// <summary>
        /// True while this device takes part in an alarm, as requester or as first aider.
        /// </summary>
        public bool AlarmIsActive => FirstAiderState != EFirstAiderState.None;

        /// <summary>
        /// Id of the alarm this first aider was asked to help in.
        /// </summary>
        public int PendingAlarmID
        {
            get { return m_store.Get(nameof(PendingAlarmID), 0); }
            set { SetStored(nameof(PendingAlarmID), value); }
        }

        public bool IsPendingAlarmATest
        {
            get { return m_store.Get(nameof(IsPendingAlarmATest), false); }
            set { SetStored(nameof(IsPendingAlarmATest), value); }
        }

        public bool PendingAlarmFromDirectMessage
        {
            get { return m_store.Get(nameof(PendingAlarmFromDirectMessage), false); }
            set { SetStored(nameof(PendingAlarmFromDirectMessage), value); }
        }

        /// <summary>
        /// Type of the current alarm (the own one, or the one this first aider helps in).
        /// </summary>
        public EAlarmType AlarmType
        {
            get { return m_store.Get(nameof(AlarmType), EAlarmType.NoAlarm); }
            set { SetStored(nameof(AlarmType), value); }
        }

        #endregion

        #region Own alarm (help requested by this device)

        /// <summary>
        /// Id of the alarm this device raised; 0 when none.
        /// </summary>
        public int RescueAlarmID
        {
            get { return m_store.Get(nameof(RescueAlarmID), 0); }
            set { SetStored(nameof(RescueAlarmID), value); }
        }

        public bool IsRescueAlarmATest
        {
            get { return m_store.Get(nameof(IsRescueAlarmATest), false); }
            set { SetStored(nameof(IsRescueAlarmATest), value); }
        }

        /// <summary>
        /// Key the server handed out for an alarm raised without login; empty for a logged-in alarm.
        /// </summary>
        public string RescueAlarmValidationKey
        {
            get { return m_store.Get(nameof(RescueAlarmValidationKey), string.Empty); }
            set { SetStored(nameof(RescueAlarmValidationKey), value); }
        }

        #endregion

        #region Test

        public bool TestMode
        {
            get { return m_store.Get(nameof(TestMode), false); }
            set { SetStored(nameof(TestMode), value); }
        }

        public bool SendAlarmSMS
        {
            get { return m_store.Get(nameof(SendAlarmSMS), false); }
            set { SetStored(nameof(SendAlarmSMS), value); }
        }

        public TestSettings TestSettings => m_testSettings;

        #endregion

        #region Background receivers

        /// <summary>
        /// Reads the settings the background receivers need: from the running instance if there is
        /// one, else straight from the settings file.
        /// </summary>
        public static MinimumSettings LoadMinimumSettings()
        {
            var store = s_instance?.m_store ?? new SettingsStore(SettingsFilePath);
            var settings = new MinimumSettings
            {
                LastTimeUserWasLoggedIn = store.Get(nameof(LastTimeUserWasLoggedIn), false),
                InactiveUntilTicks = store.Get(nameof(MinimumSettings.InactiveUntilTicks), 0L),
                DoHelpAsFirstAider = store.Get(nameof(DoHelpAsFirstAider), false),
                DoHelpAbroad = store.Get(nameof(DoHelpAbroad), false),
                LoginAtStartup = store.Get(nameof(LoginAtStartup), true),
                FirstAiderState = store.Get(nameof(FirstAiderState), EFirstAiderState.None),
                UserInfo = store.Get<UserInformation>(nameof(UserInfo), null) ?? new UserInformation(),
                CurrentRegisteredAlarmISOCountryCode = store.Get(nameof(CurrentRegisteredAlarmISOCountryCode), string.Empty),
                CurrentRegisteredAlarmRegionSubscriptionId = store.Get(nameof(MinimumSettings.CurrentRegisteredAlarmRegionSubscriptionId), 0),
            };
            settings.IsUserActive = settings.InactiveUntilTicks <= DateTime.UtcNow.Ticks;
            return settings;
        }

        /// <summary>
        /// Writes back what the receivers change: the inactivity and the alarm region registration.
        /// A running instance takes the values over and notifies its listeners.
        /// </summary>
        public static void SaveMinimumSettings(MinimumSettings settings)
        {
            var instance = s_instance;
            if (instance == null)
            {
                var store = new SettingsStore(SettingsFilePath);
                store.Set(nameof(MinimumSettings.InactiveUntilTicks), settings.InactiveUntilTicks);
                store.Set(nameof(CurrentRegisteredAlarmISOCountryCode), settings.CurrentRegisteredAlarmISOCountryCode);
                store.Set(nameof(MinimumSettings.CurrentRegisteredAlarmRegionSubscriptionId), settings.CurrentRegisteredAlarmRegionSubscriptionId);
                return;
            }

            if (instance.InactiveUntilTicks != settings.InactiveUntilTicks)
            {
                instance.m_store.Set(nameof(MinimumSettings.InactiveUntilTicks), settings.InactiveUntilTicks);
                instance.UpdateInactivityTimer();
                instance.OnPropertyChanged(nameof(IsUserActive));
                instance.OnPropertyChanged(nameof(RemainingInactivationDuration));
            }
            instance.CurrentRegisteredAlarmISOCountryCode = settings.CurrentRegisteredAlarmISOCountryCode;
            instance.CurrentRegisteredAlarmRegionSubscriptionId = settings.CurrentRegisteredAlarmRegionSubscriptionId;
        }

        /// <summary>
        /// Ends an inactivity period that has run out: the user counts as active again.
        /// </summary>
        public static void CheckInactivity(MinimumSettings settings)
        {
            if (settings.InactiveUntilTicks != 0 && settings.InactiveUntilTicks <= DateTime.UtcNow.Ticks)
            {
                ClassLog.Information("Inactivity period is over -> user is active again");
                settings.InactiveUntilTicks = 0;
            }
            settings.IsUserActive = settings.InactiveUntilTicks == 0;
        }

        #endregion

        /// <summary>
        /// Stores the value and raises PropertyChanged (under the key) when it
        /// changed. Returns whether it changed.
        /// </summary>
        private bool SetStored<T>(string key, T value)
        {
            if (EqualityComparer<T>.Default.Equals(m_store.Get(key, default(T)), value) && m_store.Contains(key))
            {
                return false;
            }
            m_store.Set(key, value);
            OnPropertyChanged(key);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
