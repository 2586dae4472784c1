using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LANROLIA.MobileClient.Database;
using LANROLIA.MobileClient.Resources;
using LANROLIA.MobileClient.Views;
using Plugin.Geolocator;
using Serilog;
using Xamarin.Essentials;

namespace LANROLIA.MobileClient.LocationManagement
{
    /// <summary>
    /// Follows the device's position: polls the geolocator (often while the app is in the
    /// foreground, rarely in the background), keeps CurrentPosition up to date in place and finds
    /// the event area the device is in.
    /// </summary>
    public class LocationProvider : INotifyPropertyChanged
    {
        private const int c_foregroundUpdateInterval = 3;  // s
        private const int c_backgroundUpdateInterval = 30; // s
        private const int c_positionTimeout = 10;          // s

        private static readonly object s_instanceLock = new object();
        private static LocationProvider s_instance;

        public static LocationProvider Instance
        {
            get
            {
                lock (s_instanceLock)
                {
                    if (s_instance == null)
                    {
                        s_instance = new LocationProvider();
                    }
                    return s_instance;
                }
            }
        }

        protected ILogger ClassLog { get; } = Log.ForContext<LocationProvider>();

        private bool m_started;
        private DBEventInformationEntry m_activeEventAtCurrentPosition;

        private LocationProvider()
        {
        }

        /// <summary>
        /// The same object for the app's whole life; only its Location changes.
        /// </summary>
        public LocationPosition CurrentPosition { get; } = new LocationPosition();

        /// <summary>
        /// The event or facility area the device is in, null outside of every area or while the
        /// area's time is not running.
        /// </summary>
        public DBEventInformationEntry ActiveEventAtCurrentPosition
        {
            get { return m_activeEventAtCurrentPosition; }
            internal set
            {
                if (m_activeEventAtCurrentPosition?.ServerId == value?.ServerId && m_activeEventAtCurrentPosition?.ID == value?.ID)
                {
                    return;
                }
                m_activeEventAtCurrentPosition = value;
                ClassLog.Information("Active event at current position: {EventName}", value?.EventName);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts following the position (asks for the location permission once); a second call
        /// does nothing.
        /// </summary>
        public void Start()
        {
            if (m_started)
            {
                return;
            }
            m_started = true;
            Task.Run(async () =>
            {
                await EnsureLocationPermission();
                while (true)
                {
                    await UpdatePosition();
                    var interval = ConfigurationManager.ConfigurationManager.Instance.ApplicationIsInForeground ?
                        c_foregroundUpdateInterval : c_backgroundUpdateInterval;
                    await Task.Delay(TimeSpan.FromSeconds(interval));
                }
            });
        }

        /// <summary>
        /// Takes one fix from the geolocator into CurrentPosition and looks up the event area
        /// there. Returns false when no fix could be had; the last position then stays.
        /// </summary>
        public async Task<bool> UpdatePosition()
        {
            try
            {
                var position = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(c_positionTimeout), null, false);
                if (position == null)
                {
                    return false;
                }

                var location = CurrentPosition.Location;
                if (!location.IsValid || location.Latitude != position.Latitude || location.Longitude != position.Longitude)
                {
                    // As in LocationPoint.CopyFrom: invalid while the coordinates change.
                    location.IsValid = false;
                    location.Latitude = position.Latitude;
                    location.Longitude = position.Longitude;
                    location.Accuracy = position.Accuracy;
                    location.IsValid = true;
                }
                else
                {
                    location.Accuracy = position.Accuracy;
                }

                await UpdateActiveEvent(position.Latitude, position.Longitude);
                return true;
            }
            catch (Exception e)
            {
                ClassLog.Information("Position could not be retrieved: {Message}", e.Message);
                return false;
            }
        }

        private async Task UpdateActiveEvent(double latitude, double longitude)
        {
            var database = App.Database;
            if (database == null)
            {
                return;
            }
            var area = await database.EventInformation.GetEventAtPosition(latitude, longitude);
            var now = DateTime.Now;
            if (area != null && ((area.StarTime != default(DateTime) && area.StarTime > now) ||
                                 (area.EndTime != default(DateTime) && area.EndTime < now)))
            {
                area = null; // event not running
            }
            ActiveEventAtCurrentPosition = area;
        }

        private async Task EnsureLocationPermission()
        {
            try
            {
                if (await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() != PermissionStatus.Granted)
                {
                    await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                }
            }
            catch (Exception e)
            {
                ClassLog.Error(e, "Location permission could not be requested");
            }
        }

        /// <summary>
        /// First aiders must be found while the app is closed, so they need the location
        /// permission "always". Explains why and asks for it; returns whether it is granted.
        /// </summary>
        public async Task<bool> AskForBackgroundLocationPermissions()
        {
            try
            {
                if (await Permissions.CheckStatusAsync<Permissions.LocationAlways>() == PermissionStatus.Granted)
                {
                    return true;
                }

                var allow = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                {
                    Title = AppResources.FirstAiderStatus_ConfirmBackgroundLocation_Title,
                    Message = AppResources.FirstAiderStatus_ConfirmBackgroundLocation_Text,
                    OkText = AppResources.FirstAiderStatus_ConfirmBackgroundLocation_BtnAllow,
                    CancelText = AppResources.BtnText_No,
                });
                if (allow && await Permissions.RequestAsync<Permissions.LocationAlways>() == PermissionStatus.Granted)
                {
                    ClassLog.Information("Background location permission granted");
                    return true;
                }

                await UserDialogs.Instance.AlertAsync(new AlertConfig
                {
                    Title = AppResources.FirstAiderStatus_NoteBackgroundLocation_Title,
                    Message = AppResources.FirstAiderStatus_NoteBackgroundLocation_Text,
                    OkText = AppResources.FirstAiderStatus_NoteBackgroundLocation_BtnOk,
                });
            }
            catch (Exception e)
            {
                ClassLog.Error(e, "Background location permission could not be requested");
            }
            return false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
