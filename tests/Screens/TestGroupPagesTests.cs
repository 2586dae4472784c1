/*
 * Runs one user through joining another user's test group by e-mail, then logs in as the owner and
 * removes him from the members list. Both accounts are new on the shared server for each run.
 * LogIn logs out first and writes the credentials into the configuration, so the same app can
 * switch users mid-test. ListShows searches the visible list's rows for a label with the given
 * text.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LANROLIA.MobileClient.ServerCommunication;
using LANROLIA.MobileClient.Views;
using PhoneStandIn;
using Xamarin.Forms;
using Xunit;
using Config = LANROLIA.MobileClient.ConfigurationManager.ConfigurationManager;

namespace LANROLIA.Tests.Screens
{
    /// <summary>
    /// The test settings: joining another user's test group, and the group's members list.
    /// </summary>
    [Collection("Server")]
    public class TestGroupPagesTests
    {
        private const string c_password = "Screens-Pass1";

        private readonly ServerFixture m_server;

        public TestGroupPagesTests(ServerFixture server)
        {
            m_server = server;
            Screen.StartApp(server);
        }

        [Fact]
        public async Task AUserJoinsATestGroupByEmailAndItsOwnerRemovesHim()
        {
            // A GUID in each address keeps repeated runs from reusing accounts on the shared
            // server.
            var owner = $"screens.owner.{Guid.NewGuid():N}@example.org";
            var member = $"screens.member.{Guid.NewGuid():N}@example.org";
            await m_server.RegisterConfirmedUserAsync(owner, c_password, "ScreensOwner");
            await m_server.RegisterConfirmedUserAsync(member, c_password, "ScreensMember");
            await LogIn(member);
            App.MenuPage.SelectDetailPage((int)App.EDetailNavigationPage.eSettings);
            Screen.Tap("Test settings");

            Screen.Type("E-mail of the group owner", "nobody@example.org");
            Screen.Tap("Join test group");
            // An owner address with no account must be refused with a toast before the real owner
            // is tried.
            await Screen.WaitUntil(() => PhoneState.Toasts.Contains("Could not join the test group of nobody@example.org."), "joining is refused");
            Screen.Type("E-mail of the group owner", owner);
            Screen.Tap("Join test group");
            await Screen.WaitUntil(() => PhoneState.Toasts.Contains($"You joined the test group of {owner}."), "joining is confirmed");
            Screen.Tap("My test groups");
            await Screen.WaitUntil(() => ListShows(owner), "his test groups show the owner's");

            PhoneScreen.PressBack();
            await LogIn(owner);
            Screen.Tap("Members of my test group");
            await Screen.WaitUntil(() => ListShows(member), "the members list shows him");
            var list = Screen.Find<ListView>();
            // The single member is selected, then the page's only toolbar item removes him.
            list.SelectedItem = list.ItemsSource.Cast<object>().Single();
            ((IMenuItemController)Screen.Visible.ToolbarItems.Single()).Activate();

            // Waits until the list is empty and the loading text has gone, so the reload after
            // removal has finished.
            await Screen.WaitUntil(() => !list.ItemsSource.Cast<object>().Any() && PhoneState.LoadingText == null, "the members list is reloaded empty");
        }

        /// <summary>
        /// Whether a row of the visible page's list shows this text.
        /// </summary>
        private static bool ListShows(string text)
        {
            // Walks the descendants of every templated row and matches labels by exact text.
            return ((ITemplatedItemsView<Cell>)Screen.Find<ListView>()).TemplatedItems.Any(row => Screen.Descendants(row).OfType<Label>().Any(l => l.Text == text));
        }

        private static async Task LogIn(string email)
        {
            // Logging out first makes the login below switch to the new user.
            ServerCommunicationManager.Instance.Logout();
            var userInfo = Config.Instance.UserInfo;
            userInfo.EMail = email;
            userInfo.Password = c_password;
            userInfo.IsValid = true;
            Assert.True(await ServerCommunicationManager.Instance.LoginAndUpdateUserInfo());
        }
    }
}
