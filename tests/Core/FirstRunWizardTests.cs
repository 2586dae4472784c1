using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LANROLIA.MobileClient.AppControl;
using LANROLIA.MobileClient.Resources;
using LANROLIA.MobileClient.Views;
using LANROLIA.Tests.Screens;
using PhoneStandIn;
using Xamarin.Forms;
using Xunit;
using Config = LANROLIA.MobileClient.ConfigurationManager.ConfigurationManager;

namespace LANROLIA.Tests.Core
{
    /// <summary>
    /// The xUnit collection injects the one ServerFixture shared with the other "Server" tests, and
    /// tests in a collection do not run at the same time.
    /// </summary>
    [Collection("Server")]
    public class FirstRunWizardTests
    {
        private readonly ServerFixture m_server;

        public FirstRunWizardTests(ServerFixture server)
        {
            m_server = server;
        }

        [Fact]
        public void TheWizardTakesAValidPhoneNumberOffersLoginAndMarksTheAppSetUp()
        {
            Screen.StartApp(m_server);
            var config = Config.Instance;
            // Config.Instance outlives each test, so an earlier test may have set this flag to
            // true; it is reset here so the final assert proves the wizard set it.
            config.SetupWizardCompleted = false;
            config.DoHelpAsFirstAider = false;

            AppControl.Instance.ShowFirstRunWizard();
            Assert.IsType<WizardPage>(PhoneScreen.TopPage);
            Assert.Equal(AppResources.WizardEnterPhoneNumber_Title, PhoneScreen.TopPage.Title);

            Screen.Type(AppResources.WizardEnterPhoneNumber_PhoneNumberPlaceholder, "12");
            // A two-digit number keeps Next hidden, so the next Type replaces the text instead of
            // moving on.
            Assert.False(Screen.Shows(AppResources.WizardPage_Next));
            Screen.Type(AppResources.WizardEnterPhoneNumber_PhoneNumberPlaceholder, "+41791234567");
            Screen.Tap(AppResources.WizardPage_Next);

            // Logged out: login or registration is offered; first-aider steps need a login.
            Assert.True(Screen.Shows(AppResources.PersonalInfoLoginRegister_Login));
            // Finished is tapped while still logged out, so the assertions below show the wizard
            // completes without a login.
            Screen.Tap(AppResources.WizardPage_Finished);

            Assert.True(config.SetupWizardCompleted);
            Assert.Equal("+41791234567", config.DevicePhoneNumber);
            Assert.IsNotType<WizardPage>(PhoneScreen.TopPage);
        }

        [Fact]
        public void TheWizardStaysOnItsDisplayedEntriesAtBothEnds()
        {
            Screen.StartApp(m_server);
            bool firstShown = false;
            bool lastShown = true;
            var wizard = new WizardPage(null, false);
            wizard.Entries = new List<WizardPage.WizardEntry>
            {
                new WizardPage.WizardEntry { Title = "A", ViewFactoryFunc = () => new Label(), ShouldDisplayEntry = () => firstShown },
                new WizardPage.WizardEntry { Title = "B", ViewFactoryFunc = () => new Label() },
                new WizardPage.WizardEntry { Title = "C", ViewFactoryFunc = () => new Label(), ShouldDisplayEntry = () => lastShown },
            };
            // A hidden first entry: the wizard opens on the first displayed one, and Back stays there.
            Assert.Equal("B", wizard.Title);
            wizard.SendBackButtonPressed();
            Assert.Equal("B", wizard.Title);

            // A step asks for the next page on the last entry.
            wizard.NextPage();
            // The first call moved from B to C; this second call on the last entry leaves C in
            // place.
            wizard.NextPage();
            Assert.Equal("C", wizard.Title);

            // The last entry is hidden while shown: the wizard goes back to the one before it.
            lastShown = false;
            // This makes the wizard read lastShown again, now false, so C is hidden and it falls
            // back to B.
            wizard.ReEvaluateContent();
            Assert.Equal("B", wizard.Title);
            // B is now the last displayed entry, so Finished is offered there.
            Assert.True(wizard.FinishedVisible);
        }

        [Fact]
        public async Task ATutorialPictureLoadsAgain()
        {
            Screen.StartApp(m_server);
            var picture = new WizardShowPicture("WizardRequestHelp1", true);
            var source = (StreamImageSource)picture.PictureSource;

            // The image reads and disposes the stream on each load (the view shown again).
            for (int i = 0; i < 2; i++)
            {
                // A new stream is asked for on each pass, so the second pass shows that disposing
                // the first does not stop the picture loading again.
                using (var stream = await source.Stream(CancellationToken.None))
                {
                    // ReadByte returns -1 at the end of the stream, so this needs at least one
                    // byte.
                    Assert.True(stream.ReadByte() >= 0);
                }
            }
        }
    }
}
