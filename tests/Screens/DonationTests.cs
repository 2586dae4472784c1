using System.Linq;
using System.Threading.Tasks;
using LANROLIA.MobileClient.Resources;
using LANROLIA.MobileClient.Views;
using PhoneStandIn;
using PhoneStandIn.Billing;
using Xunit;

namespace LANROLIA.Tests.Screens
{
    [Collection("Server")]
    public class DonationTests
    {
        private readonly ServerFixture m_server;

        public DonationTests(ServerFixture server)
        {
            m_server = server;
        }

        [Fact]
        public async Task ADonationIsPaidOnlyAfterTheTestAuthorizedThePayment()
        {
            PhoneState.Reset();
            Screen.StartApp(m_server);
            App.MenuPage.SelectDetailPage((int)App.EDetailNavigationPage.eDonate);
            BillingStore.Current.Reset();

            Screen.Tap(AppResources.Donate_2CHF);
            var dialog = await PhoneState.WaitForDialogAsync(System.TimeSpan.FromSeconds(10));
            Assert.Equal(AppResources.PageDonation_Failed_Title, dialog.Title);
            dialog.Answer(AppResources.BtnText_Ok);

            // Only the next payment is authorized, so the 2 CHF attempt above stays cancelled and
            // the 5 CHF one goes through.
            BillingStore.Current.AuthorizeNextPayment();
            Screen.Tap(AppResources.Donate_5CHF);
            dialog = await PhoneState.WaitForDialogAsync(System.TimeSpan.FromSeconds(10));
            Assert.Equal(AppResources.PageDonate_ThankYou_Title, dialog.Title);
            dialog.Answer(AppResources.BtnText_Ok);

            var purchases = BillingStore.Current.Purchases;
            Assert.Equal(new[] { "donation_2chf", "donation_5chf" }, purchases.Select(p => p.ProductId));
            Assert.Equal(PurchaseState.Canceled, purchases[0].State);
            // The paid donation must also be marked consumed, not just purchased.
            Assert.True(purchases[1].State == PurchaseState.Purchased && purchases[1].Consumed);
        }
    }
}
