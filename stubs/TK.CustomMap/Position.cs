// Stand-in for TK.CustomMap's Position: a point on earth in degrees.
using System;

namespace TK.CustomMap
{
    public struct Position : IEquatable<Position>
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        /// <summary>
        /// Great-circle distance to another position.
        /// </summary>
        public Distance DistanceTo(Position other)
        {
            const double earthRadiusMeters = 6371000.0;
            var dLat = (other.Latitude - Latitude) * Math.PI / 180.0;
            var dLon = (other.Longitude - Longitude) * Math.PI / 180.0;
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Cos(Latitude * Math.PI / 180.0) * Math.Cos(other.Latitude * Math.PI / 180.0) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return Distance.FromMeters(2 * earthRadiusMeters * Math.Asin(Math.Min(1.0, Math.Sqrt(a))));
        }

        public bool Equals(Position other)
        {
            return Latitude.Equals(other.Latitude) && Longitude.Equals(other.Longitude);
        }

        public override bool Equals(object obj)
        {
            return obj is Position other && Equals(other);
        }

        public override int GetHashCode()
        {
            return (Latitude.GetHashCode() * 397) ^ Longitude.GetHashCode();
        }

        public static bool operator ==(Position left, Position right) => left.Equals(right);

        public static bool operator !=(Position left, Position right) => !left.Equals(right);

        public override string ToString()
        {
            return FormattableString.Invariant($"{Latitude:0.######}, {Longitude:0.######}");
        }
    }
}
