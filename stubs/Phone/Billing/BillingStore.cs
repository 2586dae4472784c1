// Stand-in: the phone's app store billing (on Android the Play Store's in-app billing), which the app asks to
// sell a product (the donations) and to consume a paid purchase so the product can be bought again.
// Nobody pays on this machine: every purchase ends unpaid (canceled by the user), unless a test's own call to
// AuthorizeNextPayment (internal, visible to the test project only) let exactly the next purchase be paid.
// No setting, start option or key makes it pay. Every purchase is recorded as a "[phone] purchase: ..." request.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

[assembly: InternalsVisibleTo("LANROLIA.Tests")]

namespace PhoneStandIn.Billing
{
    public enum PurchaseState
    {
        /// <summary>
        /// Paid; PurchaseToken identifies the payment.
        /// </summary>
        Purchased,

        /// <summary>
        /// Not paid: the user closed the payment sheet.
        /// </summary>
        Canceled
    }

    /// <summary>
    /// The store's answer to a purchase.
    /// </summary>
    public sealed class StorePurchase
    {
        internal StorePurchase(string productId, PurchaseState state, string purchaseToken)
        {
            ProductId = productId;
            State = state;
            PurchaseToken = purchaseToken;
            TimeUtc = DateTime.UtcNow;
        }

        public string ProductId { get; }

        public PurchaseState State { get; }

        /// <summary>
        /// Null when not paid.
        /// </summary>
        public string PurchaseToken { get; }

        public DateTime TimeUtc { get; }

        /// <summary>
        /// A consumed purchase is done with; the product can be bought again.
        /// </summary>
        public bool Consumed { get; internal set; }
    }

    /// <summary>
    /// The phone's store. The app connects (needs the network), buys and consumes; all members are thread-safe.
    /// </summary>
    public sealed class BillingStore
    {
        public const string PurchaseRequest = "purchase";

        private readonly object m_lock = new object();
        private readonly List<StorePurchase> m_purchases = new List<StorePurchase>();
        private bool m_connected;
        private int m_authorizedPayments;

        public static BillingStore Current { get; } = new BillingStore();

        private BillingStore()
        {
        }

        /// <summary>
        /// Connects to the store; fails while the phone has no network.
        /// </summary>
        public Task<bool> ConnectAsync()
        {
            lock (m_lock)
            {
                m_connected = PhoneState.NetworkUp;
                return Task.FromResult(m_connected);
            }
        }

        public Task DisconnectAsync()
        {
            lock (m_lock)
            {
                m_connected = false;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Shows the payment sheet for the product. It is paid only when a test authorized the payment before;
        /// otherwise the user cancels it. Buying a product whose paid purchase was not consumed yet fails.
        /// </summary>
        public Task<StorePurchase> PurchaseAsync(string productId)
        {
            if (string.IsNullOrEmpty(productId))
            {
                throw new ArgumentException("A product id is needed", nameof(productId));
            }

            StorePurchase purchase;
            lock (m_lock)
            {
                if (!m_connected)
                {
                    throw new InvalidOperationException("The store is not connected");
                }
                if (m_purchases.Any(p => p.ProductId == productId && p.State == PurchaseState.Purchased && !p.Consumed))
                {
                    throw new InvalidOperationException($"{productId} is already owned and not consumed");
                }

                if (m_authorizedPayments > 0)
                {
                    m_authorizedPayments--;
                    purchase = new StorePurchase(productId, PurchaseState.Purchased, Guid.NewGuid().ToString("N"));
                }
                else
                {
                    purchase = new StorePurchase(productId, PurchaseState.Canceled, null);
                }
                m_purchases.Add(purchase);
            }

            PhoneState.Request(PurchaseRequest, $"{productId} {(purchase.State == PurchaseState.Purchased ? "paid" : "not paid")}");
            return Task.FromResult(purchase);
        }

        /// <summary>
        /// Consumes a paid purchase; false for an unknown, unpaid or already consumed one.
        /// </summary>
        public Task<bool> ConsumePurchaseAsync(string productId, string purchaseToken)
        {
            lock (m_lock)
            {
                var purchase = m_purchases.FirstOrDefault(p => p.ProductId == productId && p.PurchaseToken != null
                                                               && p.PurchaseToken == purchaseToken);
                if (!m_connected || purchase == null || purchase.Consumed)
                {
                    return Task.FromResult(false);
                }
                purchase.Consumed = true;
                return Task.FromResult(true);
            }
        }

        /// <summary>
        /// Every purchase asked for, in order.
        /// </summary>
        public IReadOnlyList<StorePurchase> Purchases
        {
            get
            {
                lock (m_lock)
                {
                    return m_purchases.ToList();
                }
            }
        }

        /// <summary>
        /// Test hook: the next purchase gets paid (once per call).
        /// </summary>
        internal void AuthorizeNextPayment()
        {
            lock (m_lock)
            {
                m_authorizedPayments++;
            }
        }

        /// <summary>
        /// Test hook: forgets purchases, authorizations and the connection.
        /// </summary>
        internal void Reset()
        {
            lock (m_lock)
            {
                m_purchases.Clear();
                m_authorizedPayments = 0;
                m_connected = false;
            }
        }
    }
}
