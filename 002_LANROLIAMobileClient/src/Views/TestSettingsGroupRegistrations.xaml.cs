/*
 * A Xamarin.Forms page that lists the logged-in user's test group subscriptions from the server
 * and lets the user delete one. OnAppearing and each successful delete call
 * RefreshSubscriptionList, which clears and refills the bound ObservableCollection.
 * OnListItemSelected tracks the chosen view model in _selectedItem, sets its Selected flag and
 * enables the Trash control, and OnRemoveSubscription deletes that item.
 */
using Acr.UserDialogs;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LANROLIA.MobileClient.ServerCommunication;

namespace LANROLIA.MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestSettingsGroupRegistrations : ContentPage
    {
        /// <summary>
        /// The item currently marked selected; while it is null the delete handler returns without
        /// doing anything.
        /// </summary>
        private TestGroupSubscriptionVM _selectedItem;

        public ObservableCollection<TestGroupSubscriptionVM> SubscriptionInfos { get; } = new ObservableCollection<TestGroupSubscriptionVM>();

        private ILogger ClassLog { get; } = Log.ForContext<TestSettingsGroupRegistrations>();

        public TestSettingsGroupRegistrations()
        {
            InitializeComponent();
            // Binding to the page itself lets XAML bindings resolve against this page's
            // properties, such as SubscriptionInfos.
            BindingContext = this;
            // Nothing is selected yet, so Trash starts disabled until OnListItemSelected receives
            // a non-null item.
            Trash.IsEnabled = false;
        }

        private async Task RefreshSubscriptionList()
        {
            // When not logged in it returns before clearing, so the list keeps whatever it showed
            // before.
            if (ConfigurationManager.ConfigurationManager.Instance.LoginState != ConfigurationManager.ConfigurationManager.ELoginState.eLoggedIn)
            {
                return;
            }
            // Cleared before fetching, so after a failed load the list stays empty.
            SubscriptionInfos.Clear();
            List<Generated.TestGroupSubscriptionProxy> subscriptions = null;
            using (var loading = UserDialogs.Instance.Loading(""))
            {
                ClassLog.Debug("Try to load subscriptions");
                subscriptions = await ServerCommunicationManager.Instance.TestGroupSubscriptionService.Get();
            }

            // Only a null result counts as failure; an empty list is a success and leaves the
            // collection empty.
            if (subscriptions == null)
            {
                ClassLog.Information("Failed to load subscriptions");
                UserDialogs.Instance.Toast(LANROLIA.MobileClient.Resources.AppResources.TestSettingsGroupRegistrations_Toast_FailedToLoad, TimeSpan.FromSeconds(3));
                return;
            }

            ClassLog.Information("Subscriptions loaded");
            foreach (var subscription in subscriptions)
            {
                SubscriptionInfos.Add(new TestGroupSubscriptionVM(subscription));
            }
        }

        private async void OnRemoveSubscription(object sender, EventArgs e)
        {
            if (_selectedItem == null)
            {
                return;
            }
            // On failure the toast is shown while the loading dialog is still open, and returning
            // disposes the dialog and skips the refresh.
            using (var loading = UserDialogs.Instance.Loading(""))
            {
                ClassLog.Information("Try to delete subscription");
                var deleted = await ServerCommunicationManager.Instance.TestGroupSubscriptionService.Delete(_selectedItem.Subscription.Id);
                if (!deleted)
                {
                    ClassLog.Information("Failed to delete subcription '{Subscription}'", _selectedItem.Subscription.OwnerEmail);
                    UserDialogs.Instance.Toast(String.Format(LANROLIA.MobileClient.Resources.AppResources.TestSettingsGroupRegistrations_Toast_FailedToDelete, _selectedItem.Subscription.OwnerEmail), TimeSpan.FromSeconds(2));
                    return;
                }
            }
            await RefreshSubscriptionList();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await RefreshSubscriptionList();
            ClassLog.Debug("Page opened");
        }

        private void OnListItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The previous item's flag is cleared first, so at most one view model has Selected
            // set to true.
            if (_selectedItem != null)
            {
                _selectedItem.Selected = false;
            }

            _selectedItem = (TestGroupSubscriptionVM)e.SelectedItem;
            // A null SelectedItem means deselection, so Trash is disabled again.
            if (_selectedItem == null)
            {
                Trash.IsEnabled = false;
                return;
            }
            _selectedItem.Selected = true;
            Trash.IsEnabled = true;
        }
    }
}
