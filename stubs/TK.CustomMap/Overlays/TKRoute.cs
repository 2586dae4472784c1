// Stand-in for TK.CustomMap.Overlays' TKRoute: a route drawn on the map. There is no directions service
// here: the route is the straight line between its ends, its travel time that line at an average speed.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace TK.CustomMap.Overlays
{
    public enum TKRouteTravelMode
    {
        Driving,
        Walking
    }

    public class TKRoute : INotifyPropertyChanged
    {
        /// <summary>
        /// Average speeds in km/h.
        /// </summary>
        public const double WalkingSpeedKmh = 5.0;
        public const double DrivingSpeedKmh = 40.0;

        private Color m_color = Color.Default;
        private float m_lineWidth = 1;
        private TKRouteTravelMode m_travelMode;
        private Position m_source;
        private Position m_destination;
        private double m_distance;
        private TimeSpan m_travelTime;

        public event PropertyChangedEventHandler PropertyChanged;

        public Color Color
        {
            get => m_color;
            set => Set(ref m_color, value);
        }

        public float LineWidth
        {
            get => m_lineWidth;
            set => Set(ref m_lineWidth, value);
        }

        public TKRouteTravelMode TravelMode
        {
            get => m_travelMode;
            set
            {
                if (Set(ref m_travelMode, value))
                {
                    Calculate();
                }
            }
        }

        public Position Source
        {
            get => m_source;
            set
            {
                if (Set(ref m_source, value))
                {
                    Calculate();
                }
            }
        }

        public Position Destination
        {
            get => m_destination;
            set
            {
                if (Set(ref m_destination, value))
                {
                    Calculate();
                }
            }
        }

        /// <summary>
        /// Length of the route in metres.
        /// </summary>
        public double Distance
        {
            get => m_distance;
            private set => Set(ref m_distance, value);
        }

        public TimeSpan TravelTime
        {
            get => m_travelTime;
            private set => Set(ref m_travelTime, value);
        }

        /// <summary>
        /// The library's TKRoute gets its distance and travel time from a Google directions
        /// request, but here both come from the great-circle distance and a fixed speed. For
        /// example, 10,000 m driving gives 10 / 40 h, which is 15 minutes, and the same distance
        /// walking gives 10 / 5 h, which is 2 hours.
        /// </summary>
        private void Calculate()
        {
            var meters = Source.DistanceTo(Destination).Meters;
            var speedKmh = TravelMode == TKRouteTravelMode.Walking ? WalkingSpeedKmh : DrivingSpeedKmh;
            Distance = meters;
            TravelTime = TimeSpan.FromHours(meters / 1000.0 / speedKmh);
        }

        private bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
            {
                return false;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }

        public override string ToString() => $"{TravelMode} route {Source} -> {Destination}: {Distance:0} m, {TravelTime.TotalMinutes:0} min";
    }
}
