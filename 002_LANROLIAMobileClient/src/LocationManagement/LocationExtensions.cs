using LANROLIA.Common.PositionUtils;

namespace LANROLIA.MobileClient.LocationManagement
{
    public static class LocationExtensions
    {
        /// <summary>
        /// The point as a position of the map control.
        /// </summary>
        public static TK.CustomMap.Position ToCustomMapPosition(this LocationPoint point)
        {
            return new TK.CustomMap.Position(point.Latitude, point.Longitude);
        }
    }
}
