/*
 * Drives the app's defibrillator map through its screens against the shared server fixture. Each
 * test starts the app, puts the simulated phone at a GPS position and then checks the map's pins
 * and toolbar. StartAtTheMarketSquare must run before the map opens, because the pins come from
 * the synchronised database and the current position. The last test skips the sync and places the
 * phone far from every seeded defibrillator. TapToolbarItem reaches both the details button and
 * the close button by their icon file.
 */
using System.Linq;
using System.Threading.Tasks;
using LANROLIA.MobileClient.AppControl;
using LANROLIA.MobileClient.LocationManagement;
using LANROLIA.MobileClient.Views;
using PhoneStandIn;
using TK.CustomMap;
using Xamarin.Forms;
using Xunit;

namespace LANROLIA.Tests.Screens
{
    /// <summary>
    /// Every test here drives the same app singletons, so they share one ServerFixture in the
    /// "Server" collection, which xUnit does not run in parallel.
    /// </summary>
    [Collection("Server")]
    public class DefibrillatorMapTests
    {
        private readonly ServerFixture m_server;

        public DefibrillatorMapTests(ServerFixture server)
        {
            m_server = server;
        }

        [Fact]
        public async Task TheMapShowsTheDefibrillatorsAroundAndOpensTheSelectedOne()
        {
            await StartAtTheMarketSquare();

            Screen.Tap("Defibrillator map");

            var map = Screen.Find<TKCustomMap>();
            // Pins load asynchronously, so the test polls until all six seeded defibrillators are
            // on the map.
            await Screen.WaitUntil(() => map.Pins.Count() == 6, "the seeded defibrillators are pins");
            Assert.Contains("Rathaus", map.Pins.Select(p => p.Title));
            // The user picks a pin that is not the one the map selected, and asks for its details.
            map.TapPin(map.Pins.Single(p => p.Title == "Hauptbahnhof"));
            // The BtnLANROLIA item opens the details of the tapped pin; the assertion below proves
            // it used Hauptbahnhof and not the map's own selection.
            TapToolbarItem("BtnLANROLIA");

            await Screen.WaitUntil(() => Screen.Visible is DefibrillatorInfoPage, "the info page is shown");
            Assert.Equal("Hauptbahnhof", ((DefibrillatorInfoPage)Screen.Visible).DefibrillatorInfo.DefibrillatorInfo.Name);
        }

        [Fact]
        public async Task ClosingTheMapAfterADefibrillatorsPageRestoresTheHomeState()
        {
            await StartAtTheMarketSquare();
            // The home page asks everyone for help (an earlier test may have left another state).
            AppControl.Instance.ChangeCurrentDisplayedMainPage(AppControl.MainPageState.RequestHelp);

            Screen.Tap("Defibrillator map");
            var map = Screen.Find<TKCustomMap>();
            await Screen.WaitUntil(() => map.Pins.Any(p => p.Title == "Rathaus"), "the defibrillators are pins");
            // Tapping the callout rather than the pin opens the info page without the toolbar
            // button.
            map.TapCallout(map.Pins.Single(p => p.Title == "Rathaus"));
            await Screen.WaitUntil(() => Screen.Visible is DefibrillatorInfoPage, "the info page is shown");
            // The first close returns to the map and the second to the home page, which must still
            // be in the RequestHelp state set above.
            CloseTopPage();
            Assert.IsType<FirstAiderFullMapPage>(Screen.Visible);
            CloseTopPage();

            Assert.IsType<DetailPageCallHelp>(Screen.Visible);
            Assert.Equal(AppControl.MainPageState.RequestHelp, AppControl.Instance.CurrentMainPageState);
        }

        [Fact]
        public async Task TheDefibrillatorButtonDoesNothingWhereNoneIsAround()
        {
            Screen.StartApp(m_server);
            // Zurich: the seeded defibrillators lie in Tuebingen.
            PhoneState.SetGpsPosition(47.3769, 8.5417);
            // If the position update reports failure the test stops here, before any map logic
            // runs.
            Assert.True(await LocationProvider.Instance.UpdatePosition());
            Screen.Tap("Defibrillator map");

            TapToolbarItem("BtnLANROLIA");

            Assert.IsType<FirstAiderFullMapPage>(Screen.Visible);
            // With no defibrillator in range the button neither leaves the map page nor sends a
            // map request to the phone.
            Assert.DoesNotContain(PhoneState.Requests, r => r.Kind == PhoneRequest.Map);
        }

        /// <summary>
        /// The app started with the defibrillators synchronised and a GPS fix at Tuebingen's market square.
        /// </summary>
        private async Task StartAtTheMarketSquare()
        {
            Screen.StartApp(m_server);
            // The sync is awaited so the seeded defibrillators are in the local data before any
            // position or map step.
            await DBSynchronisationManager.Instance.DoSync();
            PhoneState.SetGpsPosition(48.5212, 9.0575);
            Assert.True(await LocationProvider.Instance.UpdatePosition());
        }

        /// <summary>
        /// Taps the close button of the page on top.
        /// </summary>
        private static void CloseTopPage() => TapToolbarItem("close_small.png");

        /// <summary>
        /// The cast throws if the top page is not a ContentPage, and First throws if no item has
        /// this icon; Activate runs the item as a tap would.
        /// </summary>
        private static void TapToolbarItem(string icon)
        {
            var page = (ContentPage)Screen.Visible;
            ((IMenuItemController)page.ToolbarItems.First(i => ((FileImageSource)i.IconImageSource).File == icon)).Activate();
        }
    }
}
