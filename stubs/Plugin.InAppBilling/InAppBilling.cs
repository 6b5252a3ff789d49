// Stand-in for Plugin.InAppBilling (Google Play billing): the store lists the monthly and yearly products asked for with
// their price in euros, holds no purchase and refuses every purchase, so the app stays unpaid. Only a test's own call
// may put another IInAppBilling in Current.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType
    {
        InAppPurchase,
        InAppPurchaseConsumable,
        Subscription,
        InAppPurchaseSubscription
    }

    public enum PurchaseState
    {
        Unknown,
        Purchased,
        Canceled,
        Refunded,
        Pending
    }

    public enum ConsumptionState
    {
        NoYetConsumed,
        Consumed
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public DateTime TransactionDateUtc { get; set; }
        public string ProductId { get; set; }
        public bool AutoRenewing { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState State { get; set; }
        public ConsumptionState ConsumptionState { get; set; }
        public bool IsAcknowledged { get; set; }
        public string Payload { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(string message) : base(message) { }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(bool reconnectIfCached = true);
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null);
        Task<bool> AcknowledgePurchaseAsync(string purchaseToken);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
    }

    public static class CrossInAppBilling
    {
        public static IInAppBilling Current { get; set; } = new InAppBillingImplementation();
    }

    public class InAppBillingImplementation : IInAppBilling
    {
        // The store's price list: a subscription's price by its period, as named at the end of its product id.
        static readonly Dictionary<string, decimal> Prices = new Dictionary<string, decimal> { ["monthly"] = 9.99m, ["yearly"] = 59.99m };

        public Task<bool> ConnectAsync(bool reconnectIfCached = true) => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        /// <summary>
        /// Google Play is never asked and the item type is ignored: the period is the text after
        /// the last underscore, or the whole id when it has none, so an id ending in _yearly gets
        /// 59.99 in French euro format, and an id with any other ending is dropped.
        /// </summary>
        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
            => Task.FromResult(productIds.Select(id => (Id: id, Period: id.Substring(id.LastIndexOf('_') + 1))).Where(p => Prices.ContainsKey(p.Period))
                .Select(p => new InAppBillingProduct
                {
                    ProductId = p.Id,
                    LocalizedPrice = Prices[p.Period].ToString("C", CultureInfo.GetCultureInfo("fr-FR")),
                }).ToList().AsEnumerable());

        /// <summary>
        /// Every purchase fails with this exception, and no store dialog opens.
        /// </summary>
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null)
            => Task.FromException<InAppBillingPurchase>(new InAppBillingPurchaseException("Aucun achat possible : " + productId));

        public Task<bool> AcknowledgePurchaseAsync(string purchaseToken) => Task.FromResult(false);

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
            => Task.FromResult(Enumerable.Empty<InAppBillingPurchase>());
    }
}
