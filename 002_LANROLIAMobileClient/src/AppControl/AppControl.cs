using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using LANROLIA.MobileClient.LocationManagement;
using LANROLIA.MobileClient.Resources;
using LANROLIA.MobileClient.ServerCommunication;
using LANROLIA.MobileClient.TelephonyManagement;
using LANROLIA.MobileClient.Views;
using Serilog;
using Serilog.Events;
using Xamarin.Forms;
using static LANROLIA.MobileClient.ConfigurationManager.ConfigurationManager;

[assembly: InternalsVisibleTo("LANROLIA.Tests")]

namespace LANROLIA.MobileClient.AppControl
{
    /// <summary>
    /// The app's conductor: starts the parts of the app, places the call for help as the
    /// requester, and leads the first aider through an alarm (asked, helping, done), showing the
    /// pages of each step.
    /// </summary>
    public class AppControl : INotifyPropertyChanged
    {
        /// <summary>
        /// What the main (home) part of the app shows.
        /// </summary>
        public enum MainPageState
        {
            RequestHelp,
            RequestFirstAiderOnly,
            DisplayDefibrillatorMap,
            DefibrillatorInfo,
        }

        /// <summary>
        /// Emergency number of the GSM standard; dialled when the country's number is unknown.
        /// </summary>
        private const string c_defaultRescueNumber = "112";

        private static readonly object s_instanceLock = new object();
        private static AppControl s_instance;

        public static AppControl Instance
        {
            get
            {
                lock (s_instanceLock)
                {
                    if (s_instance == null)
                    {
                        s_instance = new AppControl();
                    }
                    return s_instance;
                }
            }
        }

        protected ILogger ClassLog { get; } = Log.ForContext<AppControl>();

        private readonly FirstAiderManager m_firstAiderManager;
        private readonly RescueManager m_rescueManager;
        private IAppControlImpl m_impl;
        private bool m_startedUp;
        private MainPageState m_currentMainPageState = MainPageState.RequestHelp;

        private AudioPlayerControl m_alarmSound;
        private AppControlWakeLock m_alarmWakeLock;
        /// <summary>
        /// The alarm page AppControl shows (ask for help, help requested, do help, not needed).
        /// </summary>
        private Page m_alarmPage;
        /// <summary>
        /// An alarm was offered in this run (e.g. the one whose notification started the app), so
        /// an offer found at startup is not one left over from before.
        /// </summary>
        private bool m_helpOfferedInThisRun;
        /// <summary>
        /// Help was requested in this run, or the request of the last run was found still
        /// running: a further call is a repeated one. A requester state found at startup without
        /// either is left over.
        /// </summary>
        private bool m_rescueCalledInThisRun;

        private AppControl()
        {
            m_firstAiderManager = new FirstAiderManager();
            m_rescueManager = new RescueManager();

            ConfigurationManager.ConfigurationManager.Instance.PropertyChanged += OnConfigurationChanged;
            TelephonyControl.Instance.PropertyChanged += OnTelephonyChanged;
            LocationProvider.Instance.PropertyChanged += OnLocationChanged;
        }

        /// <summary>
        /// The platform services; null while no platform registered them (then the features
        /// needing them do nothing).
        /// </summary>
        private IAppControlImpl Impl
        {
            get
            {
                if (m_impl == null)
                {
                    m_impl = DependencyService.Get<IAppControlImpl>();
                }
                return m_impl;
            }
        }

        public IFirstAider FirstAider => m_firstAiderManager;

        /// <summary>
        /// The first aider's alarm handling; the platform hands received alarms to
        /// OnAskForHelpForSite.
        /// </summary>
        public IFirstAiderControl FirstAiderControl => m_firstAiderManager;

        public IRescueManager RescueManager => m_rescueManager;

        #region Startup

        /// <summary>
        /// Starts telephony, server communication, location and the database sync, restores an
        /// alarm that was running when the app last ran, and shows the first-run wizard while the
        /// app is not set up. A second call does nothing.
        /// </summary>
        public void Startup()
        {
            if (m_startedUp)
            {
                return;
            }
            m_startedUp = true;
            ClassLog.Information("Starting up");

            var configMgr = ConfigurationManager.ConfigurationManager.Instance;
            ApplyLoggingLevel();
            configMgr.ApplicationIsInForeground = true;

            if (!configMgr.SetupWizardCompleted)
            {
                RunOnMainThread(ShowFirstRunWizard);
            }

            // Telephony's start blocks on the permission check, so nothing of this runs on the UI thread.
            Task.Run(async () =>
            {
                try
                {
                    TelephonyControl.Instance.Startup();
                    ServerCommunicationManager.Instance.Startup();
                    LocationProvider.Instance.Start();

                    if (await m_rescueManager.RestorePendingAlarm())
                    {
                        m_rescueCalledInThisRun = true;
                        RunOnMainThread(() => ShowAlarmPage(new HelpRequestedPage()));
                    }
                    else if (IsRequesterState(configMgr.FirstAiderState) && !m_rescueCalledInThisRun)
                    {
                        ResetAlarmState();
                    }

                    m_firstAiderManager.CheckIfHelpStillIsNeeded();
                    if (configMgr.FirstAiderState == EFirstAiderState.OfferingHelp && !m_helpOfferedInThisRun)
                    {
                        // The question was never answered (the app was closed meanwhile).
                        ClassLog.Information("Alarm offered before the restart was not answered -> dropped");
                        ResetAlarmState();
                    }

                    await DBSynchronisationManager.Instance.DoSync();
                }
                catch (Exception e)
                {
                    ClassLog.Error(e, "Exception during startup");
                }
            });
        }

        /// <summary>
        /// Shows the first-run wizard; finishing it marks the app as set up.
        /// </summary>
        internal void ShowFirstRunWizard()
        {
            WizardPage wizard = null;
            wizard = new WizardPage(() =>
            {
                // The wizard tells only a step it leaves; the step it closes on is told here.
                wizard.SelectedEntry?.PageControl?.WizardPageDeactivated();
                var configMgr = ConfigurationManager.ConfigurationManager.Instance;
                configMgr.SetupWizardCompleted = true;
                ClassLog.Information("First-run wizard completed");
                if (configMgr.DoHelpAsFirstAider)
                {
                    // As WizardNotKillApp explained: first aiders must be reachable in the background.
                    Impl?.EnsurePermissions();
                }
                RunOnMainThread(() => PopModalPage(wizard));
            }, false);
            wizard.Entries = FirstRunWizard.CreateEntries(Impl);
            PushModalPage(wizard);
        }

        private void ApplyLoggingLevel()
        {
            var levelSwitch = App.AppLoggingLevelSwitch;
            if (levelSwitch != null)
            {
                levelSwitch.MinimumLevel = ConfigurationManager.ConfigurationManager.Instance.EnableDebugMessages ?
                    LogEventLevel.Debug : LogEventLevel.Information;
            }
        }

        #endregion

        #region Main page

        public MainPageState CurrentMainPageState
        {
            get { return m_currentMainPageState; }
            private set
            {
                if (m_currentMainPageState == value)
                {
                    return;
                }
                m_currentMainPageState = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Records what the main part shows; switching between asking everyone and asking first
        /// aiders only also swaps the home page when it is shown.
        /// </summary>
        public void ChangeCurrentDisplayedMainPage(MainPageState state)
        {
            CurrentMainPageState = state;
            if (state != MainPageState.RequestHelp && state != MainPageState.RequestFirstAiderOnly)
            {
                return;
            }
            RunOnMainThread(() =>
            {
                var flyout = App.FlyoutPage;
                if (flyout == null)
                {
                    return;
                }
                // Only the home page itself is swapped; another page chosen in the menu stays.
                var current = (flyout.Detail as NavigationPage)?.RootPage ?? flyout.Detail;
                if (state == MainPageState.RequestHelp && current is DetailPageCallFirstAiders)
                {
                    flyout.Detail = new NavigationPage(new DetailPageCallHelp());
                }
                else if (state == MainPageState.RequestFirstAiderOnly && current is DetailPageCallHelp)
                {
                    flyout.Detail = new NavigationPage(new DetailPageCallFirstAiders());
                }
            });
        }

        /// <summary>
        /// True while a page is shown modally (an alarm, the wizard, a dialog page).
        /// </summary>
        public bool ModalPageIsDisplayed
        {
            get
            {
                var navigation = Application.Current?.MainPage?.Navigation;
                return m_alarmPage != null || (navigation != null && navigation.ModalStack.Count > 0);
            }
        }

        #endregion

        #region Requester

        /// <summary>
        /// The number to call for help: the test number in test mode, the event's number inside an
        /// event area, else the rescue service of the country the phone is in.
        /// </summary>
        public string RescuePhoneNumber
        {
            get
            {
                var configMgr = ConfigurationManager.ConfigurationManager.Instance;
                if (configMgr.TestMode)
                {
                    return configMgr.TestSettings.PhoneNumber ?? string.Empty;
                }
                var activeEvent = LocationProvider.Instance.ActiveEventAtCurrentPosition;
                if (activeEvent != null && !string.IsNullOrEmpty(activeEvent.PhoneNumber))
                {
                    return activeEvent.PhoneNumber;
                }
                var cellularNumber = TelephonyControl.Instance.CellularRescueNumber;
                return string.IsNullOrEmpty(cellularNumber) ? c_defaultRescueNumber : cellularNumber;
            }
        }

        /// <summary>
        /// Asks for help: calls the rescue number (not when only first aiders are called), sends
        /// the alarm SMS on the first call, alarms the first aiders around and shows the
        /// help-requested page.
        /// </summary>
        public void CallRescue(EAlarmType alarmType, EFirstAiderState state)
        {
            var configMgr = ConfigurationManager.ConfigurationManager.Instance;
            var alreadyRequested = IsRequesterState(configMgr.FirstAiderState) && m_rescueCalledInThisRun;
            m_rescueCalledInThisRun = true;
            ClassLog.Information("Call rescue: type={AlarmType}, state={State}, repeated={Repeated}", alarmType, state, alreadyRequested);

            configMgr.AlarmType = alarmType;
            configMgr.FirstAiderState = state;

            var number = RescuePhoneNumber;
            if (state == EFirstAiderState.eWeNeedHelp)
            {
                if (string.IsNullOrEmpty(number))
                {
                    ClassLog.Error("No rescue number to call");
                }
                else
                {
                    TelephonyControl.Instance.CallNumber(number);
                }
            }

            if (!alreadyRequested && configMgr.SendAlarmSMS)
            {
                SendAlarmSms();
            }

            m_rescueManager.Alarm(alarmType);

            if (!alreadyRequested)
            {
                RunOnMainThread(() => ShowAlarmPage(new HelpRequestedPage()));
            }
        }

        /// <summary>
        /// The alarm SMS (with the position) goes to the test number in test mode, else to the
        /// SMS numbers of the event area the phone is in.
        /// </summary>
        private void SendAlarmSms()
        {
            var configMgr = ConfigurationManager.ConfigurationManager.Instance;
            string[] recipients = null;
            if (configMgr.TestMode)
            {
                if (!string.IsNullOrEmpty(configMgr.TestSettings.PhoneNumber))
                {
                    recipients = new[] { configMgr.TestSettings.PhoneNumber };
                }
            }
            else
            {
                var activeEvent = LocationProvider.Instance.ActiveEventAtCurrentPosition;
                if (activeEvent != null && !activeEvent.DoNotSendSMS)
                {
                    recipients = activeEvent.SMSPhoneNumbersList;
                }
            }
            if (recipients == null)
            {
                return;
            }

            var message = AppResources.AlarmSMS_Text;
            var position = LocationProvider.Instance.CurrentPosition.Location;
            if (position.IsValid)
            {
                message += string.Format(CultureInfo.InvariantCulture, " {0:0.000000}, {1:0.000000}", position.Latitude, position.Longitude);
            }

            var telephony = TelephonyControl.Instance;
            foreach (var recipient in recipients.Where(r => !string.IsNullOrWhiteSpace(r)))
            {
                try
                {
                    ClassLog.Information("Sending alarm SMS to {Recipient}", recipient);
                    if (telephony.CanSendSmsInBackground)
                    {
                        telephony.SendSmsInBackground(recipient.Trim(), message);
                    }
                    else
                    {
                        telephony.SendSms(recipient.Trim(), message);
                    }
                }
                catch (Exception e)
                {
                    ClassLog.Error(e, "Alarm SMS to {Recipient} could not be sent", recipient);
                }
            }
        }

        /// <summary>
        /// The requester ends his alarm.
        /// </summary>
        public void AlarmFinished()
        {
            ClassLog.Information("Alarm finished by the requester");
            m_rescueManager.AlarmFinished();
            ResetAlarmState();
            CloseAlarmPage();
        }

        /// <summary>
        /// The own alarm was ended elsewhere (e.g. on another device of the user).
        /// </summary>
        internal void OwnAlarmEnded()
        {
            if (!IsRequesterState(ConfigurationManager.ConfigurationManager.Instance.FirstAiderState))
            {
                return;
            }
            ResetAlarmState();
            CloseAlarmPage();
        }

        #endregion

        #region First aider

        /// <summary>
        /// An alarm close by asks this first aider for help: rings, wakes the device, brings the
        /// app to the front and shows the question.
        /// </summary>
        public void AskForHelp(EAlarmType alarmType, bool isTest)
        {
            var configMgr = ConfigurationManager.ConfigurationManager.Instance;
            ClassLog.Information("Asking for help: type={AlarmType}, testAlarm={TestAlarm}", alarmType, isTest);
            configMgr.AlarmType = alarmType;
            configMgr.FirstAiderState = EFirstAiderState.OfferingHelp;
            m_helpOfferedInThisRun = true;

            m_firstAiderManager.NotifyAskingForHelp(alarmType, isTest);

            StopAlarmSignals();
            try
            {
                var sound = configMgr.AvailableAlarmSounds[configMgr.SelectedAlarmSoundIdx].Item2;
                m_alarmSound = new AudioPlayerControl(sound);
                m_alarmSound.Play();
            }
            catch (Exception e)
            {
                ClassLog.Error(e, "Alarm sound could not be played");
            }
            m_alarmWakeLock = GetNewWakeLock();
            Impl?.BringMainActivityToFront();

            RunOnMainThread(() => ShowAlarmPage(new AskForHelpPage()));
        }

        /// <summary>
        /// The first aider accepts the alarm and goes to the site.
        /// </summary>
        public void AcceptHelp()
        {
            ClassLog.Information("First aider accepts the alarm");
            StopAlarmSignals();
            CrossNotifications.Notification()?.Remove();
            ConfigurationManager.ConfigurationManager.Instance.FirstAiderState = EFirstAiderState.eHelping;
            m_firstAiderManager.NotifyIHelp();
            RunOnMainThread(() => ShowAlarmPage(new FirstAiderDoHelp()));
        }

        /// <summary>
        /// The first aider does not (or no longer) help.
        /// </summary>
        public void DeclineHelp()
        {
            ClassLog.Information("First aider declines the alarm");
            StopAlarmSignals();
            CrossNotifications.Notification()?.Remove();
            m_firstAiderManager.NotifyHelpDeclined();
            ResetAlarmState();
            CloseAlarmPage();
        }

        public void SiteReached()
        {
            ClassLog.Information("First aider reached the site");
            m_firstAiderManager.NotifySiteReached();
            ResetAlarmState();
            CloseAlarmPage();
        }

        /// <summary>
        /// The alarm this first aider helps in has ended.
        /// </summary>
        public void HelpNotNeededAnymore()
        {
            ClassLog.Information("Help is not needed anymore");
            StopAlarmSignals();
            CrossNotifications.Notification()?.Remove();
            ResetAlarmState();
            RunOnMainThread(() =>
            {
                FirstAiderNotNeededAnymore page = null;
                page = new FirstAiderNotNeededAnymore(() => RunOnMainThread(() => PopModalPage(page)));
                ShowAlarmPage(page);
                // The dialog closes itself; it is not an alarm page anymore.
                m_alarmPage = null;
            });
        }

        /// <summary>
        /// The type of the current alarm changed; the requester's change goes to the server.
        /// </summary>
        public void ChangeAlarmType(EAlarmType alarmType)
        {
            var configMgr = ConfigurationManager.ConfigurationManager.Instance;
            if (configMgr.AlarmType == alarmType)
            {
                return;
            }
            configMgr.AlarmType = alarmType;
            if (IsRequesterState(configMgr.FirstAiderState))
            {
                m_rescueManager.ChangeAlarmType(alarmType);
            }
        }

        private void StopAlarmSignals()
        {
            if (m_alarmSound != null)
            {
                m_alarmSound.StopPlay();
                m_alarmSound.Dispose();
                m_alarmSound = null;
            }
            m_alarmWakeLock?.Dispose();
            m_alarmWakeLock = null;
        }

        #endregion

        private static bool IsRequesterState(EFirstAiderState state)
        {
            return state == EFirstAiderState.eWeNeedHelp || state == EFirstAiderState.eOnlyFirstAidersCalled;
        }

        private static void ResetAlarmState()
        {
            var configMgr = ConfigurationManager.ConfigurationManager.Instance;
            configMgr.FirstAiderState = EFirstAiderState.None;
            configMgr.AlarmType = EAlarmType.NoAlarm;
        }

        #region Platform

        /// <summary>
        /// A new wake lock keeping the screen on until disposed; null without a platform.
        /// </summary>
        public AppControlWakeLock GetNewWakeLock()
        {
            return Impl?.CreateWakeLock();
        }

        /// <summary>
        /// The app's asset of that name; null when there is none.
        /// </summary>
        public Stream GetAssetStream(string filename)
        {
            return Impl?.GetAssetStream(filename);
        }

        /// <summary>
        /// Version and publisher as the platform reports them; without a platform the version of
        /// this assembly.
        /// </summary>
        public ApplicationInfo GetApplicationInfo()
        {
            var info = Impl?.GetApplicationInfo();
            if (info != null)
            {
                return info;
            }
            var version = typeof(AppControl).GetTypeInfo().Assembly.GetName().Version;
            return new ApplicationInfo
            {
                Version = version.ToString(3),
                VersionCode = version.Major * 10000 + version.Minor * 100 + version.Build,
            };
        }

        #endregion

        #region Pages

        /// <summary>
        /// Shows the page as the alarm page, in place of the alarm page shown before.
        /// </summary>
        private void ShowAlarmPage(Page page)
        {
            var previous = m_alarmPage;
            m_alarmPage = page;
            if (previous != null)
            {
                PopModalPage(previous);
            }
            PushModalPage(page);
        }

        private void CloseAlarmPage()
        {
            RunOnMainThread(() =>
            {
                var page = m_alarmPage;
                m_alarmPage = null;
                if (page != null)
                {
                    PopModalPage(page);
                }
            });
        }

        private void PushModalPage(Page page)
        {
            var navigation = Application.Current?.MainPage?.Navigation;
            if (navigation == null)
            {
                ClassLog.Error("No main page to show {Page} on", page.GetType().Name);
                return;
            }
            navigation.PushModalAsync(page).ContinueWith(t => ClassLog.Error(t.Exception, "Page could not be shown"),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Closes the page with the modal pages above it.
        /// </summary>
        private void PopModalPage(Page page)
        {
            var navigation = Application.Current?.MainPage?.Navigation;
            if (navigation == null)
            {
                return;
            }
            var index = navigation.ModalStack.ToList().IndexOf(page);
            if (index < 0)
            {
                return;
            }
            for (var count = navigation.ModalStack.Count - index; count > 0; count--)
            {
                navigation.PopModalAsync(count == 1).ContinueWith(t => ClassLog.Error(t.Exception, "Page could not be closed"),
                    TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Runs the action on the UI thread; without a running Forms application (a background
        /// receiver) there is nothing to show and it is skipped.
        /// </summary>
        private void RunOnMainThread(Action action)
        {
            if (Application.Current == null)
            {
                return;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    ClassLog.Error(e, "Exception on the UI thread");
                }
            });
        }

        #endregion

        #region Change notifications

        private void OnConfigurationChanged(object sender, PropertyChangedEventArgs e)
        {
            var configMgr = ConfigurationManager.ConfigurationManager.Instance;
            switch (e.PropertyName)
            {
                case nameof(ConfigurationManager.ConfigurationManager.EnableDebugMessages):
                    ApplyLoggingLevel();
                    break;
                case nameof(ConfigurationManager.ConfigurationManager.TestMode):
                    OnPropertyChanged(nameof(RescuePhoneNumber));
                    break;
                case nameof(ConfigurationManager.ConfigurationManager.DoHelpAsFirstAider):
                case nameof(ConfigurationManager.ConfigurationManager.DoHelpAbroad):
                case nameof(ConfigurationManager.ConfigurationManager.IsUserActive):
                    if (configMgr.LoginState == ELoginState.eLoggedIn)
                    {
                        UpdateAlarmRegistration();
                    }
                    break;
            }
        }

        /// <summary>
        /// Subscribes this first aider to the alarms of his region, or unsubscribes him, after he
        /// changed his availability.
        /// </summary>
        private static void UpdateAlarmRegistration()
        {
            var serverMgr = ServerCommunicationManager.Instance;
            if (ServerCommunicationManager.IsAlarmRegistrationNeeded())
            {
                _ = serverMgr.RegisterAlarmToCurrentRegion(true);
            }
            else
            {
                serverMgr.UnregisterAlarmFromCurrentRegion();
            }
        }

        private void OnTelephonyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == TelephonyControl.CellularRescueNumberPropertyName)
            {
                OnPropertyChanged(nameof(RescuePhoneNumber));
            }
        }

        private void OnLocationChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LocationProvider.ActiveEventAtCurrentPosition))
            {
                OnPropertyChanged(nameof(RescuePhoneNumber));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
