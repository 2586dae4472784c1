/*
 * Checks that LocationPoint.CopyFrom reports IsValid only after the coordinates and accuracy are
 * in place, formats the copied coordinates as degrees, minutes and seconds, and resets everything
 * when given null.
 */
using LANROLIA.Common.PositionUtils;
using Xunit;

namespace LANROLIA.Tests.Common
{
    public class LocationPointTests
    {
        [Fact]
        public void CopyFromRaisesValidOnlyAfterAllValuesArrived()
        {
            var source = new LocationPoint { Latitude = -33.5, Longitude = 151.25, Accuracy = 5, IsValid = true };
            var target = new LocationPoint();
            // Starts true so the assertion below also fails if the handler never runs for
            // Latitude.
            var validAtLatitude = true;
            target.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == LocationPoint.LatitudePropertyName) validAtLatitude = target.IsValid;
            };

            target.CopyFrom(source);

            Assert.False(validAtLatitude);
            Assert.True(target.IsValid);
            // -33.5 is south, and its 0.5 degree makes 30 minutes; 151.25 is east, and its 0.25
            // degree makes 15 minutes.
            Assert.Equal("S:33° 30' 0.000''", target.LatitudeDMSDisplay);
            Assert.Equal("E:151° 15' 0.000''", target.LongitudeDMSDisplay);
            target.CopyFrom(null);
            Assert.False(target.IsValid);
            Assert.Equal(0.0, target.Latitude);
        }
    }
}
