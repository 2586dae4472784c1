// Stand-in for Plugin.Geolocator (CrossGeolocator.Current): the phone's GPS and geocoder, read from
// PhoneStandIn.PhoneState.
using System;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        private static readonly Lazy<IGeolocator> s_current = new Lazy<IGeolocator>(() => new PhoneGeolocator());

        public static IGeolocator Current => s_current.Value;
    }
}
