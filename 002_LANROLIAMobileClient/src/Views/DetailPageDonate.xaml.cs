/*
 * Lets the user donate one of three fixed amounts. Each handler runs a billing transaction of the
 * matching type while a loading dialog shows, then reports thanks or failure in an alert. On
 * appearing, the page colors the navigation bar from app resources, and the back button switches
 * to the map page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LANROLIA.MobileClient.Helpers;
using LANROLIA.MobileClient.Resources;
using Acr.UserDialogs;
using System.Threading.Tasks;
namespace LANROLIA.MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailPageDonate : ContentPage
    {
        #region Initialisierung

        public DetailPageDonate()
        {
            InitializeComponent();
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // When the flyout's Detail is not a NavigationPage, the cast yields null and the bar
            // colors stay unchanged.
            NavigationPage np = App.FlyoutPage.Detail as NavigationPage;
            if (np != null)
            {
                np.BarBackgroundColor = (Color)Application.Current.Resources["Color_Green_Dark"];
                np.BarTextColor = (Color)Application.Current.Resources["Color_Text_OnGreen"];
            }

        }
        #endregion

        #region Event Handling

        /// <summary>
        /// The three handlers differ only in the billing type passed.
        /// </summary>
        async void OnDonate2CHF()
        {
            await DoDonation(BillingTransaction.EBillingType.eDonate2);
        }


        async void OnDonate3CHF()
        {
            await DoDonation(BillingTransaction.EBillingType.eDonate3);
        }


        async void OnDonate5CHF()
        {
            await DoDonation(BillingTransaction.EBillingType.eDonate5);
        }

        static async Task DoDonation(BillingTransaction.EBillingType billingType)
        {
            bool success = false;
            // Disposing the loading dialog at the end of the using block closes it before either
            // alert appears.
            using (UserDialogs.Instance.Loading(AppResources.PageDonate_DonationPending))
            {
                BillingTransaction billingTransaction = new BillingTransaction();
                success = await billingTransaction.ExecuteTransaction(billingType);
            }

            if (success)
            {
                // The method is static, so alerts go through the flyout's Detail page rather than
                // this instance.
                await App.FlyoutPage.Detail.DisplayAlert(   AppResources.PageDonate_ThankYou_Title, 
                                                            AppResources.PageDonate_ThankYou_Text, 
                                                            AppResources.BtnText_Ok);
            }
            else
            {
            await App.FlyoutPage.Detail.DisplayAlert(   AppResources.PageDonation_Failed_Title,
                                                        AppResources.PageDonation_Failed_Text,
                                                        AppResources.BtnText_Ok);
            }
        }


        protected override bool OnBackButtonPressed()
        {
            App.MenuPage.SelectDetailPage((int)App.EDetailNavigationPage.eMapPage);
            // Returning true marks the press as handled, so default back navigation is skipped.
            return true;
        }



        #endregion
    }
}
