/*
 * Checks the app's flyout menu and settings screens. One test taps every menu entry through the
 * menu's ListView and checks the detail page that opens, the flyout closing, the selection and the
 * legal page content. Back then returns home. The other tests check that a toggle button already
 * on takes its visual state once parented, and that the alarm sound preview stops when the
 * advanced settings close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANROLIA.MobileClient.AppControl;
using LANROLIA.MobileClient.Controls;
using LANROLIA.MobileClient.Droid;
using LANROLIA.MobileClient.Views;
using PhoneStandIn;
using Xamarin.Forms;
using Xunit;

namespace LANROLIA.Tests.Screens
{
    [Collection("Server")]
    public class MenuTests
    {
        private readonly ServerFixture m_server;

        public MenuTests(ServerFixture server)
        {
            m_server = server;
        }

        [Fact]
        public void EveryMenuEntryOpensItsPageAsTheDetailPage()
        {
            Screen.StartApp(m_server);
            // Maps each menu entry to the page type it must open; both legal entries use
            // HTMLDisplayPage.
            var expected = new Dictionary<App.EDetailNavigationPage, Type>
            {
                [App.EDetailNavigationPage.eMapPage] = typeof(DetailPageCallHelp),
                [App.EDetailNavigationPage.eFirstAiderStatus] = typeof(DetailPageFAStatus),
                [App.EDetailNavigationPage.ePersonalInfo] = typeof(DetailPagePersonalInfo),
                [App.EDetailNavigationPage.eSettings] = typeof(DetailPageSettings),
                [App.EDetailNavigationPage.eHelp] = typeof(DetailPageHelp),
                [App.EDetailNavigationPage.eTutorial] = typeof(WizardPage),
                [App.EDetailNavigationPage.eDonate] = typeof(DetailPageDonate),
                [App.EDetailNavigationPage.eTermsAndConditions] = typeof(HTMLDisplayPage),
                [App.EDetailNavigationPage.ePrivacyPolicy] = typeof(HTMLDisplayPage),
            };
            var menu = App.MenuPage;
            // The count check makes an entry added to the menu but missing here fail the test.
            Assert.Equal(expected.Count, menu.MenuList.Count);

            // Iterates a copy, so selection changes during the loop do not disturb the
            // enumeration.
            foreach (var entry in menu.MenuList.ToList())
            {
                // The flyout is opened before each tap, so the assertion below proves the
                // selection itself closed it.
                App.FlyoutPage.IsPresented = true;
                var list = Screen.Find<ListView>();
                list.NotifyRowTapped(menu.MenuList.IndexOf(entry));

                Assert.False(App.FlyoutPage.IsPresented);
                Assert.IsType(expected[entry.Id], Screen.Visible);
                // Exactly one entry may be selected, and it must be the one just tapped.
                Assert.Equal(entry, menu.MenuList.Single(e => e.IsSelected));
            }

            // The legal pages show their asset pages.
            menu.SelectDetailPage((int)App.EDetailNavigationPage.eTermsAndConditions);
            Assert.Contains("<h1>Terms and conditions</h1>", ((HtmlWebViewSource)Screen.Find<WebView>().Source).Html);

            // Back on a detail page returns home.
            Assert.True(PhoneStandIn.PhoneScreen.PressBack());
            Assert.IsType<DetailPageCallHelp>(Screen.Visible);
            // Pressing back also moves the menu selection back to the HOME entry.
            Assert.True(menu.MenuList[MasterDetailPageMenuItem.HOME].IsSelected);
        }

        [Fact]
        public void TheTestModeButtonShowsItsStateWhenPlacedOnAPageAlreadyOn()
        {
            Screen.StartApp(m_server);
            // Borrows the app's own toggle button style, and IsToggled is set while the new button
            // has no parent yet.
            var toggle = new ToggleButton { Style = Screen.Find<ToggleButton>().Style, IsToggled = true };

            // Adding the button to a Grid gives it a parent, after which its visual state must
            // already read ToggledOn.
            new Grid().Children.Add(toggle);

            Assert.Equal("ToggledOn", VisualStateManager.GetVisualStateGroups(toggle).Single().CurrentState.Name);
        }

        [Fact]
        public void TheAlarmSoundPreviewStopsWhenTheAdvancedSettingsClose()
        {
            Screen.StartApp(m_server);
            // Sound requests go through the Android audio player, which is registered only if none
            // is registered yet.
            if (DependencyService.Get<IAudioPlayerControlDeviceSpecific>() == null)
                DependencyService.Register<IAudioPlayerControlDeviceSpecific, AudioPlayerControlDroid>();
            App.MenuPage.SelectDetailPage((int)App.EDetailNavigationPage.eSettings);
            Screen.Tap("Advanced settings");
            Assert.IsType<AdvancedSettingsPage>(Screen.Visible);
            // Reads the detail of the phone's latest sound request.
            string LastSound() => PhoneState.Requests.Last(r => r.Kind == PhoneRequest.Sound).Detail;

            // Executing the first selectable button's command starts a preview, logged as a
            // request starting with "plays".
            Screen.Find<LANROLIA.MobileClient.Helpers.SelectableButton>().TapCommand.Execute(null);
            Assert.StartsWith("plays", LastSound());

            Assert.True(PhoneScreen.PressBack());
            Assert.IsType<DetailPageSettings>(Screen.Visible);
            Assert.Equal("stops", LastSound());
        }
    }
}
