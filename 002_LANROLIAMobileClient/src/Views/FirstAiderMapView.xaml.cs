/*
 * Shows a map around the device position with the first aider's site, a route to it, and up to 100
 * nearby defibrillators, and the XAML binds to the view itself. Assigning MapRegion clears the
 * pins and starts a background database query around the region centre; the defibrillator pins it
 * builds are added back on the main thread. OnViewAppeared subscribes to network, site location,
 * own position and first-aider info changes, and each relevant change re-centres the map through
 * ResetMapView and then rebuilds the start pin, site pin and route in AddRouteToSite.
 * OnViewDisappeared detaches those handlers. Pin selection and callout clicks track the chosen
 * defibrillator and open its detail page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using LANROLIA.Common.PositionUtils;
using LANROLIA.MobileClient.AppControl;
using LANROLIA.MobileClient.Helpers;
using LANROLIA.MobileClient.LocationManagement;
using LANROLIA.MobileClient.Models;
using LANROLIA.MobileClient.TelephonyManagement;
using Serilog;
using TK.CustomMap;
using TK.CustomMap.Overlays;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using LANROLIA.Common.ViewHelpers;

namespace LANROLIA.MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirstAiderMapView : ContentView, IManagedContentView
    {
        #region ContentView implementation

        /// <summary>
        /// Gets the logging interface.
        /// </summary>
        /// <value>The class log.</value>
        protected Serilog.ILogger ClassLog { get; } = Log.ForContext<FirstAiderMapView>();
        #endregion

        #region Properties
        /// <summary>
        /// Raised by MapClickedCommand and MapLongPressedCommand; the tapped position is not passed
        /// on.
        /// </summary>
        public event Action OnMapClicked;
        public event Action OnMapLongPressed;
        public const string MapRegionPropertyName = "MapRegion";
        /// <summary>
        /// Starting region of 100 m around latitude/longitude 0/0, kept until ResetMapView assigns
        /// one from a valid position.
        /// </summary>
        private MapSpan m_mapRegion = MapSpan.FromCenterAndRadius(new Position(0, 0), Distance.FromMeters(100));
        public const string PinsPropertyName = "Pins";
        /// <summary>
        /// Holds the start pin, the site pin and the defibrillator pins together;
        /// RefreshVisibleDefibrillators clears it and refills it in that order.
        /// </summary>
        private ObservableCollection<TK.CustomMap.TKCustomMapPin> m_pins = new ObservableCollection< TK.CustomMap.TKCustomMapPin> ();
        public const string RoutesPropertyName = "Routes";
        private ObservableCollection<TK.CustomMap.Overlays.TKRoute> m_routes = new ObservableCollection<TK.CustomMap.Overlays.TKRoute>();
        
        /// <summary>
        /// Set from the network state in the constructor and in OnInternetConnectionChanged;
        /// AddRouteToSite adds a route only while it is true.
        /// </summary>
        private bool m_internetPresent = false;
        public const string InternetPresentPropertyName = "InternetPresent";

        /// <summary>
        /// Falls back to a new empty FirstAiderInfo when the app control has none, so the
        /// FirstAiderInfo property itself is never null.
        /// </summary>
        private readonly FirstAiderInfo _firstAiderInfo;
        /// <summary>
        /// Gets the first aider information.
        /// </summary>
        /// <value>The first aider information.</value>
        public FirstAiderInfo FirstAiderInfo { get => _firstAiderInfo; }

        /// <summary>
        /// Created lazily by AddRouteToSite and reused on later calls; RefreshVisibleDefibrillators
        /// re-adds them after clearing Pins.
        /// </summary>
        private TKCustomMapPin _startPin;
        private TKCustomMapPin _targetPin;

        /// <summary>
        /// Gets or sets the map region.
        /// </summary>
        /// <value>The map region.</value>
        public MapSpan MapRegion
        {
            get => m_mapRegion;
            set
            {
                // Assigning an equal span does nothing, so no pin reset and no new query happen.
                if (m_mapRegion == value)
                {
                    return;
                }
                m_mapRegion = value;
                OnPropertyChanged(MapRegionPropertyName);
                // Every region change clears the pins and, unless a query is already running,
                // starts a new defibrillator query for the new area.
                RefreshVisibleDefibrillators();
            }
        }

        /// <summary>
        /// Gets or sets the pins.
        /// </summary>
        /// <value>The pins.</value>
        public ObservableCollection<TKCustomMapPin> Pins
        {
            get => m_pins;
            set
            {
                // Only replacing the collection raises a notification here; adding or removing
                // items is reported by the collection itself.
                if (m_pins != value)
                {
                    m_pins = value;
                    OnPropertyChanged(PinsPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the routes.
        /// </summary>
        /// <value>The routes.</value>
        public ObservableCollection<TK.CustomMap.Overlays.TKRoute> Routes
        {
            get => m_routes;
            set
            {
                if (m_routes != value)
                {
                    m_routes = value;
                    OnPropertyChanged(RoutesPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:LANROLIA.MobileClient.Views.FirstAiderMapView"/> internet present.
        /// </summary>
        /// <value><c>true</c> if internet present; otherwise, <c>false</c>.</value>
        public bool InternetPresent
        {
            get => m_internetPresent;
            set
            {
                if (m_internetPresent == value) return;
                m_internetPresent = value;
                OnPropertyChanged(InternetPresentPropertyName);
            }
        }

        /// <summary>
        /// Gets the map clicked command.
        /// </summary>
        /// <value>The map clicked command.</value>
        public Command<Position> MapClickedCommand
        {
            get
            {
                // Each get builds a new command; the tapped position is ignored and only the event
                // is raised.
                return new Command<Position>((Position positon) =>
                {
                    OnMapClicked?.Invoke();
                });
            }
        }

        /// <summary>
        /// Gets the map long pressed command.
        /// </summary>
        /// <value>The map long pressed command.</value>
        public Command<Position> MapLongPressedCommand
        {
            get
            {
                return new Command<Position>((Position positon) =>
                {
                    OnMapLongPressed?.Invoke();
                });
            }
        }

        /// <summary>
        /// Gets the selected defibrillator.
        /// </summary>
        /// <value>The selected pin.</value>
        public TKCustomMapPin SelectedDefibrillator => _currentSelectedPin;
        /// <summary>
        /// Set by OnPinSelected and by each refresh, which swaps in the new pin object that has the
        /// same ID.
        /// </summary>
        private TKCustomMapPin _currentSelectedPin;
        /// <summary>
        /// Result of the last query; null before the first one finishes, and replaced from the
        /// background task.
        /// </summary>
        private List<DefibrillatorVM> _currentDefis;
        /// <summary>
        /// Passed as the maximum count to the defibrillator query.
        /// </summary>
        private const int MaxDisplayedDefis = 100;

        public DefibrillatorVM GetSelectedDefibrillator()
        {
            // Without a completed refresh that found defibrillators no pin is selected, so there is
            // none to give.
            if (_currentDefis == null || _currentSelectedPin == null)
            {
                return null;
            }
            // Pins carry DefibrillatorId.ToString() as their ID, so matching compares those
            // strings.
            var selectedDefi = _currentDefis.FirstOrDefault(d => d.DefibrillatorInfo.DefibrillatorId.ToString() == _currentSelectedPin.ID);
            if (selectedDefi == null)
            {
                // Happens when the selected pin's defibrillator is not in the latest result,
                // because a refresh keeps the old selection when no new pin has its ID.
                ClassLog.Error("GetSelectedDefibrillator: Defibrillator with id {ID} not found", _currentSelectedPin.ID);
                return null;
            }
            return selectedDefi;
        }
        #endregion

        /// <summary>
        /// Radius last chosen by ResetMapView.
        /// </summary>
        private Distance _displayedDistance;
        // Pin ids
        private const string c_sitePinId = "Site";
        private const string c_startPinId = "Start";

        /// <summary>
        /// Set on the UI thread and cleared from the background task or its main-thread callback,
        /// so it is volatile; it keeps a second query from starting while one runs.
        /// </summary>
        private volatile bool _refreshDefibrillatorsPending = false;

        public FirstAiderMapView()
        {
            // Read before InitializeComponent so bindings see the current state from the start.
            InternetPresent = TelephonyControl.Instance.NetworkState.HasDataConnection;
            _firstAiderInfo = LANROLIA.MobileClient.AppControl.AppControl.Instance.FirstAider.Info;
            if (_firstAiderInfo == null)
            {
                _firstAiderInfo = new FirstAiderInfo();
            }

            InitializeComponent();
            // The XAML bindings resolve against this view's own properties and commands.
            BindingContext = this;
        }

        /// <summary>
        /// Resets the map view.
        /// </summary>
        private async Task ResetMapView()
        {
            // Without a valid fix the map region is left as it is.
            if (!LocationProvider.Instance.CurrentPosition.Location.IsValid)
            {
                return;
            }
            // Calculate our reference point, we always have a position here
            var curPos = LocationProvider.Instance.CurrentPosition.Location;
            // Default radius in metres when neither the site nor a defibrillator gives a distance.
            double dist = 1500;
            // Cal distance
            if (FirstAiderInfo.SiteLocation.IsValid)
            {
                // Calculate by distance to site
                var eastWestDist = LocationUtils.CalculateDistance(
                        curPos.Latitude,
                        curPos.Longitude,
                        curPos.Latitude,
                        FirstAiderInfo.SiteLocation.Longitude) * 1000.0 * 1.2;
                var northSouthDist = LocationUtils.CalculateDistance(
                        curPos.Latitude,
                        curPos.Longitude,
                        FirstAiderInfo.SiteLocation.Latitude,
                        curPos.Longitude) * 1000 * 1.2;
                dist = Math.Max(eastWestDist, northSouthDist);
            }
            else
            {
                // calculate by closest LANROLIA
                var closest = await App.Database.DefibrillatorInformation.GetClosestDefibrillators(curPos.Latitude, curPos.Longitude, curPos.Latitude, curPos.Longitude, 1, 10000);
                if ((closest != null) && (closest.Any()))
                {
                    var eastWestDist = LocationUtils.CalculateDistance(
                        curPos.Latitude,
                        curPos.Longitude,
                        curPos.Latitude,
                        closest[0].DefibrillatorInfo.Longitude) * 1000.0 * 1.2;
                    var northSouthDist = LocationUtils.CalculateDistance(
                            curPos.Latitude,
                            curPos.Longitude,
                            closest[0].DefibrillatorInfo.Latitude,
                            curPos.Longitude) * 1000 * 1.2;
                    dist = Math.Max(eastWestDist, northSouthDist);
                }
            }
            // Radii below 500 m are raised to the default. Example: a site 300 m away gives 360 m,
            // which becomes 1500 m; 500 m itself is kept.
            if (dist < 500)
            {
                dist = 1500;
            }
            _displayedDistance = Distance.FromMeters(dist);
            ClassLog.Debug("setting map view to center=({Latitude}/{Longitude}), radius={Radius}", curPos.Latitude, curPos.Longitude, _displayedDistance.Meters);
            // Assigning MapRegion also triggers RefreshVisibleDefibrillators through the setter.
            MapRegion = MapSpan.FromCenterAndRadius(curPos.ToCustomMapPosition(), _displayedDistance);
        }

        /// <summary>
        /// Adds the route when site and current position are known.
        /// </summary>
        private void AddRouteToSite()
        {
            // The route and both pins are removed first, so they disappear when either location
            // has become invalid.
            Routes.Clear();

            if (_startPin != null)
            {
                Pins.Remove(_startPin);
            }
            if (_targetPin != null)
            {
                Pins.Remove(_targetPin);
            }
            if (!LocationProvider.Instance.CurrentPosition.Location.IsValid ||
                    !FirstAiderInfo.SiteLocation.IsValid)
            {
                return;
            }
            // calculate route 
            var startPoint = LocationProvider.Instance.CurrentPosition.Location.ToCustomMapPosition();
            var targetPoint = FirstAiderInfo.SiteLocation.ToCustomMapPosition();

            // The fixed IDs let OnCalloutClicked tell these pins apart from defibrillator pins.
            if (_startPin == null)
            {
                _startPin = new TK.CustomMap.TKCustomMapPin
                {
                    ID = c_startPinId,
                };
            }

            _startPin.ShowCallout = false;
            _startPin.IsCalloutClickable = false;
            _startPin.IsDraggable = false;
            _startPin.Position = startPoint;

            _startPin.DefaultPinColor = Color.Blue;

            Pins.Add(_startPin);

            if (_targetPin == null)
            {
                _targetPin = new TK.CustomMap.TKCustomMapPin
                {
                    ID = c_sitePinId,
                };
            }

            _targetPin.Title = FirstAiderInfo.SiteAddress;
            _targetPin.ShowCallout = true;
            _targetPin.IsCalloutClickable = true;
            _targetPin.IsDraggable = false;
            _targetPin.Position = targetPoint;

            _targetPin.DefaultPinColor = Color.DarkRed;

            Pins.Add(_targetPin);

            // Without a data connection only the two pins are shown.
            if (InternetPresent)
            {
                var route = new TKRoute
                {
                    Color = Color.DarkRed,
                    // default is driving, only used if help by feet is not set
                    TravelMode = FirstAiderInfo.HelpByFeet ? TKRouteTravelMode.Walking : TKRouteTravelMode.Driving,
                    Source = startPoint,
                    Destination = targetPoint,
                    LineWidth = 6,
                };
                Routes.Add(route);
            }
        }

        private void RefreshVisibleDefibrillators()
        {
            // Centre and radius are copied before the background task starts, so the query uses
            // the region that triggered it; radius ×2 gives the diameter as the search distance.
            double lat = MapRegion.Center.Latitude;
            double lon = MapRegion.Center.Longitude;
            double distance = MapRegion.Radius.Meters * 2;
            // Defibrillator pins are dropped right away and come back only when the query
            // finishes.
            Pins.Clear();
            if (_startPin != null)
            {
                Pins.Add(_startPin);
            };
            if (_targetPin != null)
            {
                Pins.Add(_targetPin);
            }
            // While a query is running, later calls only reset the pins and start no new query.
            if (_refreshDefibrillatorsPending)
            {
                // an update to filling defis is already in process
                return;
            }
            // Mark the update as pending
            _refreshDefibrillatorsPending = true;
            // Run async update - could be done by asynchronous event handler too, but whatever
            _ = Task.Factory.StartNew(async () =>
            {
                try
                {
                    // The device position is passed to the query as a second point, alongside the
                    // region centre.
                    var curPos = LocationProvider.Instance.CurrentPosition.Location;
                    _currentDefis = await App.Database.DefibrillatorInformation.GetClosestDefibrillators(
                        lat, lon,
                        curPos.Latitude, curPos.Longitude,
                        MaxDisplayedDefis, distance);
                    // An empty or null result leaves only the start and site pins and frees the
                    // flag.
                    if ((_currentDefis == null) || (!_currentDefis.Any()))
                    {
                        _refreshDefibrillatorsPending = false;
                        return;
                    }
                    var pins = new List<TKCustomMapPin>(_currentDefis.Count);
                    foreach (var defi in _currentDefis)
                    {
                        var pin = new TKCustomMapPin
                        {
                            ID = defi.DefibrillatorInfo.DefibrillatorId.ToString(),
                            Title = string.IsNullOrEmpty(defi.DefibrillatorInfo.Name) ? "?" : defi.DefibrillatorInfo.Name,
                            Subtitle = $"{defi.Distance * 1000:F0} m",
                            ShowCallout = true,
                            IsCalloutClickable = true,
                            IsDraggable = false,
                            Position = new Position(defi.DefibrillatorInfo.Latitude, defi.DefibrillatorInfo.Longitude),
                        };

                        // With no selection the first pin in the result becomes selected;
                        // otherwise the new pin with the selected ID replaces the old reference.
                        if ((_currentSelectedPin == null) || ((_currentSelectedPin != null) && (_currentSelectedPin.ID == pin.ID)))
                        {
                            _currentSelectedPin = pin;
                        }

                        // Every defibrillator pin, the selected one included, starts green;
                        // OnPinSelected turns it yellow.
                        pin.DefaultPinColor = Color.DarkGreen;
                        pins.Add(pin);
                    }
                    // first update the selected pin and then the pins for the ui - the
                    // reference stays, so the internal control will not flag the pin as unselected
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        pins.ForEach(p => Pins.Add(p));
                        MapView.SelectedPin = _currentSelectedPin;
                        _refreshDefibrillatorsPending = false;
                    });
                }
                catch (Exception ex)
                {
                    // Any failure is logged and the flag is cleared, so later region changes can
                    // query again.
                    ClassLog.Error(ex, "Exception during refreshing defibrillators to display");
                    _refreshDefibrillatorsPending = false;
                }
            });
        }

        private void OnSiteOrCurrentLocationChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only position and validity changes matter; other property changes are ignored.
            if (propertyChangedEventArgs.PropertyName != nameof(LocationPoint.Latitude) &&
                propertyChangedEventArgs.PropertyName != nameof(LocationPoint.Longitude) &&
                propertyChangedEventArgs.PropertyName != nameof(LocationPoint.IsValid))
            {
                return;
            }
            // Once both points are valid, the map is re-centred and the route drawn on the main
            // thread.
            if (FirstAiderInfo.SiteLocation.IsValid &&
                    LocationProvider.Instance.CurrentPosition.Location.IsValid)
            {
                ClassLog.Debug("Site and our position is valid->calculate route");
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await ResetMapView();
                    AddRouteToSite();
                });
                // Only the own-position subscription is dropped, so later movement does not
                // redraw; site changes still do.
                LocationProvider.Instance.CurrentPosition.Location.PropertyChanged -= OnSiteOrCurrentLocationChanged;
            }
        }

        private void OnInternetConnectionChanged(object sender, PropertyChangedEventArgs e)
        {
            // Compares against the name "HasDataConnection".
            if (e.PropertyName == nameof(TelephonyControl.Instance.NetworkState.HasDataConnection))
            {
                // The value is read on the event thread and applied on the main thread.
                bool hasConnection = TelephonyControl.Instance.NetworkState.HasDataConnection;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    ClassLog.Debug("Internet connection changed -> Recalculate");
                    InternetPresent = hasConnection;
                    await ResetMapView();
                    AddRouteToSite();
                });
            }
        }

        /// <summary>
        /// Subscribes to needed events and resets the map region and recalculates the route (if possible).
        /// </summary>
        public async void OnViewAppeared()
        {
            ClassLog.Debug("View opened");
            // Removing before adding keeps repeated appearances from attaching a handler twice.
            TelephonyControl.Instance.NetworkState.PropertyChanged -= OnInternetConnectionChanged;
            TelephonyControl.Instance.NetworkState.PropertyChanged += OnInternetConnectionChanged;
            // listen to site location properties so we can figure out when the site and our position are set and call the route recalculation then
            FirstAiderInfo.SiteLocation.PropertyChanged -= OnSiteOrCurrentLocationChanged;
            FirstAiderInfo.SiteLocation.PropertyChanged += OnSiteOrCurrentLocationChanged;
            // Our position is listened to only while it has no fix yet; the handler detaches it
            // once both points are valid.
            if (!LocationProvider.Instance.CurrentPosition.Location.IsValid)
            {
                LocationProvider.Instance.CurrentPosition.Location.PropertyChanged -= OnSiteOrCurrentLocationChanged;
                LocationProvider.Instance.CurrentPosition.Location.PropertyChanged += OnSiteOrCurrentLocationChanged;
            }
            FirstAiderInfo.PropertyChanged -= OnFirstAiderInfoChanged;
            FirstAiderInfo.PropertyChanged += OnFirstAiderInfoChanged;
            // Only when neither a start pin nor a selection exists yet, so returning to the view
            // keeps the user's map position.
            if (_startPin == null && _currentSelectedPin == null)
            {
                // Only reset map view when we have no pins (means that there is yet no site or defibrillators)
                // preventing a jump on map when going back from another page and going back to this one.
                await ResetMapView();
                AddRouteToSite();
            }
        }

        /// <summary>
        /// Called when help by feet changes.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event data.</param>
        private void OnFirstAiderInfoChanged(object sender, PropertyChangedEventArgs e)
        {
            // HelpByFeet chooses walking or driving for the route, so the map is re-centred and
            // the route rebuilt.
            if (e.PropertyName == nameof(FirstAiderInfo.HelpByFeet))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await ResetMapView();
                    AddRouteToSite();
                });
            }
        }

        private async void OnCalloutClicked(object sender, TKGenericEventArgs<TKCustomMapPin> e)
        {
            // Callouts on the start and site pins open nothing.
            if (e.Value.ID == c_sitePinId || e.Value.ID == c_startPinId)
            {
                return;
            }

            // Looks the pin up in the last query result and opens its detail page modally, passing
            // the HelpByFeet choice along.
            var selectedDefi = _currentDefis.FirstOrDefault(d => d.DefibrillatorInfo.DefibrillatorId.ToString() == e.Value.ID);
            if (selectedDefi == null)
            {
                ClassLog.Error("Callout: Defibrillator with id {ID} not found", e.Value.ID);
                return;
            }

            await Navigation.PushModalAsync(new NavigationPage(new DefibrillatorInfoPage(selectedDefi, FirstAiderInfo.HelpByFeet)));
        }

        private void OnPinSelected(object sender, TKGenericEventArgs<TKCustomMapPin> e)
        {
            // The previous selection goes back to green and the new one turns yellow.
            if (_currentSelectedPin != null)
            {
                _currentSelectedPin.DefaultPinColor = Color.DarkGreen;
            }
            _currentSelectedPin = e.Value;
            _currentSelectedPin.DefaultPinColor = Color.Yellow;
        }

        /// <summary>
        /// Detaches all four handlers. Pins, route and selection are kept, which is what lets
        /// OnViewAppeared skip the reset when the view reappears.
        /// </summary>
        public void OnViewDisappeared()
        {
            ClassLog.Debug("View closed");
            FirstAiderInfo.PropertyChanged -= OnFirstAiderInfoChanged;
            FirstAiderInfo.SiteLocation.PropertyChanged -= OnSiteOrCurrentLocationChanged;
            LocationProvider.Instance.CurrentPosition.Location.PropertyChanged -= OnSiteOrCurrentLocationChanged;
            TelephonyControl.Instance.NetworkState.PropertyChanged -= OnInternetConnectionChanged;
        }
    }
}
