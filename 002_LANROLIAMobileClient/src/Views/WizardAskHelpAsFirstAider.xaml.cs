/*
 * A wizard step where the user chooses whether to help as a first aider. The choice is stored in
 * the shared configuration singleton, and a change notification is raised under
 * HelpAsFirstAiderPropertyName.
 */
using LANROLIA.MobileClient.ConfigurationManager;
using LANROLIA.MobileClient.LocationManagement;
using System;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WizardAskHelpAsFirstAider : ContentView
	{
        public const string HelpAsFirstAiderPropertyName = "HelpAsFirstAider";

        public WizardAskHelpAsFirstAider ()
		{
			InitializeComponent();
            // The view binds to itself so its XAML can reach ConfigMgr and react to the property
            // names raised here.
            BindingContext = this;
        }

        public ConfigurationManager.ConfigurationManager ConfigMgr { get { return ConfigurationManager.ConfigurationManager.Instance; } }

        private async void OnHelpAsFirstAiderHelpClicked()
        {
            var locationPermissionsGranted = await LocationProvider.Instance.AskForBackgroundLocationPermissions();

            // Opting in only sticks when background location permission is granted; a refusal
            // stores false.
            ConfigMgr.DoHelpAsFirstAider = locationPermissionsGranted;
            OnPropertyChanged(HelpAsFirstAiderPropertyName);
        }

        private void OnHelpAsFirstAiderNotHelpClicked()
        {
            ConfigMgr.DoHelpAsFirstAider = false;
            OnPropertyChanged(HelpAsFirstAiderPropertyName);
        }
    }
}
