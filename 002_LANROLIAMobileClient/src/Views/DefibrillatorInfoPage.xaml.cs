/*
 * Shows one defibrillator's details in a modal page with a live distance to it, and can hand its
 * location to an external maps app. On appearing it saves the app's main-page state, switches that
 * state to the defibrillator view, colours the modal navigation bar, seeds the distance from the
 * view model and subscribes to position changes. On disappearing it unsubscribes. Each valid
 * position update recomputes the distance in metres, and closing restores the saved state before
 * popping the modal.
 */
using System;
using System.ComponentModel;
using System.Linq;
using LANROLIA.Common.PositionUtils;
using LANROLIA.MobileClient.AppControl;
using LANROLIA.MobileClient.LocationManagement;
using LANROLIA.MobileClient.Models;
using Plugin.ExternalMaps;
using Plugin.ExternalMaps.Abstractions;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class DefibrillatorInfoPage : ContentPage
  {
    public const string DefibrillatorInfoPropertyName = nameof(DefibrillatorInfo);

    public const string DistancePropertyName = nameof(Distance);

    /// <summary>
    /// Chooses walking instead of driving directions when the maps app is opened.
    /// </summary>
    private readonly bool _pedestrianMode;


    private DefibrillatorVM _defibrillatorInfo;


    private double _distance;


    private AppControl.AppControl.MainPageState _previousMainPageState;

    public DefibrillatorInfoPage(DefibrillatorVM defibrillatorVm, bool pedestrianMode)
    {
      DefibrillatorInfo = defibrillatorVm;
      _pedestrianMode = pedestrianMode;

      InitializeComponent();


      // Binding to the page itself lets the XAML read DefibrillatorInfo and Distance directly.
      BindingContext = this;
    }

    public DefibrillatorVM DefibrillatorInfo
    {
      get => _defibrillatorInfo;
      set
      {
        if (ReferenceEquals(_defibrillatorInfo, value)) return;
        _defibrillatorInfo = value;
        OnPropertyChanged(DefibrillatorInfoPropertyName);
      }
    }

    public string Distance
    {
      // _distance holds metres and F0 rounds to whole numbers, e.g. 234.6 gives "235 m".
      get => $"{_distance:F0} m";
      // The assigned value is ignored; any assignment only raises PropertyChanged so bindings
      // re-read the formatted _distance.
      set => OnPropertyChanged(DistancePropertyName);
    }

    private ILogger ClassLog { get; } = Log.ForContext<DefibrillatorInfoPage>();

    protected override void OnAppearing()
    {
      base.OnAppearing();

      // Saved before switching so OnClose can restore it.
      _previousMainPageState = AppControl.AppControl.Instance.CurrentMainPageState;
      AppControl.AppControl.Instance.ChangeCurrentDisplayedMainPage(AppControl.AppControl.MainPageState
        .DefibrillatorInfo);

      // Bar colours are applied only when the topmost modal page is a NavigationPage.
      if (App.FlyoutPage.Navigation.ModalStack.Last() is NavigationPage np)
      {
        np.BarBackgroundColor = (Color) Application.Current.Resources["Color_Green_Dark"];
        np.BarTextColor = (Color) Application.Current.Resources["Color_Text_OnGreen"];
      }

      // Both this value and the computed distance are scaled by 1000 to match the " m" suffix.
      _distance = DefibrillatorInfo.Distance * 1000d;
      Distance = string.Empty;

      LocationPoint position = LocationProvider.Instance.CurrentPosition.Location;
      // Removing before adding keeps a single subscription if the page appears more than once.
      position.PropertyChanged -= OnPositionChanged;
      position.PropertyChanged += OnPositionChanged;
    }

    protected override void OnDisappearing()
    {
      base.OnDisappearing();

      LocationProvider.Instance.CurrentPosition.Location.PropertyChanged -= OnPositionChanged;
    }

    private void OnPositionChanged(object sender, PropertyChangedEventArgs e)
    {
      // Changes to any other property are ignored.
      if (e.PropertyName != nameof(LocationPoint.IsValid) && e.PropertyName != nameof(LocationPoint.Latitude) &&
          e.PropertyName != nameof(LocationPoint.Longitude))
        return;
      LocationPoint position = LocationProvider.Instance.CurrentPosition.Location;
      // An invalid fix leaves the last shown distance in place.
      if (!position.IsValid) return;

      _distance = LocationUtils.CalculateDistance(position.Latitude, position.Longitude,
        DefibrillatorInfo.DefibrillatorInfo.Latitude, DefibrillatorInfo.DefibrillatorInfo.Longitude) * 1000d;
      Distance = string.Empty;
    }

    private async void OnNavigateTo()
    {
      ClassLog.Information("Open navigation app and navigate to '{Lat}/{Lon}'",
        DefibrillatorInfo.DefibrillatorInfo.Latitude, DefibrillatorInfo.DefibrillatorInfo.Longitude);

      // The label is street, house number and city, falling back to the zip code when City is
      // null.
      await CrossExternalMaps.Current.NavigateTo(
        $"{DefibrillatorInfo.DefibrillatorInfo.Street} {DefibrillatorInfo.DefibrillatorInfo.HouseNumber} {DefibrillatorInfo.DefibrillatorInfo.City ?? DefibrillatorInfo.DefibrillatorInfo.ZipCode}",
        DefibrillatorInfo.DefibrillatorInfo.Latitude, DefibrillatorInfo.DefibrillatorInfo.Longitude,
        _pedestrianMode ? NavigationType.Walking : NavigationType.Driving);
    }

    private async void OnClose(object sender, EventArgs e)
    {
      // Restored before popping so the main page state matches what was shown before.
      AppControl.AppControl.Instance.ChangeCurrentDisplayedMainPage(_previousMainPageState);

      await Navigation.PopModalAsync();
    }
  }
}
