/*
 * Drives the app's account screens against a server: logging in, refusing an invalid e-mail before
 * any request, editing the nickname, failing saves and deletion once the server is gone, and
 * registering a new account. Screen starts the app for each test, finds views by their text or
 * placeholder, and types, taps and answers dialogs. PhoneState collects the toast texts that the
 * assertions check. Each account gets a fresh e-mail from a GUID, so runs never meet an address
 * that is already registered.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LANROLIA.MobileClient.Helpers;
using LANROLIA.MobileClient.ServerCommunication;
using LANROLIA.MobileClient.Views;
using PhoneStandIn;
using Xunit;
using Config = LANROLIA.MobileClient.ConfigurationManager.ConfigurationManager;

namespace LANROLIA.Tests.Screens
{
    [Collection("Server")]
    public class AccountPagesTests
    {
        private const string c_password = "Screens-Pass1";

        private readonly ServerFixture m_server;

        public AccountPagesTests(ServerFixture server)
        {
            m_server = server;
            // Each test starts the app anew against the shared server.
            Screen.StartApp(server);
        }

        /// <summary>
        /// Personal info (logged out) → "Log in" opens the login page.
        /// </summary>
        private static void OpenLoginPage()
        {
            App.MenuPage.SelectDetailPage((int)App.EDetailNavigationPage.ePersonalInfo);
            Screen.Tap("Log in");
            Assert.IsType<LoginPage>(Screen.Visible);
        }

        [Fact]
        public async Task TheLoginPageRefusesAnInvalidEmail()
        {
            OpenLoginPage();
            Screen.Type("name@example.com", "no-address");
            Screen.Type("Password", c_password);
            // The server logs each request; counting token POSTs shows whether the page sent a
            // login at all.
            int TokenRequests() => m_server.Output.Count(l => l.StartsWith("[http] POST /Token"));
            var tokenRequests = TokenRequests();

            Screen.Tap("Log in");

            // A login request to the local backend would be answered by now.
            await Task.Delay(1000);
            // An unchanged count shows that the page refused the address itself, without asking
            // the server.
            Assert.Equal(tokenRequests, TokenRequests());
            Assert.DoesNotContain("Login failed.", PhoneState.Toasts);
            Assert.True(Screen.Shows("Enter a valid e-mail address"));
            Assert.IsType<LoginPage>(Screen.Visible);
            Assert.Equal(Config.ELoginState.eLoggedOut, Config.Instance.LoginState);
        }

        [Fact]
        public async Task TheLoginPageLogsInAndThePersonalInfoShowsTheAccount()
        {
            var email = $"screens.login.{Guid.NewGuid():N}@example.org";
            await m_server.RegisterConfirmedUserAsync(email, c_password, "ScreensLogin");
            OpenLoginPage();
            Screen.Type("name@example.com", email);
            Screen.Type("Password", c_password);

            Screen.Tap("Log in");

            // The page closing and returning to the personal info page marks the end of the login.
            await Screen.WaitUntil(() => Screen.Visible is DetailPagePersonalInfo, "the login page closed");
            Assert.Equal(Config.ELoginState.eLoggedIn, Config.Instance.LoginState);
            Assert.Equal("ScreensLogin", Config.Instance.UserInfo.Nickname);
            Assert.Contains("You are logged in.", PhoneState.Toasts);
            await Screen.WaitUntil(() => Screen.Shows("Your account") && Screen.Shows(email), "the account is shown");
            // Once logged in, the menu entry for personal info is titled "My account".
            Assert.Equal("My account", App.MenuPage.MenuList[(int)App.EDetailNavigationPage.ePersonalInfo].Title);
        }

        [Fact]
        public async Task TheAccountViewSavesANewNickname()
        {
            var email = $"screens.edit.{Guid.NewGuid():N}@example.org";
            await m_server.RegisterConfirmedUserAsync(email, c_password, "ScreensEdit", "DE", "+49 89 123456");
            var userInfo = Config.Instance.UserInfo;
            userInfo.EMail = email;
            userInfo.Password = c_password;
            userInfo.IsValid = true;
            // Logs in directly, without the login page, so the test starts on the account view.
            Assert.True(await ServerCommunicationManager.Instance.LoginAndUpdateUserInfo());
            App.MenuPage.SelectDetailPage((int)App.EDetailNavigationPage.ePersonalInfo);
            var save = Screen.Find<SelectableButton>(b => b.Text == "Save");
            // Save stays disabled until a field differs from the stored account.
            Assert.False(save.IsEnabled);

            Screen.Type("Nickname", "ScreensEdited");
            Assert.True(save.IsEnabled);
            Screen.Tap("Save");

            await Screen.WaitUntil(() => PhoneState.Toasts.Contains("Saved."), "the save is confirmed");
            Assert.Equal("ScreensEdited", userInfo.Nickname);
            Assert.Equal("ScreensEdited", (await ServerCommunicationManager.Instance.AccountService.Info()).Nickname);
            // After a successful save, nothing differs any more, so Save is disabled again.
            Assert.False(save.IsEnabled);
        }

        [Fact]
        public async Task WithTheServerGoneTheAccountViewKeepsThePhoneNumberToSaveAndTheAccount()
        {
            var email = $"screens.offline.{Guid.NewGuid():N}@example.org";
            var userInfo = Config.Instance.UserInfo;
            // The private server is disposed at the end of the block, so every later call from the
            // app finds no server.
            using (var server = new ServerFixture())
            {
                await server.RegisterConfirmedUserAsync(email, c_password, "ScreensOffline", "DE", "+49 89 123456");
                Screen.StartApp(server);
                userInfo.EMail = email;
                userInfo.Password = c_password;
                userInfo.IsValid = true;
                Assert.True(await ServerCommunicationManager.Instance.LoginAndUpdateUserInfo());
                App.MenuPage.SelectDetailPage((int)App.EDetailNavigationPage.ePersonalInfo);
            }
            var devicePhoneNumber = Config.Instance.DevicePhoneNumber;
            var save = Screen.Find<SelectableButton>(b => b.Text == "Save");
            int Failures() => PhoneState.Toasts.Count(t => t == "Saving failed.");

            // Fields are found by their placeholder; this one is the phone number.
            Screen.Type("+41 79 123 45 67", "+49 89 654321");
            Screen.Tap("Save");
            await Screen.WaitUntil(() => Failures() == 1, "the failed save is shown");
            // After the failed save the stored phone number and the device number are both
            // unchanged.
            Assert.Equal("+49 89 123456", userInfo.PhoneNumber);
            Assert.Equal(devicePhoneNumber, Config.Instance.DevicePhoneNumber);
            // Save stays enabled, so the change can be sent again.
            Assert.True(save.IsEnabled);

            Screen.Tap("Delete account");
            await Screen.AnswerDialog("Yes");
            // Either a second failure or a changed login state ends the wait, so the test cannot
            // hang; the assertion then requires that the user is still logged in.
            await Screen.WaitUntil(() => Failures() == 2 || Config.Instance.LoginState != Config.ELoginState.eLoggedIn, "the deletion is answered");
            Assert.Equal(Config.ELoginState.eLoggedIn, Config.Instance.LoginState);
        }

        [Fact]
        public async Task TheRegisterPageCreatesAnAccountThatCanBeConfirmed()
        {
            var email = $"screens.register.{Guid.NewGuid():N}@example.org";
            App.MenuPage.SelectDetailPage((int)App.EDetailNavigationPage.ePersonalInfo);
            Screen.Tap("Create account");
            Assert.IsType<RegisterPage>(Screen.Visible);
            Screen.Type("name@example.com", email);
            Screen.Type("Password", c_password);
            Screen.Type("Nickname", "ScreensNew");
            Screen.Type("+41 79 123 45 67", "+41 79 555 66 77");

            // Not without agreeing to the terms.
            Screen.Tap("Create account");
            // Without the terms toggled on, the page shows the hint and sends nothing.
            Assert.True(Screen.Shows("Please agree to the terms and conditions"));

            // The terms switch is the Switch that Find returns on this page.
            Screen.Find<Xamarin.Forms.Switch>().IsToggled = true;
            Screen.Tap("Create account");

            await Screen.AnswerDialog("OK");
            await Screen.WaitUntil(() => Screen.Visible is DetailPagePersonalInfo, "the register page closed");
            // Confirming on the server succeeds only if the account was actually created.
            await m_server.ConfirmAccountAsync(email);
            Assert.Equal(email, Config.Instance.UserInfo.EMail);
        }
    }
}
