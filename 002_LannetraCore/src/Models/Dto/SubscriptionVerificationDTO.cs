/*
 * Pairs a payment platform and a store purchase state with the date the subscription ends.
 */
using Lannetra.Core.Models.Commons;
using Plugin.InAppBilling;
using System;

namespace Lannetra.Core.Models.Dto
{
    public class SubscriptionVerificationDTO
    {
        public PaymentPlatform Platform { get; set; }
        public PurchaseState State { get; set; }
        public DateTime EndsOn { get; set; }
    }
}
