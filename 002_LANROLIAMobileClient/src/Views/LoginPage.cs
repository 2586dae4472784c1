using System;
using System.Text.RegularExpressions;
using Acr.UserDialogs;
using LANROLIA.MobileClient.Generated;
using LANROLIA.MobileClient.Helpers;
using LANROLIA.MobileClient.Resources;
using LANROLIA.MobileClient.ServerCommunication;
using LANROLIA.MobileClient.TelephonyManagement;
using Serilog;
using Xamarin.Forms;

namespace LANROLIA.MobileClient.Views
{
    /// <summary>
    /// The login page's logic; its layout is built in code in LoginPage.xaml.cs. The e-mail is
    /// edited in place in the configuration's user information, the password only when the login
    /// is started.
    /// </summary>
    public partial class LoginPage
    {
        public const string EmailValidPropertyName = "EmailValid";
        public const string NewPWDPropertyName = "NewPWD";

        private Label EmailInvalid;
        private Label PasswordInvalid;

        private bool m_emailValid;
        private string m_newPWD;

        protected ILogger ClassLog { get; } = Log.ForContext<LoginPage>();

        public LoginPage()
        {
            InitializeComponent();

            // The bindings built in InitializeComponent resolve against the page itself.
            BindingContext = this;
        }

        public ConfigurationManager.ConfigurationManager ConfigMgr => ConfigurationManager.ConfigurationManager.Instance;

        /// <summary>
        /// Set by the e-mail entry's validator.
        /// </summary>
        public bool EmailValid
        {
            get => m_emailValid;
            set
            {
                if (m_emailValid == value)
                    return;
                m_emailValid = value;
                OnPropertyChanged(EmailValidPropertyName);
            }
        }

        /// <summary>
        /// The same e-mail rule as the test settings page; the register page uses it too.
        /// </summary>
        public const string EmailRegEx = "^([0-9a-zA-Z]([\\+\\-_\\.][0-9a-zA-Z]+)*)+@(([0-9a-zA-Z][-\\w]*[0-9a-zA-Z]*\\.)+[a-zA-Z0-9]{2,17})$";

        public string EmailRegex => EmailRegEx;

        /// <summary>
        /// A password is needed to log in, and it follows the same rule as when it was chosen.
        /// </summary>
        public Func<string, bool> PasswordValidate => password =>
            !string.IsNullOrEmpty(password) && Regex.IsMatch(password, Validators.PasswordRegEx);

        public string NewPWD
        {
            get => m_newPWD;
            set
            {
                if (m_newPWD == value)
                    return;
                m_newPWD = value;
                OnPropertyChanged(NewPWDPropertyName);
            }
        }

        private string EMail => ConfigMgr.UserInfo.EMail;

        /// <summary>
        /// The validator may not have run yet (nothing typed), so the rule is checked here as well.
        /// </summary>
        private bool IsEmailValid => !string.IsNullOrEmpty(EMail) && Regex.IsMatch(EMail, EmailRegex);

        private async void OnLogin()
        {
            if (!IsEmailValid || !PasswordValidate(NewPWD))
            {
                ClassLog.Information("Login refused: e-mail or password is not valid");
                EmailInvalid.IsVisible = !IsEmailValid;
                PasswordInvalid.IsVisible = !PasswordValidate(NewPWD);
                return;
            }

            if (!TelephonyControl.Instance.NetworkState.HasDataConnection)
            {
                await UserDialogs.Instance.AlertAsync(new AlertConfig()
                    .SetTitle(AppResources.LoginPage_NoDataConnection_Title)
                    .SetMessage(AppResources.LoginPage_NoDataConnection_Text));
                return;
            }

            // The server communication logs in only with credentials marked valid.
            var userInfo = ConfigMgr.UserInfo;
            userInfo.Password = NewPWD;
            userInfo.IsValid = true;

            bool success;
            using (UserDialogs.Instance.Loading(AppResources.LoginPage_Progress_Login))
            {
                ClassLog.Information("Logging in as '{EMail}'", EMail);
                success = await ServerCommunicationManager.Instance.LoginAndUpdateUserInfo();
            }

            if (!success)
            {
                ClassLog.Information("Login as '{EMail}' failed", EMail);
                // Rejected credentials must not be retried by the automatic login.
                userInfo.IsValid = false;
                UserDialogs.Instance.Toast(AppResources.LoginPage_Toast_LoginFailed, TimeSpan.FromSeconds(3));
                return;
            }

            ClassLog.Information("Logged in as '{EMail}'", EMail);
            UserDialogs.Instance.Toast(AppResources.LoginPage_Toast_LoginSucceeded, TimeSpan.FromSeconds(3));
            await Navigation.PopModalAsync();
        }

        private async void OnForgotPassword()
        {
            if (!IsEmailValid)
            {
                EmailInvalid.IsVisible = true;
                return;
            }

            if (!await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
            {
                OkText = AppResources.BtnText_Yes,
                CancelText = AppResources.BtnText_No,
                Title = AppResources.LoginPage_ForgotPWD_Title,
                Message = AppResources.LoginPage_ForgotPWD_Text
            }))
            {
                return;
            }

            ClassLog.Information("Asking for a password reset for '{EMail}'", EMail);
            var sent = await ServerCommunicationManager.Instance.AccountService.ForgotPassword(new ForgotPasswordBindingModelProxy { Email = EMail });
            UserDialogs.Instance.Toast(
                sent ? AppResources.LoginPage_ForgotPWD_MailSent : AppResources.LoginPage_ForgotPWD_MailSendFailed,
                TimeSpan.FromSeconds(3));
        }

        private async void OnReconfirmMail()
        {
            if (!IsEmailValid)
            {
                EmailInvalid.IsVisible = true;
                return;
            }

            ClassLog.Information("Asking for a new confirmation mail for '{EMail}'", EMail);
            var sent = await ServerCommunicationManager.Instance.AccountService.ConfirmationEmail(new ConfirmationEmailBindingModelProxy { Email = EMail });
            UserDialogs.Instance.Toast(
                sent ? AppResources.LoginPage_Reconfirm_Succeeded : AppResources.LoginPage_Reconfirm_Failed,
                TimeSpan.FromSeconds(3));
        }

        private async void OnBack()
        {
            await Navigation.PopModalAsync();
        }
    }
}
