using System;
using System.Collections.Generic;

namespace LANROLIA.Common.PositionUtils
{
    /// <summary>
    /// Distance and area calculations on WGS84 coordinates in degrees. The earth is taken as a
    /// sphere, which is accurate enough for distances of a few hundred kilometres.
    /// </summary>
    public static class LocationUtils
    {
        /// <summary>
        /// Mean earth radius in kilometres.
        /// </summary>
        private const double c_earthRadiusKm = 6371.0;

        /// <summary>
        /// Metres covered by one degree of latitude (and of longitude at the equator).
        /// </summary>
        private const double c_metersPerDegree = c_earthRadiusKm * 1000.0 * Math.PI / 180.0;

        /// <summary>
        /// Average speeds in km/h used to estimate how long a first aider needs to the site.
        /// </summary>
        private const double c_averageSpeedByFootKmh = 5.0;
        private const double c_averageSpeedByCarKmh = 40.0;

        /// <summary>
        /// Great-circle distance (haversine) between two points, in kilometres.
        /// </summary>
        public static double CalculateDistance(double latitude1, double longitude1, double latitude2, double longitude2)
        {
            double dLat = ToRadians(latitude2 - latitude1);
            double dLon = ToRadians(longitude2 - longitude1);

            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(ToRadians(latitude1)) * Math.Cos(ToRadians(latitude2)) *
                       Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            // Rounding can push a slightly above 1 for antipodal points.
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(Math.Max(0.0, 1 - a)));

            return c_earthRadiusKm * c;
        }

        /// <summary>
        /// Minutes needed for a distance given in metres, on foot or by car.
        /// </summary>
        public static double GetAverageTimeFromDistance(double distanceInMeters, bool byFoot)
        {
            double speedKmh = byFoot ? c_averageSpeedByFootKmh : c_averageSpeedByCarKmh;
            double metersPerMinute = speedKmh * 1000.0 / 60.0;
            return Math.Max(0.0, distanceInMeters) / metersPerMinute;
        }

        /// <summary>
        /// Moves a latitude north (positive) or south (negative) by the given metres. The result
        /// stays within -90..90.
        /// </summary>
        public static double AddToLatitude(double latitude, double distanceInMeters)
        {
            double result = latitude + distanceInMeters / c_metersPerDegree;
            return Math.Max(-90.0, Math.Min(90.0, result));
        }

        /// <summary>
        /// Moves a longitude east (positive) or west (negative) by the given metres at the given
        /// latitude. A degree of longitude shrinks towards the poles, so near them the shift is
        /// limited to what a latitude of 89.9° gives.
        /// </summary>
        public static double AddToLongitude(double latitude, double longitude, double distanceInMeters)
        {
            double cosLat = Math.Cos(ToRadians(Math.Min(89.9, Math.Abs(latitude))));
            return longitude + distanceInMeters / (c_metersPerDegree * cosLat);
        }

        /// <summary>
        /// True if the point lies inside the polygon given by its corners (ray casting; the
        /// polygon closes itself from the last corner back to the first). A missing polygon or
        /// one with fewer than three corners contains no point.
        /// </summary>
        public static bool IsPointInsideArea(double latitude, double longitude, List<LocationPoint> area)
        {
            if (area == null || area.Count < 3)
            {
                return false;
            }

            bool inside = false;
            for (int i = 0, j = area.Count - 1; i < area.Count; j = i++)
            {
                double latI = area[i].Latitude, lonI = area[i].Longitude;
                double latJ = area[j].Latitude, lonJ = area[j].Longitude;

                // Does the edge j->i cross the line of constant latitude east of the point?
                if ((latI > latitude) != (latJ > latitude))
                {
                    double crossingLongitude = lonJ + (latitude - latJ) * (lonI - lonJ) / (latI - latJ);
                    if (longitude < crossingLongitude)
                    {
                        inside = !inside;
                    }
                }
            }

            return inside;
        }

        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }
    }
}
