/*
 * Backs a view for editing the logged-in user's profile, and is its own binding context, so the
 * XAML reads and writes nickname, password, phone number and home country through its properties.
 * The constructor fills these from the shared UserInformation held by the configuration singleton,
 * with fallbacks from telephony and configuration. Each setter of an edited value calls
 * CheckDirty, which keeps InformationCanBeSaved true only when the inputs validate and differ from
 * the stored user data. Saving sends a password change and a profile update to the account service
 * as separate requests, writes accepted values back into UserInformation and persists it. Logout
 * and account deletion each ask for confirmation first.
 */
using LANROLIA.Common.ViewHelpers;
using LANROLIA.MobileClient.ConfigurationManager;
using Acr.UserDialogs;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LANROLIA.MobileClient.Helpers;
using LANROLIA.MobileClient.Generated;
using LANROLIA.MobileClient.ServerCommunication;
using LANROLIA.MobileClient.Resources;
using LANROLIA.MobileClient.TelephonyManagement;

namespace LANROLIA.MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailPagePersonalInfoEdit : ContentView, IManagedContentView
    {
        /// <summary>
        /// Logger tagged with this class, used to trace country selection and the outcome of saves.
        /// </summary>
        protected ILogger ClassLog { get; } = Log.ForContext<DetailPagePersonalInfoEdit>();

        /// <summary>
        /// Creates an instance of the edit control, initialised with the data of the current user
        /// </summary>
        public DetailPagePersonalInfoEdit()
        {
            // When UserInfo is not valid, its home country is overwritten with the cellular ISO
            // country code before being read below, so the picker preselects the network's
            // country.
            if (!UserInfo.IsValid)
            {
                UserInfo.TwoCharISOCodeHomeCountry = TelephonyControl.Instance.CellularISOCountryCode;
            }
            var isoCode = UserInfo.TwoCharISOCodeHomeCountry;

            // Fills the picker names in AvailableCountries order and selects the entry whose ISO
            // code matches; if several match, the last one wins. If none matches, the setter is
            // never called, so the index stays 0 and NewHomeCountry keeps the stored code. For
            // example, with codes AT, DE, CH and isoCode DE, index 1 is selected.
            int idx = 0;
            UserInformation.AvailableCountries.ForEach(e =>
            {
                CountryNames.Add(e.Item1);
                if (e.Item2 == isoCode)
                {
                    // The name at idx was added one line earlier, so the setter's lookup into
                    // CountryNames stays in range; the setter then derives NewHomeCountry and runs
                    // CheckDirty.
                    SelectedCountryIndex = idx;
                }
                idx++;
            });

            // These assignments go through the setters, so each one runs CheckDirty; with
            // NicknameValid still false at this point, they all leave InformationCanBeSaved false.
            NewNickname = UserInfo.Nickname;
            NewHomeCountry = UserInfo.TwoCharISOCodeHomeCountry;
            PhoneNumber = UserInfo.PhoneNumber;
            if (string.IsNullOrEmpty(PhoneNumber))
            {
                // With no phone number stored for the user, the device number from configuration
                // is offered instead; because it then differs from UserInfo.PhoneNumber, it counts
                // as a change once the inputs validate.
                PhoneNumber = ConfigurationManager.ConfigurationManager.Instance.DevicePhoneNumber;
            }
            HidePassword = true;

            // InitializeComponent runs after the properties are filled, and BindingContext is set
            // last, so bindings resolve against this control with its initial values.
            InitializeComponent();
            BindingContext = this;
        }

        public ConfigurationManager.ConfigurationManager ConfigMgr { get => ConfigurationManager.ConfigurationManager.Instance; }

        bool m_nicknameValid;
        public const string NicknameValidPropertyName = "NicknameValid";
        /// <summary>
        /// CheckDirty requires this to be true before anything can be saved; setting it only raises
        /// the change notification and does not itself rerun CheckDirty.
        /// </summary>
        public bool NicknameValid
        {
            get { return m_nicknameValid; }
            set
            {
                if (m_nicknameValid == value)
                {
                    return;
                }
                m_nicknameValid = value;
                OnPropertyChanged(NicknameValidPropertyName);
            }
        }

        /// <summary>
        /// Provides a method for validating the inputs, using an anonymous method
        /// </summary>
        public Func<string, bool> PasswordValidate { get => (string password) =>
            {
                // An empty password means no password change is wanted, so it counts as valid; any
                // other text must match Validators.PasswordRegEx.
                if (string.IsNullOrEmpty(password))
                    return true;
                return Regex.IsMatch(password, Helpers.Validators.PasswordRegEx);
            };
        }

        string m_newPWD;
        public const string NewPWDPropertyName = "NewPWD";
        /// <summary>
        /// Provides the new password entered by the user
        /// </summary>
        public string NewPWD
        {
            get { return m_newPWD; }
            set
            {
                // Equal values return early, so CheckDirty and the notification run only on a real
                // change; clearing it after a successful change makes CheckDirty treat the
                // password as unchanged.
                if(m_newPWD == value ) { return; }
                m_newPWD = value;
                CheckDirty();
                OnPropertyChanged(NewPWDPropertyName);
            }
        }

        string m_newNickname;
        public const string NewNicknamePropertyName = "NewNickname";
        /// <summary>
        /// Provides the nickname entered by the user
        /// </summary>
        public string NewNickname
        {
            get { return m_newNickname; }
            set 
            {
                if(m_newNickname == value ) { return; }
                m_newNickname = value;
                CheckDirty();
                OnPropertyChanged(NewNicknamePropertyName);
            }
        }


        string _phoneNumber;
        public const string PhoneNumberPropertyName = "PhoneNumber";
        /// <summary>
        /// Provides the phone number entered by the user
        /// </summary>
        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set
            {
                if (_phoneNumber == value) { return; }
                _phoneNumber = value;
                CheckDirty();
                OnPropertyChanged(PhoneNumberPropertyName);
            }
        }

        /// <summary>
        /// Provides a method for validating the inputs, using an anonymous method
        /// </summary>
        public Func<string, bool> PhoneValidate
        {
            // Null, empty or shorter-than-six inputs fail without the regex being run; for example
            // "12345" returns false, while a number of six or more characters must also match
            // Validators.PhoneNumberRegEx.
            get => (string number) => !string.IsNullOrEmpty(number) && number.Length >= 6
                ? System.Text.RegularExpressions.Regex.IsMatch(number, Helpers.Validators.PhoneNumberRegEx) : false;
        }

        /// <summary>
        /// The user information instance that will be manipulated by the control
        /// </summary>
        public UserInformation UserInfo { get => ConfigMgr.UserInfo; }

        bool _hidePassword;
        public const string HidePasswordPropertyName = "HidePassword";
        /// <summary>
        /// A boolean indicating whether or not the password should be hidden
        /// </summary>
        public bool HidePassword
        {
            get { return _hidePassword; }
            set
            {
                if (_hidePassword == value)
                {
                    return;
                }
                _hidePassword = value;
                OnPropertyChanged(HidePasswordPropertyName);
            }
        }

        private List<string> m_countryNames = new List<string>();
        /// <summary>
        /// A list of available country names
        /// </summary>
        public List<string> CountryNames { get => m_countryNames; }

        /// <summary>
        /// Plain auto-property with no notification; the constructor and SelectedCountryIndex write
        /// it, and CheckDirty and the save compare it with the stored code.
        /// </summary>
        public string NewHomeCountry { get; set; }

        private int m_selectedCountryIndex;
        /// <summary>
        /// The item index selected form the list of available countries. Picker controls use this index integer for returning
        /// the currently selected item
        /// </summary>
        public int SelectedCountryIndex
        {
            get => m_selectedCountryIndex;
            set
            {
                // There is no equality check here, so each assignment recomputes the country and
                // reruns CheckDirty; the value must lie within CountryNames, otherwise the list
                // indexer throws ArgumentOutOfRangeException.
                m_selectedCountryIndex = value;
                var selectedCountryName = m_countryNames[m_selectedCountryIndex];
                // Maps the displayed name back to its ISO code; if no entry matches,
                // FirstOrDefault yields null and NewHomeCountry becomes null.
                NewHomeCountry = UserInformation.AvailableCountries.FirstOrDefault(e => e.Item1 == selectedCountryName)?.Item2;
                CheckDirty();
                ClassLog.Debug("New selected home country: {Country}", NewHomeCountry);
            }
        }

        private bool m_nformationCanBeSaved;
        public const string InformationCanBeSavedPropertyName = "InformationCanBeSaved";
        /// <summary>
        /// Returns true or false indicating whether or not the information required for an account has been entered or not.
        /// If all information has been entered returns true and this will enable the option for saving the data
        /// </summary>
        public bool InformationCanBeSaved
        {
            get => m_nformationCanBeSaved;
            set
            {
                if (m_nformationCanBeSaved == value)
                {
                    return;
                }
                m_nformationCanBeSaved = value;
                OnPropertyChanged(InformationCanBeSavedPropertyName);
            }
        }

        void CheckDirty()
        {
            // Validity is checked first, so invalid input disables saving even when it differs
            // from the stored data. For example, a valid nickname, an empty password, a valid
            // phone equal to the stored one and an unchanged country yield false; changing only
            // the country then yields true.
            if (!NicknameValid || !PasswordValidate(NewPWD) || !PhoneValidate(PhoneNumber))
            {
                InformationCanBeSaved = false;
                return;
            }
            if (NewNickname == UserInfo.Nickname && NewHomeCountry == UserInfo.TwoCharISOCodeHomeCountry 
                && string.IsNullOrEmpty(NewPWD) && PhoneNumber == UserInfo.PhoneNumber)
            {
                InformationCanBeSaved = false;
                return;
            }
            InformationCanBeSaved = true;
        }

        public void OnViewAppeared()
        {
        }

        public void OnViewDisappeared()
        {
        }

        /// <summary>
        /// Called when the save information button is touched. If nothing can be saved this method will do nothing. 
        /// </summary>
        async void OnSaveInformation()
        {
            // Returns early when CheckDirty has disabled saving, so unchanged or invalid data is
            // never sent.
            if (!InformationCanBeSaved) { return; }
            var upateInfo = new UpdateBindingModelProxy();
            var changed = false;
            bool userInfoChanged = false;
            // The password change is sent on its own before the profile update; a failed change
            // only shows a toast, and the profile update below still runs.
            if (!string.IsNullOrEmpty(NewPWD))
            {
                var passwordChange = new ChangePasswordBindingModelProxy()
                {
                     OldPassword = UserInfo.Password,
                      NewPassword = NewPWD
                };
                var success = await ServerCommunicationManager.Instance.AccountService.ChangePassword(passwordChange);
                if (success)
                {
                    // The stored password is updated only after the server accepts it, because it
                    // is sent as OldPassword on the next change; clearing NewPWD reruns CheckDirty
                    // through the setter.
                    UserInfo.Password = NewPWD;
                    userInfoChanged = true;
                    NewPWD = string.Empty;
                    ClassLog.Debug("New password stored");
                    UserDialogs.Instance.Toast(AppResources.PersonalInfoEdit_SaveSucceeded, TimeSpan.FromSeconds(3));
                }
                else
                {
                    UserDialogs.Instance.Toast(AppResources.PersonalInfoEdit_SaveFailed, TimeSpan.FromSeconds(3));
                }
            }
            // Only fields that differ from the stored values are set on the update request; if
            // none differ, changed stays false and no update is sent.
            if (NewNickname != UserInfo.Nickname)
            {
                upateInfo.Nickname = NewNickname;
                changed = true;
            }
            if (NewHomeCountry != UserInfo.TwoCharISOCodeHomeCountry)
            {
                upateInfo.HomeCountryISO2Char = NewHomeCountry;
                changed = true;
            }
            if (PhoneNumber != UserInfo.PhoneNumber)
            {
                upateInfo.PhoneNumber = PhoneNumber;
                changed = true;
            }
            if (changed)
            {
                var success = await ServerCommunicationManager.Instance.AccountService.Update(upateInfo);
                if (success)
                {
                    // Unchanged fields already equal the stored values, so copying both here
                    // unconditionally leaves them as they were.
                    UserInfo.Nickname = NewNickname;
                    UserInfo.TwoCharISOCodeHomeCountry = NewHomeCountry;
                    // Like nickname and country, the phone number is written to the configuration,
                    // telephony control and UserInfo only once the server has it.
                    if (upateInfo.PhoneNumber != null)
                    {
                        ConfigMgr.DevicePhoneNumber = upateInfo.PhoneNumber;
                        TelephonyControl.Instance.PhoneNumber = upateInfo.PhoneNumber;
                        UserInfo.PhoneNumber = upateInfo.PhoneNumber;
                    }
                    // Once the record is marked valid, a later construction of this control no
                    // longer overwrites the home country with the cellular code.
                    UserInfo.IsValid = true;
                    userInfoChanged = true;
                    ClassLog.Debug("Updated user info stored");
                    UserDialogs.Instance.Toast(AppResources.PersonalInfoEdit_SaveSucceeded, TimeSpan.FromSeconds(3));
                }
                else
                {
                    UserDialogs.Instance.Toast(AppResources.PersonalInfoEdit_SaveFailed, TimeSpan.FromSeconds(3));
                }
                ClassLog.Information("User info updated. Server returned success={Success}", success);
            }
            // Persist runs once for both requests, and only when at least one of them succeeded.
            if (userInfoChanged)
            {
                UserInfo.Persist();
            }
            // Recomputes against the updated UserInfo, so the save option turns off after a full
            // success but stays on for values the server rejected.
            CheckDirty();
        }

        async void OnLogout()
        {            
            // ConfigureAwait(true) resumes on the captured context, so the code after the dialog
            // continues on the UI thread.
            if (await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
            {
                OkText = AppResources.BtnText_Yes,
                CancelText = AppResources.BtnText_No,
                Title = AppResources.PersonalInfoEdit_LogoutQuestion_Title,
                Message = AppResources.PersonalInfoEdit_LogoutQuestion_Text
            }).ConfigureAwait(true))
            {
                ServerCommunicationManager.Instance.Logout();
                // After logout, both help options are switched off in the configuration.
                ConfigMgr.DoHelpAbroad = false;
                ConfigMgr.DoHelpAsFirstAider = false;
            }
        }

        async void OnDeleteAccount()
        {
            if (await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
            {
                OkText = AppResources.BtnText_Yes,
                CancelText = AppResources.BtnText_No,
                Title = AppResources.PersonalInfoEdit_DeleteQuestion_Title,
                Message = AppResources.PersonalInfoEdit_DeleteQuestion_Text
            }).ConfigureAwait(true))
            {
                // The request carries the logged-in user's id taken from UserInfo.
                var disableRequest = new UserIdBindingModelProxy() { UserId = UserInfo.LoggedInUserID };
                // The logout follows only once the server has disabled the account.
                if (await ServerCommunicationManager.Instance.AccountService.Disable(disableRequest))
                {
                    ServerCommunicationManager.Instance.Logout();
                }
                else
                {
                    UserDialogs.Instance.Toast(AppResources.PersonalInfoEdit_SaveFailed, TimeSpan.FromSeconds(3));
                }
            }
        }

        /// <summary>
        /// Handlers for the show and hide password controls; they only flip HidePassword, whose
        /// change notification reaches the bindings.
        /// </summary>
        void OnShowPassword(object sender, EventArgs e)
        {
            HidePassword = false;
        }
        void OnHidePassword(object sender, EventArgs e)
        {
            HidePassword = true;
        }
    }
}
