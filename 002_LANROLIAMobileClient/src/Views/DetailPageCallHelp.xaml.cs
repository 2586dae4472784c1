/*
 * Drives the emergency help page, which binds its XAML to its own properties and switches between
 * a default layout and an event layout. The event layout is used when the location provider
 * reports an active event at the current position and test mode is off. OnAppearing subscribes to
 * the app-control, configuration, network-state and location singletons, refreshes the derived
 * texts and applies the event state. OnDisappearing removes the same four handlers.
 * OnSizeAllocated sizes the cross graphic. The button and slider handlers start a rescue call,
 * open the defibrillator map, navigate to the closest defibrillator, or request first aiders only.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LANROLIA.Common;
using LANROLIA.MobileClient.AppControl;
using LANROLIA.MobileClient.ConfigurationManager;
using LANROLIA.MobileClient.Helpers;
using LANROLIA.MobileClient.LocationManagement;
using LANROLIA.MobileClient.Models;
using LANROLIA.MobileClient.Resources;
using LANROLIA.MobileClient.TelephonyManagement;
using Plugin.ExternalMaps;
using Plugin.ExternalMaps.Abstractions;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace LANROLIA.MobileClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DetailPageCallHelp : ContentPage
	{
		/// <summary>
		/// Backing field for CrossSize; it is recomputed on every size allocation.
		/// </summary>
		private double m_crossSize;
		public const string CrossSizePropertyName = "CrossSize";

		private double m_crossBarWidth;
		public const string CrossBarWidthPropertyName = "CrossBarWidth";

		public AppControl.AppControl ApplicationControl => AppControl.AppControl.Instance;
		public ConfigurationManager.ConfigurationManager ConfigMgr => ConfigurationManager.ConfigurationManager.Instance;

		#region Databindings
		/// <summary>
		/// The defaults of row 1 and span 3 match the non-event branch of
		/// UpdateDataFromActiveEvent, so the bar layout is right before the first update runs.
		/// </summary>
		private int m_horzCrossBarRow = 1;
		public const string HorzCrossBarRowPropertyName = "HorzCrossBarRow";

		private int m_horzCrossBarRowSpan = 3;
		/// <summary>
		/// The constant's value is the HorzCrossBarRowSpan property name, and that string is what
		/// change notifications for that property carry.
		/// </summary>
		public const string HorzCorssBarRowSpanPropertyName = "HorzCrossBarRowSpan";

		private bool m_isWithinEvent;
		public const string IsWithinEventPropertyName = "IsWithinEvent";

		private string m_eventType;
		public const string EventTypePropertyName = "EventType";

		private string m_eventName;
		public const string EventNamePropertyName = "EventName";

		private string m_eventPhoneNumber;
		public const string EventPhoneNumberPropertyName = "EventPhoneNumber";

		/// <summary>
		/// These two properties have no backing fields because their values are computed, so the
		/// page raises their change notifications by hand whenever an input changes.
		/// </summary>
		public const string CallingTextPropertyName = "CallingText";
		public const string IntroTextPropertyName = "IntroText";
		#endregion Databindings

		private ILogger ClassLog { get; } = Log.ForContext<DetailPageCallHelp>();

		public DetailPageCallHelp()
		{
			InitializeComponent();

			// Binding to the page itself lets XAML bindings resolve these properties, which are
			// notified through the page's own OnPropertyChanged.
			BindingContext = this;
		}

		public TelephonyManagement.NetworkState NetworkState => TelephonyControl.Instance.NetworkState;

		public double CrossSize
		{
			get { return m_crossSize; }
			set
			{
				// The equality guard skips notifications when the value is unchanged, which
				// matters because size allocation can run many times with the same result.
				if (m_crossSize == value) return;
				m_crossSize = value;
				OnPropertyChanged(CrossSizePropertyName);
			}
		}
		public double CrossBarWidth
		{
			get { return m_crossBarWidth; }
			set
			{
				if (m_crossBarWidth == value) return;
				m_crossBarWidth = value;
				OnPropertyChanged(CrossBarWidthPropertyName);
			}
		}

		public int HorzCrossBarRow
		{
			get { return m_horzCrossBarRow; }
			set
			{
				if (m_horzCrossBarRow == value) return;
				m_horzCrossBarRow = value;
				OnPropertyChanged(HorzCrossBarRowPropertyName);
			}
		}

		public int HorzCrossBarRowSpan
		{
			get { return m_horzCrossBarRowSpan; }
			set
			{
				if (m_horzCrossBarRowSpan == value) return;
				m_horzCrossBarRowSpan = value;
				OnPropertyChanged(HorzCorssBarRowSpanPropertyName);
			}
		}

		public bool IsWithinEvent
		{
			get { return m_isWithinEvent; }
			set
			{
				if (m_isWithinEvent == value) return;
				m_isWithinEvent = value;
				OnPropertyChanged(IsWithinEventPropertyName);
			}
		}

		public string EventType
		{
			get { return m_eventType; }
			set
			{
				if (m_eventType == value) return;
				m_eventType = value;
				OnPropertyChanged(EventTypePropertyName);
			}
		}

		public string EventName
		{
			get { return m_eventName; }
			set
			{
				if (m_eventName == value) return;
				m_eventName = value;
				OnPropertyChanged(EventNamePropertyName);
			}
		}

		public string EventPhoneNumber
		{
			get { return m_eventPhoneNumber; }
			set
			{
				if (m_eventPhoneNumber == value) return;
				m_eventPhoneNumber = value;
				OnPropertyChanged(EventPhoneNumberPropertyName);
			}
		}

		public string CallingText
		{
			get
			{
				// Inside an event the slider text carries no number; otherwise the app's rescue
				// phone number is formatted into the resource string.
				return IsWithinEvent
					? AppResources.CallHelp_Slider_TextRight_NoNumber
					: string.Format(AppResources.CallHelp_Slider_TextRight, AppControl.AppControl.Instance.RescuePhoneNumber);
			}
		}

		public string IntroText
		{
			get
			{
				// Four texts cover the combinations of test mode and SMS sending, and test mode
				// takes precedence.
				if (ConfigMgr.TestMode)
				{
					return ConfigMgr.SendAlarmSMS
						? AppResources.CallHelp_IntroText_Test
						: AppResources.CallHelp_IntroText_Test_NoSMS;
				}
				return ConfigMgr.SendAlarmSMS
					? AppResources.CallHelp_IntroText
					: AppResources.CallHelp_IntroText_NoSMS;
			}
			set { }
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// The navigation bar is only recolored when the flyout detail is a NavigationPage.
			if (App.FlyoutPage.Detail is NavigationPage navi)
			{
				navi.BarBackgroundColor =
					(Color)Xamarin.Forms.Application.Current.Resources["Color_Red_Dark"];
				navi.BarTextColor =
					(Color)Xamarin.Forms.Application.Current.Resources["Color_Text_OnRed"];
			}

			// Each subscription here must be matched by a removal in OnDisappearing, or the
			// singletons keep calling handlers on a hidden page and keep it referenced.
			ApplicationControl.PropertyChanged += OnAppControlPropertyChanged;
			ConfigMgr.PropertyChanged += OnConfigurationChanged;
			TelephonyControl.Instance.NetworkState.PropertyChanged += OnNetworkStateChanged;

			LocationProvider.Instance.PropertyChanged += OnLocationPropertyChanged;

			// The rescue number may have changed while the page was hidden, so the bound text is
			// refreshed on every appearance.
			OnPropertyChanged(CallingTextPropertyName);
			OnNetworkStateChanged(null, new PropertyChangedEventArgs("HasDataConnection"));

			UpdateDataFromActiveEvent();
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			
			// Get the width and height of the page. 
			var pageHeight = Height / 1.8;
			// This uses the Height and Width properties rather than the parameters. For example, a
			// 400×720 page gives 720/1.8 = 400 and 400 − 20 = 380, so CrossSize is 380 and
			// CrossBarWidth is 95.
			var pageWidth = Width - 20.0;
			
			CrossSize = Math.Min(pageHeight, pageWidth);
			CrossBarWidth = CrossSize * 0.25;
		}

		private void OnConfigurationChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only TestMode matters here, because it decides whether event data is shown at all.
			if (e.PropertyName == nameof(ConfigurationManager.ConfigurationManager.TestMode))
			{
				UpdateDataFromActiveEvent();
			}
		}

		private void OnAppControlPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(AppControl.AppControl.RescuePhoneNumber))
			{
				OnPropertyChanged(CallingTextPropertyName);
			}
		}

		private void OnNetworkStateChanged(object sender, PropertyChangedEventArgs e)
		{
		}

		private void OnLocationPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(LocationProvider.ActiveEventAtCurrentPosition))
			{
				UpdateDataFromActiveEvent();
			}
		}

		private void UpdateDataFromActiveEvent()
		{
			var position = LocationProvider.Instance;
			// Test mode suppresses the event layout even when the user is inside an event area.
			if ((position.ActiveEventAtCurrentPosition != null ) && !ConfigMgr.TestMode)
			{
				EventName = position.ActiveEventAtCurrentPosition.EventName;
				EventPhoneNumber = position.ActiveEventAtCurrentPosition.PhoneNumber;
				EventType = position.ActiveEventAtCurrentPosition.AreaType == Generated.AreaType.Event
					? AppResources.CallHelp_AreaType_Event
					: AppResources.CallHelp_AreaType_Facility;
				IsWithinEvent = true;
				// The event layout moves the horizontal bar to row 2 with span 2.
				HorzCrossBarRow = 2;
				HorzCrossBarRowSpan = 2;
			}
			else
			{
				IsWithinEvent = false;
				EventType = string.Empty;
				EventName = string.Empty;
				EventPhoneNumber = string.Empty;
				// EventType is assigned twice in this branch, and the second assignment raises no
				// notification because the value is already empty.
				EventType = string.Empty;
				HorzCrossBarRow = 1;
				HorzCrossBarRowSpan = 3;
			}
			// Both derived texts are re-announced after every update, since CallingText depends on
			// IsWithinEvent and IntroText depends on configuration.
			OnPropertyChanged(CallingTextPropertyName);
			OnPropertyChanged(IntroTextPropertyName);
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			LocationProvider.Instance.PropertyChanged -= OnLocationPropertyChanged;
			ApplicationControl.PropertyChanged -= OnAppControlPropertyChanged;
			TelephonyControl.Instance.NetworkState.PropertyChanged -= OnNetworkStateChanged;
			ConfigMgr.PropertyChanged -= OnConfigurationChanged;
		}
		
		private void OnSlideRightCompleted(object sender, System.EventArgs e)
		{
			// Start the calling process
			ClassLog.Information("!!! Calling help for: Emergency !!!");
			// The slider always raises an emergency alarm with the "we need help" first-aider
			// state.
			ApplicationControl.CallRescue(ConfigurationManager.ConfigurationManager.EAlarmType.eEmergency, ConfigurationManager.ConfigurationManager.EFirstAiderState.eWeNeedHelp);
		}

		/// <summary>
		/// Returning true consumes the hardware back press, so the page stays in place.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			// Prevent going to the main page
			return true;
		}

		private async void OnOptionLockToggled(object sender, System.EventArgs e)
		{
			// For an animation first set the anchor point, then do the animation
			BtnOptionLock.AnchorY = 0;
			await BtnOptionLock.ScaleYTo(0, 400, Easing.SinIn);
			// Wait two seconds then restore the settings button
			await Task.Delay(2000);
			await BtnOptionLock.ScaleYTo(1, 400, Easing.SinOut);
		}

		private async void OnGetClosestLANROLIA(object sender, System.EventArgs e)
		{
			var curPos = LocationProvider.Instance.CurrentPosition.Location;
			// The database is queried for the defibrillator closest to the current position.
			var closestLanrolia = await App.Database.DefibrillatorInformation.GetClosestDefibrillators(curPos.Latitude, curPos.Longitude, curPos.Latitude, curPos.Longitude, 1, 10000.0);
			// A null or empty result is logged, and the handler returns without opening any page.
			if (closestLanrolia == null || !closestLanrolia.Any())
			{
				ClassLog.Information("No closest defibrillator found in db for coordinates '{Lat}/{Lon}'", curPos.Latitude, curPos.Longitude);
				return;
			}
			var defi = closestLanrolia.First();

			ClassLog.Information("Open navigation app and navigate to '{Lat}/{Lon}'", defi.DefibrillatorInfo.Latitude, defi.DefibrillatorInfo.Longitude);
			// The info page is pushed modally first, and then the external maps app is asked for
			// driving directions. The address label falls back to the zip code when the city is
			// null.
			await Navigation.PushModalAsync(new NavigationPage(new DefibrillatorInfoPage(defi, true)));
			await CrossExternalMaps.Current.NavigateTo($"{defi.DefibrillatorInfo.Street} {defi.DefibrillatorInfo.HouseNumber} {defi.DefibrillatorInfo.City ?? defi.DefibrillatorInfo.ZipCode}", defi.DefibrillatorInfo.Latitude, defi.DefibrillatorInfo.Longitude, NavigationType.Driving);
		}

		private async void OnShowLANROLIAMap(object sender, System.EventArgs e)
		{
			ClassLog.Information("Open get next LANROLIA");
			await Navigation.PushModalAsync(new NavigationPage(new FirstAiderFullMapPage()));
		}
		
		private async void OnCallFirstAidersOnly(object sender, System.EventArgs e)
		{
			// Debug mode skips the login check; otherwise a user who is not logged in only gets an
			// alert.
			if (!CommonHelpers.IsDebugMode() && (ConfigurationManager.ConfigurationManager.Instance.LoginState != ConfigurationManager.ConfigurationManager.ELoginState.eLoggedIn))
			{
				await UserDialogs.Instance.AlertAsync(
					new AlertConfig()
						.SetTitle(AppResources.CallHelp_NotLoggedIn_Title)
						.SetMessage(AppResources.CallHelp_NotLoggedIn_Text));
				return;
			}
			ClassLog.Information("Open calling first aiders only");
			// The main-page state changes instead of a page being pushed, so app control decides
			// what is displayed.
			ApplicationControl.ChangeCurrentDisplayedMainPage(AppControl.AppControl.MainPageState.RequestFirstAiderOnly);
		}
	}
}
