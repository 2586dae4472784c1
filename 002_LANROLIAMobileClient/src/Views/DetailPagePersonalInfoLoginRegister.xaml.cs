/*
 * Shows and edits the device phone number, and opens the login or register screens as modal pages.
 * The constructor binds the view to itself and seeds PhoneNumber from configuration. When the view
 * disappears, a number that passes PhoneValidate is written back to both the configuration and the
 * telephony control.
 */
using System;
using System.Text.RegularExpressions;
using LANROLIA.Common.ViewHelpers;
using LANROLIA.MobileClient.ConfigurationManager;
using LANROLIA.MobileClient.Helpers;
using LANROLIA.MobileClient.TelephonyManagement;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailPagePersonalInfoLoginRegister : ContentView, IManagedContentView
    {
        bool _usedAsEditPage;
        public const string UsedAsEditPagePropertyName = "UsedAsEditPage";

        string _phoneNumber;
        public const string PhoneNumberPropertyName = "PhoneNumber";

        public DetailPagePersonalInfoLoginRegister(bool usedAsEditpage = true)
        {
            InitializeComponent();
            // With the view as its own binding context, XAML bindings resolve to UsedAsEditPage
            // and PhoneNumber on this class.
            BindingContext = this;
            UsedAsEditPage = usedAsEditpage;
            PhoneNumber = ConfigurationManager.ConfigurationManager.Instance.DevicePhoneNumber;
        }

        #region Bindable Properties

        public bool UsedAsEditPage
        {
            get => _usedAsEditPage;
            set
            {
                // Returning on an equal value keeps PropertyChanged from firing when nothing
                // changed.
                if (_usedAsEditPage == value) return;
                _usedAsEditPage = value;
                OnPropertyChanged(UsedAsEditPagePropertyName);
            }
        }

        public string PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                if (_phoneNumber == value) return;
                _phoneNumber = value;
                OnPropertyChanged(PhoneNumberPropertyName);
            }
        }

        #endregion

        /// <summary>
        /// Null, empty or shorter-than-six inputs fail before the regex runs, so "12345" returns
        /// false, while a seven-character string is then checked against
        /// Validators.PhoneNumberRegEx.
        /// </summary>
        public Func<string, bool> PhoneValidate => number =>
                !string.IsNullOrEmpty(number) && number.Length >= 6
                    ? Regex.IsMatch(number, Validators.PhoneNumberRegEx)
                    : false;

        public void OnViewAppeared()
        {
            // NOOP
        }

        public void OnViewDisappeared()
        {
            // An invalid number is dropped without notice, so both stores keep their previous
            // value.
            if (!PhoneValidate(PhoneNumber)) 
                return;

            ConfigurationManager.ConfigurationManager.Instance.DevicePhoneNumber = PhoneNumber;
            TelephonyControl.Instance.PhoneNumber = PhoneNumber;
        }

        async void OnLogin()
        {
            // Wrapping the page in a NavigationPage gives the modal its own navigation stack.
            await Navigation.PushModalAsync(new NavigationPage(new LoginPage()));
        }

        async void OnRegister()
        {
            await Navigation.PushModalAsync(new NavigationPage(new RegisterPage()));
        }
    }
}
