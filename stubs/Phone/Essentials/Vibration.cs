// Stand-in for Xamarin.Essentials' Vibration: a vibration is recorded as a "[phone] vibration" request
// in PhoneStandIn.PhoneState.
using System;
using PhoneStandIn;

namespace Xamarin.Essentials
{
    public static class Vibration
    {
        public static void Vibrate(TimeSpan duration)
        {
            if (duration < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(duration), "A vibration cannot last less than nothing");
            }
            PhoneState.Request(PhoneRequest.Vibration, $"{duration.TotalMilliseconds:0} ms");
        }
    }
}
