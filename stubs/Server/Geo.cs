// Stands in for the LANROLIA backend's geo helpers: the distance of a first aider to an alarm
// site and the test whether a site lies inside an area's polygon ("lat,lon;lat,lon;...").
using System;
using System.Collections.Generic;
using System.Globalization;
using LANROLIA.MobileClient.Generated;

namespace LANROLIA.Server
{
    internal static class Geo
    {
        private const double c_earthRadiusInMeters = 6371000.0;

        /// <summary>
        /// Great-circle distance (haversine) in metres.
        /// </summary>
        public static double DistanceInMeters(double lat1, double lon1, double lat2, double lon2)
        {
            var dLat = ToRadians(lat2 - lat1);
            var dLon = ToRadians(lon2 - lon1);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Cos(ToRadians(lat1)) * Math.Cos(ToRadians(lat2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * c_earthRadiusInMeters * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        /// <summary>
        /// Parses "lat,lon;lat,lon;..." (invariant culture). Null when the text is empty or not a
        /// polygon of at least three points.
        /// </summary>
        public static List<(double Latitude, double Longitude)> ParsePolygon(string polygon)
        {
            if (string.IsNullOrWhiteSpace(polygon))
                return null;

            var points = new List<(double, double)>();
            foreach (var pointText in polygon.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var parts = pointText.Split(',', StringSplitOptions.TrimEntries);
                if (parts.Length != 2 ||
                    !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat) ||
                    !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
                {
                    return null;
                }
                points.Add((lat, lon));
            }
            return points.Count >= 3 ? points : null;
        }

        /// <summary>
        /// Even-odd ray casting on latitude/longitude; good enough for town-sized areas.
        /// </summary>
        public static bool IsInside(double lat, double lon, List<(double Latitude, double Longitude)> polygon)
        {
            if (polygon == null)
                return false;

            var inside = false;
            for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
            {
                var (latI, lonI) = polygon[i];
                var (latJ, lonJ) = polygon[j];
                if (((latI > lat) != (latJ > lat)) &&
                    (lon < (lonJ - lonI) * (lat - latI) / (latJ - latI) + lonI))
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        public static bool IsValidPosition(PositionProxy position)
        {
            return position != null &&
                   position.Latitude >= -90 && position.Latitude <= 90 &&
                   position.Longitude >= -180 && position.Longitude <= 180;
        }

        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }
    }
}
