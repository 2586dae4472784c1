// Stand-in for Xamarin.Essentials' Connectivity: whether the phone's network is up and over what, as the
// phone (PhoneStandIn.PhoneState) says; up on WiFi unless it says otherwise.
using System.Collections.Generic;
using PhoneStandIn;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public enum ConnectionProfile
    {
        Unknown,
        Bluetooth,
        Cellular,
        Ethernet,
        WiFi
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => PhoneState.NetworkUp ? NetworkAccess.Internet : NetworkAccess.None;

        public static IEnumerable<ConnectionProfile> ConnectionProfiles
        {
            get
            {
                if (!PhoneState.NetworkUp)
                {
                    return new ConnectionProfile[0];
                }
                return new[] { PhoneState.OnWifi ? ConnectionProfile.WiFi : ConnectionProfile.Cellular };
            }
        }
    }
}
