/*
 * Describes an in-app store purchase: product and purchase ids, transaction date, auto-renew flag,
 * token and payload. It also holds the purchase and consumption states typed by
 * Plugin.InAppBilling and the app's own subscription type and payment platform.
 */
using System;
using Plugin.InAppBilling;
using Lannetra.Core.Models.Commons;

namespace Lannetra.Core.Models.Dto
{
    public class SubscriptionInAppDTO
    {
        public string ProductId { get; set; }
        public string PurchaseId { get; set; }
        public DateTime TransactionDate { get; set; }
        public SubscriptionType SubscriptionType { get; set; }
        public PaymentPlatform PaymentPlatform { get; set; }
        public bool AutoRenewing { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState State { get; set; }
        public ConsumptionState ConsumptionState { get; set; }
        public bool IsAcknowledged { get; set; }
        public string Payload { get; set; }
        public bool IsFmfClubMember { get; set; }
    }
}
