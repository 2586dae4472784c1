/*
 * A modal page that switches the client between active and inactive for a chosen period. Each
 * handler turns its period into minutes, passes them to the configuration manager singleton's
 * SetInactivity, logs the choice and then closes the modal, with zero minutes meaning active
 * again. On appearing it recolors the navigation bar of the page at the top of the flyout page's
 * modal stack.
 */
using Serilog;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FASetStatus : ContentPage
    {
        /// <summary>
        /// Serilog logger whose entries carry this page type as their source context.
        /// </summary>
        private ILogger ClassLog { get; } = Log.ForContext<FASetStatus>();

        public FASetStatus()
        {
            InitializeComponent();
            // XAML bindings on this page resolve against the page's own members.
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // some appearance initialization, for design patern only.
            NavigationPage linkedNavigationPage = App.FlyoutPage.Navigation.ModalStack.Last() as NavigationPage;
            // Both colors come from application resources by key, and the resource dictionary
            // indexer throws if a key is missing.
            linkedNavigationPage.BarBackgroundColor = (Color)Application.Current.Resources["Color_Green_Dark"];
            linkedNavigationPage.BarTextColor = (Color)Application.Current.Resources["Color_Text_OnGreen"];
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private async void OnActivateClicked()
        {
            // Zero minutes of inactivity is what marks the client active again.
            ConfigurationManager.ConfigurationManager.Instance.SetInactivity(0);
            ClassLog.Information("Activating client");

            // The setting is stored before the modal is popped, so it is already in place when the
            // previous page shows.
            await Navigation.PopModalAsync();
        }

        private async void OnDeactivate1h()
        {
            int minutes = 60;
            ConfigurationManager.ConfigurationManager.Instance.SetInactivity(minutes);
            ClassLog.Information("Deactivating client for 1h");

            await Navigation.PopModalAsync();
        }


        private async void OnDeactivate2h()
        {
            // Periods are given in minutes, so 2h is 2 * 60 = 120.
            int minutes = 2 * 60;
            ConfigurationManager.ConfigurationManager.Instance.SetInactivity(minutes);
            ClassLog.Information("Deactivating client for 2h");

            await Navigation.PopModalAsync();
        }

        private async void OnDeactivate8h()
        {
            int minutes = 8 * 60;
            ConfigurationManager.ConfigurationManager.Instance.SetInactivity(minutes);
            ClassLog.Information("Deactivating client for 8h");

            await Navigation.PopModalAsync();
        }
        private async void OnDeactivate1d()
        {
            // One day is 24 * 60 = 1440 minutes.
            int minutes = 1 * 24 * 60;
            ConfigurationManager.ConfigurationManager.Instance.SetInactivity(minutes);
            ClassLog.Information("Deactivating client for 1d");

            await Navigation.PopModalAsync();
        }
        private async void OnDeactivate2d()
        {
            int minutes = 2 * 24 * 60;
            ConfigurationManager.ConfigurationManager.Instance.SetInactivity(minutes);
            ClassLog.Information("Deactivating client for 2d");

            await Navigation.PopModalAsync();
        }
        private async void OnDeactivate5d()
        {
            // Five days give 5 * 1440 = 7200 minutes.
            int minutes = 5 * 24 * 60;
            ConfigurationManager.ConfigurationManager.Instance.SetInactivity(minutes);
            ClassLog.Information("Deactivating client for 5d");

            await Navigation.PopModalAsync();
        }
        private async void OnDeactivate1w()
        {
            // One week is 7 * 1440 = 10080 minutes.
            int minutes = 1 * 7 * 24 * 60;
            ConfigurationManager.ConfigurationManager.Instance.SetInactivity(minutes);
            ClassLog.Information("Deactivating client for 1w");

            await Navigation.PopModalAsync();
        }
        private async void OnDeactivate2w()
        {
            int minutes = 2 * 7 * 24 * 60;
            ConfigurationManager.ConfigurationManager.Instance.SetInactivity(minutes);
            ClassLog.Information("Deactivating client for 2w");

            await Navigation.PopModalAsync();
        }
        private async void OnDeactivate3w()
        {
            // Three weeks give 3 * 10080 = 30240 minutes, the longest period this page offers.
            int minutes = 3 * 7 * 24 * 60;
            ConfigurationManager.ConfigurationManager.Instance.SetInactivity(minutes);
            ClassLog.Information("Deactivating client for 3w");

            await Navigation.PopModalAsync();
        }
    }
}
