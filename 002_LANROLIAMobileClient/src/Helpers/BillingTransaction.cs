using System;
using System.Threading.Tasks;
using PhoneStandIn.Billing;
using Serilog;

namespace LANROLIA.MobileClient.Helpers
{
    /// <summary>
    /// One donation bought through the phone's store. A donation is a consumable product: after it
    /// is paid, the purchase is consumed so the same amount can be donated again.
    /// </summary>
    public class BillingTransaction
    {
        public enum EBillingType
        {
            eDonate2,
            eDonate3,
            eDonate5
        }

        protected ILogger ClassLog { get; } = Log.ForContext<BillingTransaction>();

        /// <summary>
        /// The store's product id of a donation.
        /// </summary>
        public static string ProductId(EBillingType billingType)
        {
            switch (billingType)
            {
                case EBillingType.eDonate2:
                    return "donation_2chf";
                case EBillingType.eDonate3:
                    return "donation_3chf";
                case EBillingType.eDonate5:
                    return "donation_5chf";
                default:
                    throw new ArgumentOutOfRangeException(nameof(billingType), billingType, "no such donation");
            }
        }

        /// <summary>
        /// Buys the donation and consumes it. True when the store reports it paid; no connection to
        /// the store, a cancelled payment or a store error give false.
        /// </summary>
        public async Task<bool> ExecuteTransaction(EBillingType billingType)
        {
            var productId = ProductId(billingType);
            var store = BillingStore.Current;
            try
            {
                if (!await store.ConnectAsync())
                {
                    ClassLog.Information("Donation {ProductId}: no connection to the store", productId);
                    return false;
                }

                var purchase = await store.PurchaseAsync(productId);
                if (purchase == null || purchase.State != PurchaseState.Purchased)
                {
                    ClassLog.Information("Donation {ProductId} not paid", productId);
                    return false;
                }

                // The payment is done at this point; a failed consumption only keeps the same
                // amount from being bought again until it is consumed.
                if (!await store.ConsumePurchaseAsync(productId, purchase.PurchaseToken))
                {
                    ClassLog.Warning("Donation {ProductId} paid but not consumed", productId);
                }
                ClassLog.Information("Donation {ProductId} paid", productId);
                return true;
            }
            catch (Exception ex)
            {
                ClassLog.Error(ex, "Donation {ProductId} failed", productId);
                return false;
            }
            finally
            {
                await store.DisconnectAsync();
            }
        }
    }
}
