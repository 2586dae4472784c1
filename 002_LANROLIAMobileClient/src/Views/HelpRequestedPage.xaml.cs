/*
 * Drives the screen shown while a help request is active, binding the XAML to its own properties
 * for the rescue site, the phone slider texts and a summary of the nearest first aider. On
 * appearing it subscribes to configuration and telephony property changes, which reposition the
 * phone slider, takes a wake lock and starts a background updater. On disappearing it unsubscribes
 * and disposes both. The nested updater polls the rescue manager's first aider list about once a
 * second on a thread-pool task and writes a summary into NextFirstAider, whose setter raises the
 * change that refreshes the view. The back button is swallowed, and ending the alarm requires a
 * confirmation dialog.
 */
using Acr.UserDialogs;
using LANROLIA.Common.PositionUtils;
using LANROLIA.MobileClient.AppControl;
using LANROLIA.MobileClient.ConfigurationManager;
using LANROLIA.MobileClient.LocationManagement;
using LANROLIA.MobileClient.Resources;
using LANROLIA.MobileClient.TelephonyManagement;
using MasterDetails.Controls;
using Serilog;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace LANROLIA.MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpRequestedPage : ContentPage
    {
        /// <summary>
        /// These names are passed to OnPropertyChanged. IntroText has no setter, so raising its
        /// name is how a change of slider position or test mode reaches the view.
        /// </summary>
        public const string IntroTexPropertyName = "IntroText";
        public const string NextFirstAiderPropertyName = "NextFirstAider";
        
        private readonly ILogger ClassLog = Log.ForContext<HelpRequestedPage>();
        
        private string m_nextFirstAider;
        /// <summary>
        /// Static, so at most one updater runs across page instances: OnAppearing creates it only
        /// when it is null, and OnDisappearing disposes and clears it.
        /// </summary>
        private static FirstAiderInfoUpdater s_infoUpdater; 
        private AppControlWakeLock m_wakeLock;

        public HelpRequestedPage()
        {
            InitializeComponent();
            // Binding to the page itself lets the XAML bind directly to the properties below.
            BindingContext = this;

            // Shown until the updater's first pass replaces it.
            NextFirstAider = AppResources.HelpRequest_NoFirstAiders;
        }

        public ConfigurationManager.ConfigurationManager ConfigManager
        {
            get { return ConfigurationManager.ConfigurationManager.Instance; }
        }

        public AppControl.AppControl AppControl
        {
            get { return LANROLIA.MobileClient.AppControl.AppControl.Instance; }
        }

        public LocationProvider LocationProvider
        {
            get { return LocationManagement.LocationProvider.Instance; }
        }

        public TelephonyControl TelControl
        {
            get { return TelephonyManagement.TelephonyControl.Instance; }
        }
        
        public string IntroText
        {
            get {
                // Picks one of four texts from test mode and slider side; for example, test mode
                // with an idle call (slider left) yields HelpRequest_IntroText_Test_NotConnected.
                if (ConfigManager.TestMode)
                {
                    return (PhoneControlSlider.SliderIsLeft)
                        ? AppResources.HelpRequest_IntroText_Test_NotConnected
                        : AppResources.HelpRequest_IntroText_Test;
                }
                else
                {
                    return (PhoneControlSlider.SliderIsLeft)
                        ? AppResources.HelpRequest_IntroText_NotConnected
                        : AppResources.HelpRequest_IntroText;
                }
            }
        }

        public LocationPoint SiteLocation
        {
            get { return AppControl.RescueManager.SiteLocation; }
        }

        public LocationAddress SiteAddress
        {
            get { return AppControl.RescueManager.SiteAddress; }
        }
        
        public string SliderTextRight
        {
            // The rescue phone number is inserted into the resource format string; SliderTextLeft
            // does the same with its own text.
            get { return string.Format(AppResources.HelpRequest_Slider_TextRight, AppControl.RescuePhoneNumber); }
        }
        
        public string SliderTextLeft
        {
            get { return string.Format(AppResources.HelpRequest_Slider_TextLeft,AppControl.RescuePhoneNumber); }
        }

        public bool NeedsTelephoneControl
        {
            get { return TelControl.IsTelephonyCallStateSupported; }
        }
        
        public string NextFirstAider
        {
            get { return m_nextFirstAider; }
            set
            {
                // The updater assigns this every second, so skipping equal values avoids a
                // PropertyChanged on each pass when nothing changed.
                if (value == m_nextFirstAider)
                    return;
                
                m_nextFirstAider = value;
                OnPropertyChanged(NextFirstAiderPropertyName);
            }
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            // Removing before adding keeps a single subscription even if OnAppearing runs twice
            // without OnDisappearing; removing a handler that is not attached does nothing.
            ConfigManager.PropertyChanged -= OnConfigChanged;
            ConfigManager.PropertyChanged += OnConfigChanged;
            
            TelephonyControl.Instance.PropertyChanged -= OnPhoneStateChanged;
            TelephonyControl.Instance.PropertyChanged += OnPhoneStateChanged;
            
            // Brings the slider in line with the current call state before any change event
            // arrives.
            DefinePhoneControlSliderPosition();

            // The wake lock is held only while the page is visible and is released in
            // OnDisappearing.
            if (m_wakeLock == null)
                m_wakeLock = AppControl.GetNewWakeLock();
            if (s_infoUpdater == null)
                s_infoUpdater = new FirstAiderInfoUpdater(this);
            
            ClassLog.Information("Page appearing");
        }

        private void OnConfigChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the foreground flag matters here; the slider is recomputed from the current
            // call state whenever that flag changes.
            if(e.PropertyName == nameof(ConfigManager.ApplicationIsInForeground))
                DefinePhoneControlSliderPosition();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            
            TelephonyControl.Instance.PropertyChanged -= OnPhoneStateChanged;
            ConfigManager.PropertyChanged -= OnConfigChanged;
            
            m_wakeLock?.Dispose(); m_wakeLock = null;
            // Dispose cancels and then waits for the loop to end. The loop checks cancellation
            // only between passes and its delay ignores the token, so this can block for about a
            // second.
            s_infoUpdater?.Dispose(); s_infoUpdater = null;

            ClassLog.Information("Page disappearing");
        }

        protected override bool OnBackButtonPressed()
        {
            ClassLog.Information("Back button declined");
            // Returning true consumes the back press, so the page is left through the end-alarm
            // flow instead.
            return true;
        }
        
        private void OnPhoneStateChanged(object sender, PropertyChangedEventArgs e)
        {
            // The slider update touches a view, so it is posted to the main thread rather than run
            // on the thread that raised the event.
            if (e.PropertyName == nameof(TelephonyControl.CallState))
                Device.BeginInvokeOnMainThread(DefinePhoneControlSliderPosition);
        }
        
        protected void DefinePhoneControlSliderPosition()
        {
            // Left means the call state is Idle; every other call state puts the slider on the
            // right.
            PhoneControlSlider.SliderIsLeft = TelephonyControl.Instance.CallState == TelephonyControl.ECallState.Idle;
            OnPropertyChanged(IntroTexPropertyName);
        }
        
        private void OnCloseTapped(object sender, System.EventArgs e)
        {
            OnEndAlarm();
        }
        
        private async void OnEndAlarm()
        {
            // Returns early when the user answers No or dismisses the dialog, leaving the alarm
            // running.
            if (!(await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                  {
                      OkText = AppResources.BtnText_Yes,
                      CancelText = AppResources.BtnText_No,
                      Title = AppResources.HelpRequest_RequestFinished_Title,
                      Message = AppResources.HelpRequest_RequestFinished_Text
                  },
                  default(CancellationToken?))))
                return;
            
            ClassLog.Information("Help not requested anymore");
            
            AppControl.AlarmFinished();
        }

        private void OnPhoneConnect(object sender, System.EventArgs e)
        {
            ClassLog.Information("Call rescue");
            // Starts the rescue call with the configured alarm type and the eWeNeedHelp state,
            // then refreshes the intro text and slider from the resulting call state.
            AppControl.CallRescue(ConfigManager.AlarmType, ConfigurationManager.ConfigurationManager.EFirstAiderState.eWeNeedHelp);
            
            OnPropertyChanged(IntroTexPropertyName);
            DefinePhoneControlSliderPosition();
        }
        
        private void OnPhoneDisconnect(object sender, System.EventArgs e)
        {
            ClassLog.Information("Disconnect phone");
            // On platforms that cannot end a call, nothing is hung up and the slider is only
            // recomputed from the current call state.
            if (TelControl.IsEndCallSupported)
                TelControl.EndCall();

            DefinePhoneControlSliderPosition();
            OnPropertyChanged(IntroTexPropertyName);
        }

        private async void OnShowFirstAiderDetails()
        {
            ClassLog.Information("Going show first aider details");
            // The details page is wrapped in a NavigationPage and pushed modally over this page.
            await Navigation.PushModalAsync(new NavigationPage(new FirstAiderDetails()));
        }

        /// <summary>
        /// Owns the background polling loop; it is created in OnAppearing and disposed in
        /// OnDisappearing.
        /// </summary>
        private class FirstAiderInfoUpdater: System.IDisposable
        {
            private readonly ILogger ClassLog = Log.ForContext<FirstAiderInfoUpdater>();
            
            private readonly HelpRequestedPage m_page;
            private readonly CancellationTokenSource m_cancelSource;
            private readonly CancellationToken m_cancelToken;
            private Task m_task;

            public FirstAiderInfoUpdater(HelpRequestedPage page)
            {
                m_page = page;
                m_cancelSource = new CancellationTokenSource();
                m_cancelToken = m_cancelSource.Token;
                // Task.Run starts the loop at once on the thread pool; the task is kept so Dispose
                // can wait for it.
                m_task = Task.Run(UpdateNextFirstAiderInfo);
            }

            public void Dispose()
            {
                // Order matters: cancel to stop the loop, wait for it to exit, and only then
                // dispose the token source it still reads.
                m_cancelSource.Cancel();
                m_task.Wait();
                m_cancelSource.Dispose();
            }

            private async Task UpdateNextFirstAiderInfo()
            {
                ClassLog.Information("Starting first aider update loop");
                
                while(!m_cancelToken.IsCancellationRequested)
                {
                    try
                    {
                        RescueManagerFirstAiderInfo closestAider = null;

                        foreach (var firstAiderInfo in m_page.AppControl.RescueManager.FirstAiderInfos)
                        {
                            // The candidate is replaced when none is chosen yet, when the current
                            // candidate is Helping, or when this aider is closer. For example,
                            // with [A 50m Helping, B 200m], A is replaced by B because A is
                            // Helping.
                            if (closestAider == null ||
                                closestAider.State == RescueManagerFirstAiderInfo.EFirstAiderState.Helping ||
                                closestAider.Distance > firstAiderInfo.Distance)
                                closestAider = firstAiderInfo;
                        }
                    
                        // An empty first aider list leaves closestAider null, which gives the
                        // no-first-aiders text.
                        if (closestAider == null)
                        {
                            m_page.NextFirstAider = AppResources.HelpRequest_NoFirstAiders;
                            ClassLog.Debug("No First-Aider close enough");
                        }
                        else if (closestAider.State == RescueManagerFirstAiderInfo.EFirstAiderState.Helping)
                        {
                            m_page.NextFirstAider = AppResources.HelpRequest_FirstAiderHelping;
                            ClassLog.Debug("First-Aider info updated. Closest aider in helping");
                        }
                        else
                        {
                            // Distance is shown in whole metres next to the travel time from
                            // LocationUtils; for example, 349.6 is shown as "350m".
                            m_page.NextFirstAider = $"{closestAider.Distance:0}m / {LocationUtils.GetAverageTimeFromDistance(closestAider.Distance, true):0}min";
                            ClassLog.Debug("First-Aider info updated. Closest aider in {Distance}", closestAider.Distance);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Errors are logged and the loop carries on, so one failed pass does not
                        // stop later updates.
                        ClassLog.Error(ex, "Updating the nearest first aider failed");
                    }

                    // Polling interval of one second; cancellation is noticed only after this
                    // delay ends.
                    await Task.Delay(1000);
                }
                
                ClassLog.Information("First aider update loop terminated");
            }
        }
    }
}
