using LANROLIA.Common.PositionUtils;

namespace LANROLIA.MobileClient.LocationManagement
{
    /// <summary>
    /// The device's position. LocationProvider keeps one instance for the app's life and updates
    /// Location in place, so listeners can subscribe to Location.PropertyChanged once.
    /// </summary>
    public class LocationPosition
    {
        public LocationPoint Location { get; } = new LocationPoint();
    }
}
