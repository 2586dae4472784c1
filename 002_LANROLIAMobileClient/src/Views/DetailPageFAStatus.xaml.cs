/*
 * Shows the user's first aider status and lets them switch helping as a first aider and helping
 * abroad on or off. The page is its own binding context. The two help texts are computed from
 * flags on the ConfigurationManager singleton, so each toggle handler raises PropertyChanged by
 * hand afterwards. While the page is visible it listens to network and configuration changes and
 * routes them into HandleStateChanges, which recomputes CanActAsFirstAider, ReadyToReceiveAlarms
 * and CurrentState. OnAppearing attaches those listeners and OnDisappearing detaches them. The
 * three item buttons copy their Selected state into the shared FirstAiderInfo.
 */
using System;
using System.ComponentModel;
using Serilog;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using LANROLIA.MobileClient.AppControl;
using LANROLIA.MobileClient.ConfigurationManager;
using LANROLIA.MobileClient.LocationManagement;
using LANROLIA.MobileClient.Resources;
using LANROLIA.MobileClient.TelephonyManagement;

namespace LANROLIA.MobileClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DetailPageFAStatus : ContentPage
	{
		protected ILogger ClassLog { get; } = Log.ForContext<DetailPageFAStatus>();

        /// <summary>
        /// These two properties have no backing fields and no setters, so their names are kept here
        /// for raising change notifications after the underlying configuration flags are toggled.
        /// </summary>
        public const string HelpAsFirstAiderPropertyName = nameof(HelpAsFirstAider);
		public const string HelpInForeignCountryPropertyName = nameof(HelpInForeignCountry);

        private bool m_canActAsFirstAider;
        public const string CanActAsFirstAiderPropertyName = nameof(CanActAsFirstAider);
        
        private bool m_readyToReceiveAlarms;
        public const string ReadyToReceiveAlarmsPropertyName = nameof(ReadyToReceiveAlarms);

        private string m_currentState;
        public const string CurrentStatePropertyName = nameof(CurrentState);

        private readonly FirstAiderInfo m_firstAiderInfo;

		public DetailPageFAStatus()
		{
            // When AppControl has no Info, a fresh FirstAiderInfo is used instead. It is kept only
            // in this page's field and is not assigned back to AppControl.
            m_firstAiderInfo = AppControl.AppControl.Instance.FirstAider.Info;

            if(m_firstAiderInfo == null)
            {
                m_firstAiderInfo = new FirstAiderInfo();
            }

            InitializeComponent();

			// Set after InitializeComponent so the XAML bindings resolve against this page's own
			// properties.
			BindingContext = this;
		}

		public ConfigurationManager.ConfigurationManager ConfigMgr
        {
			get
			{
				return ConfigurationManager.ConfigurationManager.Instance;
			}
		}
        
		public TelephonyControl TelephonyControl
        {
			get
			{
				return TelephonyControl.Instance;
			}
		}

		/// <summary>
		/// Login state is checked first: a logged-out user sees the not-logged-in text even if
		/// DoHelpAsFirstAider is still true.
		/// </summary>
		public string HelpAsFirstAider
		{
			get
			{
				if (ConfigMgr.LoginState != ConfigurationManager.ConfigurationManager.ELoginState.eLoggedIn)
				{     
					return AppResources.FirstAiderStatus_HelpAsFirstAider_NoNotLoggedIn;
				}

				if (!ConfigMgr.DoHelpAsFirstAider)
				{
					return AppResources.FirstAiderStatus_HelpAsFirstAider_No;
				}

				return AppResources.FirstAiderStatus_HelpAsFirstAider_Yes;
			}
		}

		public string HelpInForeignCountry
		{
			get
			{
				if (!ConfigMgr.DoHelpAbroad)
				{
					return AppResources.FirstAiderStatus_ForeignCountry_No;
				}
                
				return AppResources.FirstAiderStatus_ForeignCountry_Yes;
			}
		}

        public bool CanActAsFirstAider
        {
            get
            {
                return m_canActAsFirstAider;
            }
            set
            {
                // Returning early on an unchanged value stops repeated HandleStateChanges calls
                // from raising redundant PropertyChanged events; the setters of
                // ReadyToReceiveAlarms and CurrentState work the same way.
                if(m_canActAsFirstAider == value)
                {
                    return;
                }

                m_canActAsFirstAider = value;
                OnPropertyChanged(CanActAsFirstAiderPropertyName);
            }
        }

        public FirstAiderInfo FirstAiderInfo
        {
            get
            {
                return m_firstAiderInfo;
            }
        }

        public bool ReadyToReceiveAlarms
        {
            get
            {
                return m_readyToReceiveAlarms;
            }
            set
            {
                if(m_readyToReceiveAlarms == value)
                {
                    return;
                }

                m_readyToReceiveAlarms = value;
                OnPropertyChanged(ReadyToReceiveAlarmsPropertyName);
            }
        }
        
        public string CurrentState
        {
            get
            {
                return m_currentState;
            }
            set
            {
                if(m_currentState == value)
                {
                    return;
                }

                m_currentState = value;
                OnPropertyChanged(CurrentStatePropertyName);
            }
        }

        #region Event handlers

        /// <summary>
        /// Switching on needs a confirmation and then background location permission, and the flag
        /// takes the permission result. Denying permission therefore leaves it false. Cancelling
        /// the dialog returns before logging or notifying. Switching off needs no confirmation.
        /// </summary>
        private async void OnHelpAsFirstAiderClicked()
        {
            if (!ConfigMgr.DoHelpAsFirstAider)
            {
                var confirmConfig = new ConfirmConfig()
                {
                    OkText = AppResources.BtnText_Yes,
                    CancelText = AppResources.BtnText_No,
                    Title = AppResources.FirstAiderStatus_ConfirmActAsFirstAider_Title,
                    Message = AppResources.FirstAiderStatus_ConfirmActAsFirstAider_Text
                };

                var result = await UserDialogs.Instance.ConfirmAsync(confirmConfig);
                if (!result)
                {
                    return;
                }

                ConfigMgr.DoHelpAsFirstAider = await LocationProvider.Instance.AskForBackgroundLocationPermissions();
            }
            else
            {
                ConfigMgr.DoHelpAsFirstAider = false;
            }

            ClassLog.Information("Help as first aider switch to {help}", ConfigMgr.DoHelpAsFirstAider);
            // Needed because HelpAsFirstAider is computed; without this the bound text would keep
            // showing the old value.
            OnPropertyChanged(HelpAsFirstAiderPropertyName);
        }

        private void OnHelpInForeignCountryClicked()
        {
            // Unlike HelpAsFirstAider, this toggles directly with no confirmation or permission
            // step.
            ConfigMgr.DoHelpAbroad = !ConfigMgr.DoHelpAbroad;

            ClassLog.Information("Help abroad switch to {help}", ConfigMgr.DoHelpAbroad);
            OnPropertyChanged(HelpInForeignCountryPropertyName);
        }

        private void OnEmergencyBoxClicked()
        {
			// Copies the button's current Selected state, so the stored flag follows whatever
			// state the button holds when the handler runs.
			FirstAiderInfo.EmergencyBoxAvailable = btnEmergencyBox.Selected;
        }

		private void OnO2Clicked()
        {
			FirstAiderInfo.O2Available = btnO2.Selected;
        }

		private void OnLANROLIAClicked()
        {
			FirstAiderInfo.LANROLIAAvailable = btnLANROLIA.Selected;
        }

		private async void OnActiveLabelClicked()
        {
            ClassLog.Information("Active label clicked");
            // Wrapping FASetStatus in a NavigationPage gives the modal page its own navigation
            // bar.
            await Navigation.PushModalAsync(new NavigationPage(new FASetStatus()));
        }

        private void OnNetworkStateChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only data connection changes matter here. nameof yields just "HasDataConnection", so
            // any NetworkState property with that name matches.
            if(e.PropertyName == nameof(TelephonyControl.Instance.NetworkState.HasDataConnection))
            {
                HandleStateChanges();
            }
        }
        
        private void OnConfigMgrPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // LoginState is matched as a literal string, so a rename of the property would not
            // be caught by the compiler.
            if(e.PropertyName == "LoginState" ||
               e.PropertyName == nameof(ConfigMgr.IsUserActive) ||
               e.PropertyName == nameof(ConfigMgr.RemainingInactivationDuration))
            {
                HandleStateChanges();
            }
        }

        #endregion

        /// <summary>
        /// CanActAsFirstAider holds if the user is logged in now or LastTimeUserWasLoggedIn is set.
        /// ReadyToReceiveAlarms needs a data connection plus LastTimeUserWasLoggedIn and ignores
        /// the current login state.
        /// </summary>
        void HandleStateChanges()
        {
            CanActAsFirstAider = (ConfigMgr.LoginState == LANROLIA.MobileClient.ConfigurationManager.ConfigurationManager.ELoginState.eLoggedIn ||
                                  ConfigMgr.LastTimeUserWasLoggedIn);
            ReadyToReceiveAlarms = TelephonyManagement.TelephonyControl.Instance.NetworkState.HasDataConnection &&
                                   ConfigMgr.LastTimeUserWasLoggedIn;
            if(ConfigMgr.IsUserActive)
            {
                CurrentState = AppResources.FirstAiderStatus_Status_Text_Active;
            }
            else
            {
                // The value is split as minutes into days, hours and minutes. With integer
                // minutes, 1565 gives days = 1565/24/60 = 1, leaving 125. That gives hours = 2,
                // leaving minutes = 5.
                var totalRemainingInactiveDuration = ConfigMgr.RemainingInactivationDuration;

                var days = totalRemainingInactiveDuration / 24 / 60;
                totalRemainingInactiveDuration -= (days * 24 * 60);
                var hours = totalRemainingInactiveDuration / 60;
                totalRemainingInactiveDuration -= (hours * 60);
                var minutes = totalRemainingInactiveDuration;

                // The inactive format string receives the arguments in the order days, hours,
                // minutes.
                CurrentState = String.Format(AppResources.FirstAiderStatus_Status_Text_Inactive, days, hours, minutes);
            }
        }

        #region Page Life cycle

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The bar colours are only applied when the flyout's detail is a NavigationPage. Both
            // resource keys must exist in the application resources, or the indexer lookup throws.
            if (App.FlyoutPage.Detail is NavigationPage nav)
            {
                nav.BarBackgroundColor = (Color)Application.Current.Resources["Color_Green_Dark"];
                nav.BarTextColor = (Color)Application.Current.Resources["Color_Text_OnGreen"];
            }

            // Detaching before attaching keeps repeated OnAppearing calls from adding the same
            // handler twice, which would run HandleStateChanges more than once per change.
            TelephonyManagement.TelephonyControl.Instance.NetworkState.PropertyChanged -= OnNetworkStateChanged;
            TelephonyManagement.TelephonyControl.Instance.NetworkState.PropertyChanged += OnNetworkStateChanged;

            ConfigMgr.PropertyChanged -= OnConfigMgrPropertyChanged;
            ConfigMgr.PropertyChanged += OnConfigMgrPropertyChanged;

            // Events only report later changes, so the displayed state is computed once here when
            // the page appears.
            HandleStateChanges();
        }

        protected override void OnDisappearing()
        {
            // The singletons would otherwise keep delegates to this page, holding it in memory and
            // running its handlers while it is hidden.
            TelephonyManagement.TelephonyControl.Instance.NetworkState.PropertyChanged -= OnNetworkStateChanged;
            ConfigMgr.PropertyChanged -= OnConfigMgrPropertyChanged;
            
            base.OnDisappearing();
        }


        /// <summary>
        /// Returning true consumes the back press, so instead of the default back navigation the
        /// menu switches the detail page to HOME.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            App.MenuPage.SelectDetailPage(MasterDetailPageMenuItem.HOME);
            return true;
        }
        
        #endregion
    }
}
