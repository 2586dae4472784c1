// Stand-in for Plugin.Geolocator.Abstractions' IGeolocator: the members the app calls.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Geolocator.Abstractions
{
    public interface IGeolocator
    {
        /// <summary>
        /// The phone's current position. Waits for a fix while the phone has none; throws
        /// TaskCanceledException when the timeout passes or the token is cancelled first.
        /// </summary>
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? cancelToken = null, bool includeHeading = false);

        /// <summary>
        /// The addresses the phone's geocoder knows for the position; empty when it knows none.
        /// </summary>
        Task<IEnumerable<Address>> GetAddressesForPositionAsync(Position position, string mapKey = null);
    }
}
