/*
 * Checks LocationUtils against known geometry. Distances come back in kilometres, and the add
 * helpers take metres, so a 30000 m offset must read back as 30 km. The time estimate depends on
 * the way of travel. The polygon test uses an L-shaped outline, so a bounding-box check alone
 * would wrongly accept the notch.
 */
using System.Collections.Generic;
using LANROLIA.Common.PositionUtils;
using Xunit;

namespace LANROLIA.Tests.Common
{
    public class LocationUtilsTests
    {
        [Fact]
        public void DistanceIsGreatCircleInKilometres()
        {
            // Berlin Brandenburger Tor - Munich Marienplatz: 504 km as the crow flies.
            Assert.InRange(LocationUtils.CalculateDistance(52.5163, 13.3777, 48.1374, 11.5755), 503.0, 506.0);
            // One degree of latitude is about 111.2 km; AddToLatitude takes metres.
            Assert.InRange(LocationUtils.CalculateDistance(10, 20, LocationUtils.AddToLatitude(10, 30000), 20), 29.99, 30.01);
            // At latitude 60 a degree of longitude is only half as long as at the equator, since
            // cos 60° = 0.5, so AddToLongitude needs the latitude to scale the offset; the
            // negative value moves west, and the tolerance is wider than for latitude.
            Assert.InRange(LocationUtils.CalculateDistance(60, 20, 60, LocationUtils.AddToLongitude(60, 20, -30000)), 29.9, 30.1);
        }

        [Fact]
        public void TimeDependsOnTheWayOfTravel()
        {
            // The same 1000 gives 12 with true and 1.5 with false: the true way takes eight times
            // as long.
            Assert.Equal(12.0, LocationUtils.GetAverageTimeFromDistance(1000, true), 6);
            Assert.Equal(1.5, LocationUtils.GetAverageTimeFromDistance(1000, false), 6);
        }

        [Fact]
        public void PointInsidePolygonFollowsItsOutline()
        {
            // An L-shaped area: the notch at the upper right lies outside.
            var area = new List<LocationPoint>
            {
                new LocationPoint { Latitude = 0, Longitude = 0 },
                new LocationPoint { Latitude = 2, Longitude = 0 },
                new LocationPoint { Latitude = 2, Longitude = 1 },
                new LocationPoint { Latitude = 1, Longitude = 1 },
                new LocationPoint { Latitude = 1, Longitude = 2 },
                new LocationPoint { Latitude = 0, Longitude = 2 },
            };

            // The lower arm spans latitudes 0 to 1 and longitudes 0 to 2, so (0.5, 1.5) lies
            // inside it.
            Assert.True(LocationUtils.IsPointInsideArea(0.5, 1.5, area));
            Assert.True(LocationUtils.IsPointInsideArea(1.5, 0.5, area));
            // Latitude 1.5 and longitude 1.5 fall in the bounding box but inside the cut-out
            // between (1,1) and (2,2).
            Assert.False(LocationUtils.IsPointInsideArea(1.5, 1.5, area));
            Assert.False(LocationUtils.IsPointInsideArea(-0.1, 0.5, area));
            // A null outline gives false rather than an exception.
            Assert.False(LocationUtils.IsPointInsideArea(0.5, 0.5, null));
        }
    }
}
