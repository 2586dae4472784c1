// Stand-in for TK.CustomMap's MapSpan: the region a map shows, a circle around its centre.
using System;

namespace TK.CustomMap
{
    public sealed class MapSpan : IEquatable<MapSpan>
    {
        private MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }

        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            return new MapSpan(center, radius);
        }

        public bool Equals(MapSpan other) => other != null && Center.Equals(other.Center) && Radius.Equals(other.Radius);

        public override bool Equals(object obj) => Equals(obj as MapSpan);

        public override int GetHashCode() => (Center.GetHashCode() * 397) ^ Radius.GetHashCode();

        public override string ToString() => $"{Radius} around {Center}";
    }
}
