// Stand-in for Plugin.Geolocator's implementation on the phone: positions and addresses come from
// PhoneStandIn.PhoneState, where the phone (device program or test) sets them.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using PhoneStandIn;

namespace Plugin.Geolocator
{
    internal class PhoneGeolocator : IGeolocator
    {
        /// <summary>
        /// includeHeading is ignored in this stub, unlike Plugin.Geolocator, where it asks for the
        /// compass heading to be filled into the position; here the position is returned exactly as
        /// PhoneState holds it.
        /// </summary>
        public async Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? cancelToken = null, bool includeHeading = false)
        {
            var fix = new TaskCompletionSource<Position>(TaskCreationOptions.RunContinuationsAsynchronously);
            Action onChanged = () =>
            {
                var changed = PhoneState.GpsPosition;
                if (changed != null)
                {
                    fix.TrySetResult(changed);
                }
            };
            PhoneState.GpsPositionChanged += onChanged;
            using (var timeoutSource = timeout.HasValue ? new CancellationTokenSource(timeout.Value) : new CancellationTokenSource())
            using (var linked = CancellationTokenSource.CreateLinkedTokenSource(timeoutSource.Token, cancelToken ?? CancellationToken.None))
            using (linked.Token.Register(() => fix.TrySetCanceled()))
            {
                try
                {
                    // A fix the phone already has is taken at once.
                    onChanged();
                    return await fix.Task.ConfigureAwait(false);
                }
                finally
                {
                    PhoneState.GpsPositionChanged -= onChanged;
                }
            }
        }

        public Task<IEnumerable<Address>> GetAddressesForPositionAsync(Position position, string mapKey = null)
        {
            if (position == null)
            {
                throw new ArgumentNullException(nameof(position));
            }
            IEnumerable<Address> addresses = PhoneState.GetAddresses(position.Latitude, position.Longitude);
            return Task.FromResult(addresses);
        }
    }
}
