/*
 * Wizard step where the user types a phone number; the view binds to itself, and on leaving the
 * step the number is stored in configuration and telephony only if it passes validation.
 */
using LANROLIA.Common.ViewHelpers;
using LANROLIA.MobileClient.ConfigurationManager;
using LANROLIA.MobileClient.Helpers;
using LANROLIA.MobileClient.TelephonyManagement;
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WizardEnterPhoneNumber : ContentView, IManagedContentView
    {
		string _phoneNumber;
		public const string PhoneNumberPropertyName = "PhoneNumber";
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

		public event Action<bool> OnIsValid;

		public Func<string, bool> PhoneValidate
		{
			// A new delegate is built on each get; null, empty or under-6-character input fails
			// before the regex runs, and every call reports its result through OnIsValid.
			get { return new Func<string, bool>(
				number =>
				{

					if (string.IsNullOrEmpty(number) || number.Length < 6)
					{
						OnIsValid?.Invoke(false);
						return false;
					}
					var result = Regex.IsMatch(number, Validators.PhoneNumberRegEx);
					OnIsValid?.Invoke(result);
					return result;
				}); }
		}

		public WizardEnterPhoneNumber()
		{
			InitializeComponent();
			// The XAML bindings resolve against this view's own properties.
			BindingContext = this;
		}

		public void OnViewAppeared()
		{ }

		public void OnViewDisappeared()
		{
			// An invalid number leaves both stored values unchanged.
			if (!PhoneValidate(PhoneNumber)) return;
			ConfigurationManager.ConfigurationManager.Instance.DevicePhoneNumber = PhoneNumber;
			TelephonyControl.Instance.PhoneNumber = PhoneNumber;
		}

    }
}
