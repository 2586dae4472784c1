/*
 * Exercises the first aider's pages against the shared server: the duty switch, the alarm question
 * and its slider, the helper's page with its map, and the list of nearby first aiders. LogIn
 * registers one confirmed account per run and logs in through the app's configuration. AskForHelp
 * builds on it by placing the phone near a site, creating a real alarm on the server and handing
 * its payload to the first aider control until the question page shows. Two tests check
 * SliderControl alone, without the app's pages.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LANROLIA.MobileClient.AppControl;
using LANROLIA.MobileClient.Generated;
using LANROLIA.MobileClient.LocationManagement;
using LANROLIA.MobileClient.ServerCommunication;
using LANROLIA.MobileClient.Views;
using MasterDetails.Controls;
using PhoneStandIn;
using TK.CustomMap;
using Xamarin.Forms;
using Xunit;
using Config = LANROLIA.MobileClient.ConfigurationManager.ConfigurationManager;

namespace LANROLIA.Tests.Screens
{
    /// <summary>
    /// The first aider's pages: the duty switch of the status page and the question whether he
    /// helps in an alarm.
    /// </summary>
    [Collection("Server")]
    public class FirstAiderPagesTests
    {
        private const string c_email = "screens.firstaider@example.org";
        private const string c_password = "Screens-Pass1";
        private const double c_latitude = 47.3769;
        private const double c_longitude = 8.5417;
        /// <summary>
        /// xUnit builds a new instance for each test, so only a static flag keeps the account from
        /// being registered twice on the shared server.
        /// </summary>
        private static bool s_registered;

        private readonly ServerFixture m_server;
        private readonly Config m_config = Config.Instance;

        public FirstAiderPagesTests(ServerFixture server)
        {
            m_server = server;
            // Each test gets a freshly started app because the constructor runs once per test.
            Screen.StartApp(server);
        }

        private async Task LogIn()
        {
            if (!s_registered)
            {
                await m_server.RegisterConfirmedUserAsync(c_email, c_password, "ScreensAider");
                s_registered = true;
            }
            m_config.UserInfo.EMail = c_email;
            m_config.UserInfo.Password = c_password;
            m_config.UserInfo.IsValid = true;
            // The credentials are written into the configuration and marked valid first, because
            // the login call reads them from there.
            Assert.True(await ServerCommunicationManager.Instance.LoginAndUpdateUserInfo());
        }

        [Fact]
        public async Task TheDutySwitchAsksBeforeSwitchingOnButNotOff()
        {
            await LogIn();
            // Duty starts off, so the tap below switches it on, which needs two dialogs answered,
            // Yes and then Allow.
            m_config.DoHelpAsFirstAider = false;
            App.MenuPage.SelectDetailPage((int)App.EDetailNavigationPage.eFirstAiderStatus);

            Screen.Tap("No");
            await Screen.AnswerDialog("Yes");
            await Screen.AnswerDialog("Allow");

            await Screen.WaitUntil(() => Screen.Find<MobileClient.Helpers.SelectableButton>(b => b.Text == "Yes" && b.Selected) != null, "duty shows on");
            Assert.True(m_config.DoHelpAsFirstAider);

            // Switching off takes effect at once and leaves no dialog open.
            Screen.Tap("Yes");
            Assert.False(m_config.DoHelpAsFirstAider);
            Assert.Null(PhoneState.TopDialog);
        }

        [Fact]
        public async Task SlidingOnTheAlarmQuestionAcceptsAndShowsTheWayToTheSite()
        {
            await AskForHelp();

            Screen.SlideRight(Screen.Find<SliderControl>());

            await Screen.WaitUntil(() => Screen.Visible is FirstAiderDoHelp, "the helper's page is shown");
            Assert.Equal(Config.EFirstAiderState.eHelping, m_config.FirstAiderState);
            // Declining ends the help, so later tests start with no page or alarm left over.
            AppControl.Instance.DeclineHelp();
            await Screen.WaitUntil(() => !(Screen.Visible is FirstAiderDoHelp), "the helper's page closed");
        }

        [Fact]
        public void TheSliderPutsItsTextBesideTheArrowAndIsLaidOutWithoutOne()
        {
            var slider = new SliderControl { SlideRightImageSource = "Symbol_slide_right.png", TextRight = "Slide" };
            var arrow = slider.Children.OfType<Image>().Single();
            var text = slider.Children.OfType<Label>().First(l => l.Text == "Slide");

            slider.Layout(new Rectangle(0, 0, 300, 60));
            // The label must start exactly at the arrow's right edge plus ThumbMargin.
            Assert.Equal(AbsoluteLayout.GetLayoutBounds(arrow).Right + slider.ThumbMargin, AbsoluteLayout.GetLayoutBounds(text).X);

            // Laying out again without an arrow image must not throw; the test passes if no
            // exception occurs.
            slider.SlideRightImageSource = null;
            slider.Layout(new Rectangle(0, 0, 400, 80));
        }

        [Fact]
        public void ABoundSliderPositionMovesTheThumbAndTakesTheUsersSlide()
        {
            var isLeft = new Switch();
            var slider = new SliderControl { SlideMode = SliderControl.ESlideMode.eStaticMode };
            // The TwoWay binding to the switch checks both directions: the source moves the
            // slider, and the user's slide writes back.
            slider.SetBinding(SliderControl.SliderIsLeftProperty, new Binding(nameof(Switch.IsToggled), BindingMode.TwoWay, source: isLeft));
            slider.Layout(new Rectangle(0, 0, 300, 60));
            Assert.False(slider.SliderIsLeft);

            isLeft.IsToggled = true;
            Assert.True(slider.SliderIsLeft);
            // The slide sets SliderIsLeft to false, which the binding carries back to the switch.
            Screen.SlideRight(slider);
            Assert.False(isLeft.IsToggled);
        }

        [Fact]
        public async Task DecliningTheAlarmQuestionAsksAndClosesIt()
        {
            await AskForHelp();

            Screen.Tap("I cannot help");
            await Screen.AnswerDialog("Yes");

            await Screen.WaitUntil(() => !(Screen.Visible is AskForHelpPage), "the question closed");
            // Declining clears the first aider state to None.
            Assert.Equal(Config.EFirstAiderState.None, m_config.FirstAiderState);
        }

        [Fact]
        public async Task TheHelpersPageShowsTheTimeAndItsMapRoutesOnceThePositionIsKnown()
        {
            await AskForHelp();
            Screen.SlideRight(Screen.Find<SliderControl>());
            await Screen.WaitUntil(() => Screen.Visible is FirstAiderDoHelp, "the helper's page is shown");
            // About 220 m on foot.
            Assert.True(Screen.Shows("about 3 min"));

            // The phone has no fix yet (as just after a restart) when the map opens; then one comes.
            LocationProvider.Instance.CurrentPosition.Location.IsValid = false;
            Screen.Tap("Map");
            await Screen.WaitUntil(() => Screen.Visible is FirstAiderFullMapPage, "the map is shown");
            var map = Screen.Find<TKCustomMap>();
            // With no valid fix no route is drawn; the route must appear only after UpdatePosition
            // supplies one.
            Assert.Empty(map.Routes);
            Assert.True(await LocationProvider.Instance.UpdatePosition());
            await Screen.WaitUntil(() => map.Routes.Any(), "the route to the site is drawn");

            // Closes the map through its close_small.png toolbar item before ending the help.
            var page = (ContentPage)Screen.Visible;
            ((IMenuItemController)page.ToolbarItems.First(i => ((FileImageSource)i.IconImageSource).File == "close_small.png")).Activate();
            AppControl.Instance.DeclineHelp();
            await Screen.WaitUntil(() => !(Screen.Visible is FirstAiderDoHelp), "the helper's page closed");
        }

        [Fact]
        public async Task TheListOfFirstAidersStopsUpdatingWhenClosed()
        {
            var page = new FirstAiderDetails();
            await App.FlyoutPage.Navigation.PushModalAsync(new NavigationPage(page));
            await Screen.WaitUntil(() => Screen.Visible == page, "the list is shown");
            // A slow listener keeps busy the update round in which a first aider turns up.
            var roundBusy = new SemaphoreSlim(0);
            page.PropertyChanged += (s, e) =>
            {
                // Only the round that reports one first aider releases the semaphore, then sleeps
                // 500 ms to keep that round busy while Back is tapped.
                if (e.PropertyName == FirstAiderDetails.NumberOfFirstAidersPropertyName && page.NumberOfFirstAiders == "1")
                {
                    roundBusy.Release();
                    Thread.Sleep(500);
                }
            };
            var aider = new RescueManagerFirstAiderInfo { FirstAiderName = "Near", Distance = 300 };
            AppControl.Instance.RescueManager.FirstAiderInfos.Add(aider);
            try
            {
                Assert.True(await roundBusy.WaitAsync(TimeSpan.FromSeconds(5)));
                Screen.Tap("Back");
                // A snapshot taken at close; if any update still reached the page during the
                // second after, the assertion below would fail.
                var shown = page.Info1.HasFirstAider;

                await Task.Delay(1000);
                Assert.Equal(shown, page.Info1.HasFirstAider);
            }
            finally
            {
                // RescueManager is shared across tests, so the aider is removed even when an
                // assertion fails.
                AppControl.Instance.RescueManager.FirstAiderInfos.Remove(aider);
            }
        }

        /// <summary>
        /// Someone near this logged-in first aider asks for help; the app asks him.
        /// </summary>
        private async Task AskForHelp()
        {
            await LogIn();
            // No alarm of an earlier run is pending.
            m_config.FirstAiderState = Config.EFirstAiderState.None;
            // 0.002 degrees of latitude north of the site, about 222 m, matching the walking time
            // checked later.
            PhoneState.SetGpsPosition(c_latitude + 0.002, c_longitude);
            Assert.True(await LocationProvider.Instance.UpdatePosition());
            // A real alarm is created on the server for its id; the fresh GUID gives each run its
            // own validation key.
            var alarmId = await ServerCommunicationManager.Instance.AlarmService.AddUnregisteredUserAlarm(new AlarmUnregisteredProxy
            {
                Type = AlarmType.Heart,
                Position = new PositionProxy { Latitude = c_latitude, Longitude = c_longitude },
                MaxSiteDistance = 2000,
                ValidationKey = Guid.NewGuid().ToString("N"),
            });
            // The payload carries the server's alarm id and the same site and distance, and goes
            // straight to the first aider control.
            var payload = new FirstAiderPayload { Id = alarmId, Type = AlarmType.Heart, Latitude = c_latitude, Longitude = c_longitude, MaxSiteDistance = 2000 };

            Assert.True(AppControl.Instance.FirstAiderControl.OnAskForHelpForSite(payload));

            await Screen.WaitUntil(() => Screen.Visible is AskForHelpPage, "the question is shown");
            Assert.True(Screen.Shows("Someone near you needs first aid. Can you help?"));
        }
    }
}
