using System;
using System.Linq;

using Acr.UserDialogs;
using Serilog;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LANROLIA.MobileClient.AppControl;
using LANROLIA.MobileClient.Resources;

namespace LANROLIA.MobileClient.Views
{
	/// <summary>
	/// Full screen map view to display information about nearest defibrillators
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FirstAiderFullMapPage : ContentPage
	{
		/// <summary>
		/// Class log
		/// </summary>
		private ILogger ClassLog { get; } = Log.ForContext<FirstAiderFullMapPage>();

		/// <summary>
		/// Main page in core application the user was on before opening the Get Aid page
		/// </summary>
		private AppControl.AppControl.MainPageState? _previousMainPageState;

		#region Constructors
		/// <summary>
		/// Constructor
		/// </summary>
		public FirstAiderFullMapPage()
		{
			InitializeComponent();

			BindingContext = this;

			// This runs after InitializeComponent because it needs MapView and BtnCar, which only
			// exist from then on.
			DefineTravelTypeDisplay();
		}
		#endregion

		/// <summary>
		/// User long pressed somewhere on map, ask for opening the default navigation app
		/// </summary>
		private void OnMapLongPressed()
		{
			// Without a route there is no emergency destination worth handing over, so a long
			// press does nothing.
			if (!MapView.Routes.Any())
			{
				return;
			}

			ClassLog.Information("Map long pressed");

			UserDialogs.Instance.Confirm(
				new ConfirmConfig
				{
					Title = AppResources.FirstAiderFullMap_OpenInDefaultNavigationApp_Title,
					Message = AppResources.FirstAiderFullMap_OpenInDefaultNavigationApp_Text,
					OnAction = OpenDefaultNavigationApp
				}
			);
		}

		/// <summary>
		/// User decided to open default navigation app by using <see cref="Plugin.ExternalMaps"/> plugin
		/// </summary>
		/// <param name="doOpen">True to open navigation app, false if cancel</param>
		private async void OpenDefaultNavigationApp(bool doOpen)
		{
			if (!doOpen)
			{
				ClassLog.Information("User decided not to open navigation app");
				return;
			}

			ClassLog.Information("User decided to open navigation app");

			// Navigation goes to the emergency site held by the map view, not to a defibrillator,
			// with the walking or driving choice the user last made.
			await Plugin.ExternalMaps.CrossExternalMaps.Current.NavigateTo(
				MapView.FirstAiderInfo.SiteAddress,
				MapView.FirstAiderInfo.SiteLocation.Latitude,
				MapView.FirstAiderInfo.SiteLocation.Longitude,
				MapView.FirstAiderInfo.HelpByFeet ? Plugin.ExternalMaps.Abstractions.NavigationType.Walking : Plugin.ExternalMaps.Abstractions.NavigationType.Driving
			);
		}

		#region Events
		/// <summary>
		/// Page is shown
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Change main page state: Download and upload must be banned
			// Only the first appearance captures the state: when the page appears again (after a
			// defibrillator info page) the current state is the map's own.
			_previousMainPageState ??= AppControl.AppControl.Instance.CurrentMainPageState;
			// The state captured just above is what OnClose restores, so the capture must happen
			// before this change.
			AppControl.AppControl.Instance.ChangeCurrentDisplayedMainPage(AppControl.AppControl.MainPageState.DisplayDefibrillatorMap);

			// Color the nav toolbar with green background and matching text
			var navigationPage = App.FlyoutPage.Navigation.ModalStack.Last() as NavigationPage;
			// This assumes the page is the root of the top modal NavigationPage; otherwise the
			// cast yields null and this line throws.
			navigationPage.BarBackgroundColor = (Color)Application.Current.Resources["Color_Green_Dark"];
			navigationPage.BarTextColor = (Color)Application.Current.Resources["Color_Text_OnGreen"];

			// Show nearest defibrillators
			MapView.OnViewAppeared();

			// User long pressed somewhere on map, ask for opening the default navigation app
			MapView.OnMapLongPressed -= OnMapLongPressed;
			// Removing before adding keeps the handler attached exactly once, even if OnAppearing
			// runs again without an OnDisappearing in between, so a long press never opens the
			// dialog twice.
			MapView.OnMapLongPressed += OnMapLongPressed;

			ClassLog.Debug("Page opened");
		}

		/// <summary>
		/// Page is closed
		/// </summary>
		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			MapView.OnMapLongPressed -= OnMapLongPressed;
			MapView.OnViewDisappeared();

			ClassLog.Debug("Page closed");
		}

		/// <summary>
		/// Switch between walk and driving view on map
		/// </summary>
		private void OnTravelTypeClicked(object sender, EventArgs e)
		{
			// Toggling the shared flag also changes the travel type used by both navigation
			// hand-offs.
			MapView.FirstAiderInfo.HelpByFeet = !MapView.FirstAiderInfo.HelpByFeet;

			DefineTravelTypeDisplay();
		}

		/// <summary>
		/// Define if car or pedestrian image has to be displayed for the change travel type option in app bar
		/// </summary>
		private void DefineTravelTypeDisplay()
		{
			if (MapView.FirstAiderInfo.HelpByFeet)
			{
				BtnCar.IconImageSource = "pedestrian_white.png";
			}
			else
			{
				BtnCar.IconImageSource = "car_white.png";
			}
		}

		/// <summary>
		/// Close page
		/// </summary>
		private async void OnClose(object sender, EventArgs e)
		{
			// Restore main page state
			AppControl.AppControl.Instance.ChangeCurrentDisplayedMainPage(_previousMainPageState.Value);

			// The state is restored before popping so the core app is back in its normal mode by
			// the time its page shows again.
			await Navigation.PopModalAsync();
		}

		/// <summary>
		/// Get the currently selected defibrillator and open default navigation app for the given address
		/// </summary>
		private async void OnGetSelectedDefibrillator(object sender, EventArgs e)
		{
			var defi = MapView.GetSelectedDefibrillator();

			if (defi == null)
			{
				ClassLog.Information("No defibrillator selected");

				return;
			}

			ClassLog.Information("Open navigation app and navigate to defibrillator at '{Lat}/{Lon}'", defi.DefibrillatorInfo.Latitude, defi.DefibrillatorInfo.Longitude);

			// Show this position in core app on defibrillator info page
			await Navigation.PushModalAsync(new NavigationPage(new DefibrillatorInfoPage(defi, true)));

			// The city is preferred and the zip code is only used when the city is null. For
			// example "Main St 5 Springfield", or "Main St 5 12345" without a city.
			var address =
				defi.DefibrillatorInfo.Street + " " +
				defi.DefibrillatorInfo.HouseNumber + " " +
				(defi.DefibrillatorInfo.City ?? defi.DefibrillatorInfo.ZipCode);

			// This runs only after the info page push has completed, so that page is waiting
			// underneath when the user comes back from the map app.
			await Plugin.ExternalMaps.CrossExternalMaps.Current.NavigateTo(
				address,
				defi.DefibrillatorInfo.Latitude,
				defi.DefibrillatorInfo.Longitude,
				MapView.FirstAiderInfo.HelpByFeet ? Plugin.ExternalMaps.Abstractions.NavigationType.Walking : Plugin.ExternalMaps.Abstractions.NavigationType.Driving
			);
		}

		#endregion
	}
}
