/*
 * Checks CountryDBReader against the country asset shipped with the Android app and against bad
 * input. Each test builds a reader from a stream factory and a source name, then calls ReadDB
 * before making any lookup.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using LANROLIA.Common.Framework.CountryDB;
using Xunit;

namespace LANROLIA.Tests.Common
{
    public class CountryDBTests
    {
        /// <summary>
        /// The asset the Android head ships (003_LANROLIAMobileClientDroid/Assets), found from
        /// this source file, so it does not depend on where the tests are built.
        /// </summary>
        private static string AssetPath([CallerFilePath] string thisFile = null)
        {
            // From tests/Common, the two ".." steps reach the folder that holds both tests and
            // 003_LANROLIAMobileClientDroid.
            return Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", "003_LANROLIAMobileClientDroid", "Assets", "countries.offmap");
        }

        [Fact]
        public void AssetGivesTheCountryAndRescueNumberOfAPosition()
        {
            var reader = new CountryDBReader(() => File.OpenRead(AssetPath()), "countries.offmap");
            reader.ReadDB();

            var zurich = reader.GetCountryForPosition(47.37, 8.54);
            var belfast = reader.GetCountryForPosition(54.60, -5.93); // on the second outline of GB

            Assert.Equal(("CH", "144"), (zurich.IsoCode, zurich.RescueNumber));
            Assert.Equal(("GB", "999"), (belfast.IsoCode, belfast.RescueNumber));
        }

        [Fact]
        public void PositionOutsideEveryOutlineHasNoCountry()
        {
            var reader = new CountryDBReader(() => File.OpenRead(AssetPath()), "countries.offmap");
            reader.ReadDB();

            Assert.Null(reader.GetCountryForPosition(45.0, -30.0)); // North Atlantic
        }

        [Fact]
        public void MissingOrBrokenDatabaseIsReported()
        {
            // A stream factory that returns null stands for a missing file. ReadDB is expected to
            // report it as FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => new CountryDBReader(() => null, "none").ReadDB());

            // The first line is a "#" comment. The second line has "x" where a coordinate number
            // belongs, so the message must name the source and that line, as "broken:2".
            var broken = new CountryDBReader(() => new MemoryStream(Encoding.UTF8.GetBytes("# c\nDE|112|1,1;2,x;3,3\n")), "broken");
            var e = Assert.Throws<FormatException>(() => broken.ReadDB());
            Assert.Contains("broken:2", e.Message);
        }
    }
}
