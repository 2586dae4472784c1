/*
 * Settings page that binds to itself, offers a play/stop preview of the selected alarm sound, and
 * lets the server address be edited once editing is unlocked. The edited address stays in
 * NewServerAddress and is written to the shared configuration singleton only when the page is
 * closed with Back. Closing also stops any running preview before the modal is popped. On
 * appearing, the top modal bar is recolored if it is a NavigationPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdvancedSettingsPage : ContentPage
    {
        /// <summary>
        /// Stays false until OnEnableServerAddressEdit sets it, and nothing on this page resets it.
        /// </summary>
        private bool m_ServerAddressChangeAllowed;

        /// <summary>
        /// Change notifications for ServerAddressChangeAllowed are raised under this name, so it
        /// must match the property name.
        /// </summary>
        public const string URLChangeAllowedPropertyName = nameof(ServerAddressChangeAllowed);

        private string _newServerAddress;
        public const string NewServerAddressPropertyName = nameof(NewServerAddress);

        protected ILogger ClassLog { get; } = Log.ForContext<AdvancedSettingsPage>();

        protected LANROLIA.MobileClient.AppControl.AudioPlayerControl m_player;
        public AdvancedSettingsPage()
        {
            // Runs before InitializeComponent and the BindingContext assignment, so bindings read
            // the configured address once they attach.
            NewServerAddress = ConfigManager.ServerBaseAddress;
            InitializeComponent();
            this.BindingContext = this;
        }

        public ConfigurationManager.ConfigurationManager ConfigManager
        {
            get
            {
                return ConfigurationManager.ConfigurationManager.Instance;
            }
        }

        public List<string> AlarmSounds
        {
            get
            {
                // A new list is built on each get, and ConvertAll keeps the order, so positions
                // match AvailableAlarmSounds.
                return ConfigManager.AvailableAlarmSounds.ConvertAll(s => s.Item1);
            }
        }
        public string NewServerAddress
        {
            get { return _newServerAddress; }
            set
            {
                // Equal values raise no PropertyChanged.
                if (_newServerAddress != value)
                {
                    _newServerAddress = value;
                    OnPropertyChanged(NewServerAddressPropertyName);
                }
            }
        }
        public bool ServerAddressChangeAllowed
        {
            get { return m_ServerAddressChangeAllowed; }
            set
            {
                if (m_ServerAddressChangeAllowed != value)
                {
                    m_ServerAddressChangeAllowed = value;
                    OnPropertyChanged(URLChangeAllowedPropertyName);
                }
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
           // An empty modal stack gives null from LastOrDefault, so the check fails and nothing is
           // recolored.
           if( App.FlyoutPage.Navigation.ModalStack.LastOrDefault() is NavigationPage)
            {
                 (App.FlyoutPage.Navigation.ModalStack.LastOrDefault() as NavigationPage).BarBackgroundColor =
                    (Color)Application.Current.Resources["Color_Grey_Dark"];
                (App.FlyoutPage.Navigation.ModalStack.LastOrDefault() as NavigationPage).BarTextColor =
                  (Color)Application.Current.Resources["Color_Text_OnWhite"];
            }
        }
        protected override bool OnBackButtonPressed()
        {
            OnBack();

            // OnBack pops the modal itself, so the platform must not handle Back as well.
            return true;
        }

        /// <summary>
        /// Because this is async void, OnBackButtonPressed returns before the pop finishes.
        /// </summary>
        private async void OnBack()
        {
            ClassLog.Information("advanced settings closed");
            // A sound preview still playing stops with the page.
            if (m_player != null)
            {
                OnPlayBtnClicked();
            }
            // An unchanged address is never written back to the configuration.
            if (ConfigManager.ServerBaseAddress != NewServerAddress)
            {
                //Change config only here
                ConfigManager.ServerBaseAddress = NewServerAddress;
            }

            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// A non-null m_player means a preview is playing, so each call flips between stopping and
        /// starting it.
        /// </summary>
        private void OnPlayBtnClicked()
        {
            if (m_player != null)
            {
                m_player.StopPlay();
                m_player.Dispose();
                m_player = null;
                PlayStopBtn.Selected = false;
            }
            else
            {
                // The sound source is Item2 of the tuple at SelectedAlarmSoundIdx; an index
                // outside the list throws here.
                m_player = new AppControl.AudioPlayerControl(ConfigManager.AvailableAlarmSounds[ConfigManager.SelectedAlarmSoundIdx].Item2);
                m_player.Play();
                PlayStopBtn.Selected = true;
            }
        }

        private void OnEnableServerAddressEdit(object sender, EventArgs e)
        {
            ServerAddressChangeAllowed = true;
        }
    }
}
