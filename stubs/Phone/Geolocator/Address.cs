// Stand-in for Plugin.Geolocator.Abstractions' Address: what the geocoder finds for a position.
namespace Plugin.Geolocator.Abstractions
{
    public class Address
    {
        public string CountryName { get; set; }

        public string PostalCode { get; set; }

        public string AdminArea { get; set; }

        public string SubAdminArea { get; set; }

        public string Locality { get; set; }

        public string SubLocality { get; set; }

        /// <summary>
        /// The street.
        /// </summary>
        public string Thoroughfare { get; set; }

        /// <summary>
        /// The house number.
        /// </summary>
        public string SubThoroughfare { get; set; }
    }
}
