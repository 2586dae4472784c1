/*
 * Collects e-mail, password, nickname, phone number and home country in properties of the page
 * itself, each raising PropertyChanged only when its value really changes. The public validator
 * delegates are run again by OnRegister, together with the agreement check, before anything is
 * sent. The constructor proposes the stored e-mail, the device's number and the country of the
 * cellular network, and sets BindingContext last, after InitializeComponent. A successful
 * registration copies the sent values into the stored user information, persists it and closes
 * this modal page once the alert is dismissed. A failure shows a toast and keeps the page open
 * with its input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Acr.UserDialogs;
using LANROLIA.MobileClient.ConfigurationManager;
using LANROLIA.MobileClient.Generated;
using LANROLIA.MobileClient.Helpers;
using LANROLIA.MobileClient.Resources;
using LANROLIA.MobileClient.ServerCommunication;
using LANROLIA.MobileClient.TelephonyManagement;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Views
{
    /// <summary>
    /// Creates a new account. The server mails a confirmation link; once it is confirmed, the user
    /// logs in on the login page with the e-mail and password entered here.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPage : ContentPage
    {
        /// <summary>
        /// A nickname must not be blank.
        /// </summary>
        public const string NicknameRegEx = "\\S";

        private string m_email;
        private string m_password;
        private string m_nickname;
        private string m_phoneNumber;
        private bool m_agreed;
        /// <summary>
        /// The agreement error is raised only by a registration attempt (OnRegister) and cleared as
        /// soon as Agreed becomes true.
        /// </summary>
        private bool m_agreeErrorVisible;
        /// <summary>
        /// Indexes both CountryNames and UserInformation.AvailableCountries; these line up because
        /// CountryNames is projected from that list in the same order.
        /// </summary>
        private int m_selectedCountryIndex;

        protected ILogger ClassLog { get; } = Log.ForContext<RegisterPage>();

        public RegisterPage()
        {
            // The e-mail entered on the login page and the number of this phone are proposed.
            var configMgr = ConfigurationManager.ConfigurationManager.Instance;
            m_email = configMgr.UserInfo.EMail;
            m_phoneNumber = configMgr.DevicePhoneNumber;

            // The home country starts on the country the phone is in, else on the first entry.
            var isoCode = TelephonyControl.Instance.CellularISOCountryCode;
            // Only the names (Item1) are shown; OnRegister maps the chosen index back to the ISO
            // code in Item2 of the same entry.
            CountryNames = UserInformation.AvailableCountries.Select(e => e.Item1).ToList();
            // FindIndex gives -1 when no entry carries the cellular ISO code, and Math.Max turns
            // that into 0, the first country.
            m_selectedCountryIndex = Math.Max(0, UserInformation.AvailableCountries.FindIndex(e => e.Item2 == isoCode));

            InitializeComponent();

            // Bindings resolve against this page only from here, when every backing field and
            // CountryNames already hold their starting values.
            BindingContext = this;
        }

        public string Email
        {
            get => m_email;
            set { if (m_email == value) return; m_email = value; OnPropertyChanged(); }
        }

        public string Password
        {
            get => m_password;
            set { if (m_password == value) return; m_password = value; OnPropertyChanged(); }
        }

        public string Nickname
        {
            get => m_nickname;
            set { if (m_nickname == value) return; m_nickname = value; OnPropertyChanged(); }
        }

        public string PhoneNumber
        {
            get => m_phoneNumber;
            set { if (m_phoneNumber == value) return; m_phoneNumber = value; OnPropertyChanged(); }
        }

        public bool Agreed
        {
            get => m_agreed;
            set
            {
                if (m_agreed == value) return;
                m_agreed = value;
                OnPropertyChanged();
                // Unticking the box does not show the error again; only the next OnRegister call
                // does that.
                if (m_agreed)
                    AgreeErrorVisible = false;
            }
        }

        public bool AgreeErrorVisible
        {
            get => m_agreeErrorVisible;
            set { if (m_agreeErrorVisible == value) return; m_agreeErrorVisible = value; OnPropertyChanged(); }
        }

        public List<string> CountryNames { get; }

        /// <summary>
        /// The picker writes -1 while it has no items; the last valid choice is kept then.
        /// </summary>
        public int SelectedCountryIndex
        {
            get => m_selectedCountryIndex;
            set
            {
                // A value past the end of the list is dropped too, so OnRegister can index
                // AvailableCountries with the kept value.
                if (value < 0 || value >= CountryNames.Count || m_selectedCountryIndex == value) return;
                m_selectedCountryIndex = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each validator tests for null or empty first because Regex.IsMatch throws on a null
        /// input.
        /// </summary>
        public Func<string, bool> EmailValidate => email =>
            !string.IsNullOrEmpty(email) && Regex.IsMatch(email, LoginPage.EmailRegEx);

        public Func<string, bool> PasswordValidate => password =>
            !string.IsNullOrEmpty(password) && Regex.IsMatch(password, Validators.PasswordRegEx);

        /// <summary>
        /// "\S" matches a single non-blank character anywhere, so "  Ann " passes and is sent
        /// trimmed as "Ann", while "   " fails.
        /// </summary>
        public Func<string, bool> NicknameValidate => nickname =>
            !string.IsNullOrEmpty(nickname) && Regex.IsMatch(nickname, NicknameRegEx);

        /// <summary>
        /// The same rule as the personal information pages: at least 6 characters matching
        /// PhoneNumberRegEx.
        /// </summary>
        public Func<string, bool> PhoneValidate => number =>
            !string.IsNullOrEmpty(number) && number.Length >= 6 && Regex.IsMatch(number, Validators.PhoneNumberRegEx);

        private async void OnRegister()
        {
            // Set before the other checks so that the agreement error appears even when another
            // field is also invalid.
            AgreeErrorVisible = !Agreed;
            // Every field is checked again here regardless of what the page showed, so an invalid
            // value never reaches the server.
            if (!EmailValidate(Email) || !PasswordValidate(Password) || !NicknameValidate(Nickname) || !PhoneValidate(PhoneNumber) || !Agreed)
            {
                ClassLog.Information("Registration refused: the input is not complete");
                return;
            }

            var model = new RegisterBindingModelProxy
            {
                Email = Email,
                Password = Password,
                ConfirmPassword = Password,
                Nickname = Nickname.Trim(),
                HomeCountryISO2Char = UserInformation.AvailableCountries[SelectedCountryIndex].Item2,
                PhoneNumber = PhoneNumber
            };

            bool success;
            // Disposing the loading dialog at the end of the using block closes it before the
            // toast or the alert appears.
            using (UserDialogs.Instance.Loading(AppResources.RegisterPage_Progress_Registering))
            {
                ClassLog.Information("Registering '{EMail}'", Email);
                success = await ServerCommunicationManager.Instance.AccountService.Register(model);
            }

            if (!success)
            {
                ClassLog.Information("Registration of '{EMail}' failed", Email);
                UserDialogs.Instance.Toast(AppResources.RegisterPage_Toast_Failed, TimeSpan.FromSeconds(3));
                return;
            }

            // The login page starts with the new account's e-mail. The credentials become valid
            // only once the user has logged in.
            var userInfo = ConfigurationManager.ConfigurationManager.Instance.UserInfo;
            // The stored values are those in the model, so the nickname is kept trimmed and the
            // country as the ISO code that was sent.
            userInfo.EMail = model.Email;
            userInfo.Nickname = model.Nickname;
            userInfo.TwoCharISOCodeHomeCountry = model.HomeCountryISO2Char;
            userInfo.PhoneNumber = model.PhoneNumber;
            userInfo.Persist();

            ClassLog.Information("Registered '{EMail}'", Email);
            await UserDialogs.Instance.AlertAsync(new AlertConfig()
                .SetTitle(AppResources.RegisterPage_CreationSucceeded_Title)
                .SetMessage(AppResources.RegisterPage_CreationSucceeded_Text));
            // Awaiting the alert first means the page closes only after the user has dismissed it.
            await Navigation.PopModalAsync();
        }

        private async void OnShowTermsAndConditions()
        {
            // Wrapping the page in a NavigationPage gives the modal page a navigation bar that
            // shows its Title.
            await Navigation.PushModalAsync(new NavigationPage(new HTMLDisplayPage(true) { PageName = MenuPage.TermsAndConditionsPageName, Title = AppResources.TermsAndConditions_Title }));
        }

        private async void OnShowPrivacyPolicy()
        {
            await Navigation.PushModalAsync(new NavigationPage(new HTMLDisplayPage(true) { PageName = MenuPage.PrivacyPolicyPageName, Title = AppResources.PrivacyPolicy_Title }));
        }

        private async void OnBack()
        {
            // Nothing entered here is stored when the user leaves this way.
            await Navigation.PopModalAsync();
        }
    }
}
