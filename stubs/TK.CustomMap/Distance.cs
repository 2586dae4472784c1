// Stand-in for TK.CustomMap's Distance.
using System;

namespace TK.CustomMap
{
    public struct Distance : IEquatable<Distance>
    {
        private Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMeters(double meters)
        {
            if (meters < 0 || double.IsNaN(meters))
            {
                throw new ArgumentOutOfRangeException(nameof(meters), "A distance is not negative");
            }
            return new Distance(meters);
        }

        public bool Equals(Distance other) => Meters.Equals(other.Meters);

        public override bool Equals(object obj) => obj is Distance other && Equals(other);

        public override int GetHashCode() => Meters.GetHashCode();

        public override string ToString() => FormattableString.Invariant($"{Meters:0} m");
    }
}
