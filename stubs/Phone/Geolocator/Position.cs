// Stand-in for Plugin.Geolocator.Abstractions' Position: a GPS fix.
namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position()
        {
        }

        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public Position(Position position)
        {
            Latitude = position.Latitude;
            Longitude = position.Longitude;
            Accuracy = position.Accuracy;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>
        /// Radius in metres around the position within which the phone is.
        /// </summary>
        public double Accuracy { get; set; }
    }
}
