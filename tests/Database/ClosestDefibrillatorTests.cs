using System.Linq;
using System.Threading.Tasks;
using LANROLIA.MobileClient.Database;
using Xunit;

namespace LANROLIA.Tests.Database
{
    [Collection("Database")]
    public class ClosestDefibrillatorTests
    {
        [Fact]
        public async Task ClosestComeFirstAndFarOnesAreLeftOut()
        {
            var defis = FreshDatabase.Create().DefibrillatorInformation;
            // Defibrillators 0.2, 0.5, 0.8 and 40 km from the calculation point.
            foreach (var (id, lat, lon) in new[] { (1, 48.5270, 9.0570), (2, 48.5205, 9.0570), (3, 48.5150, 9.0570), (4, 48.8800, 9.0570) })
            {
                await defis.SetDefibrillator(new DBDefibrillatorEntry { DefibrillatorId = id, Name = "AED " + id, Latitude = lat, Longitude = lon });
            }

            var closest = await defis.GetClosestDefibrillators(48.5205, 9.0570, 48.5225, 9.0570, maxNoOfEntries: 2);
            var all = await defis.GetClosestDefibrillators(48.5205, 9.0570, 48.5225, 9.0570);

            // Ordered by the distance from the calculation point, in kilometres.
            Assert.Equal(new[] { 2, 1 }, closest.Select(d => d.DefibrillatorInfo.DefibrillatorId));
            Assert.InRange(closest[0].Distance, 0.21, 0.24);
            // The one 40 km away lies outside the 30 km search box.
            Assert.Equal(new[] { 2, 1, 3 }, all.Select(d => d.DefibrillatorInfo.DefibrillatorId));
        }
    }
}
