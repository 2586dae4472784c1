// Stand-in for Plugin.ExternalMaps (CrossExternalMaps.Current): opening the phone's navigation app is
// recorded as a "[phone] map" request in PhoneStandIn.PhoneState.
using System;
using System.Globalization;
using System.Threading.Tasks;
using Plugin.ExternalMaps.Abstractions;
using PhoneStandIn;

namespace Plugin.ExternalMaps
{
    /// <summary>
    /// Hands out one shared IExternalMaps that records navigation requests with PhoneState and
    /// refuses coordinates that are NaN or beyond ±90/±180.
    /// </summary>
    public static class CrossExternalMaps
    {
        private static readonly Lazy<IExternalMaps> s_current = new Lazy<IExternalMaps>(() => new PhoneExternalMaps());

        public static IExternalMaps Current => s_current.Value;

        private class PhoneExternalMaps : IExternalMaps
        {
            public Task<bool> NavigateTo(string name, double latitude, double longitude, NavigationType navigationType = NavigationType.Default)
            {
                if (double.IsNaN(latitude) || double.IsNaN(longitude) || Math.Abs(latitude) > 90 || Math.Abs(longitude) > 180)
                {
                    return Task.FromResult(false);
                }
                var mode = navigationType == NavigationType.Default ? string.Empty : $" ({navigationType.ToString().ToLowerInvariant()})";
                PhoneState.Request(PhoneRequest.Map, string.Format(CultureInfo.InvariantCulture,
                    "navigate{0} to {1} at {2:0.######}, {3:0.######}", mode, name, latitude, longitude));
                return Task.FromResult(true);
            }
        }
    }
}
