/*
 * Describes one subscription of a user: type, start and end dates, payment platform, status and
 * cancellation reason, along with Stripe identifier fields and an Apple receipt field.
 * CoachingPlanGoal is nullable here, unlike in SubCycleDTO, so a subscription can carry no goal.
 */
using Lannetra.Core.Models.Commons;
using System;

namespace Lannetra.Core.Models.Dto
{
    public class SubscriptionDTO
    {
        public int Id { get; set; }
        public SubscriptionType SubscriptionType { get; set; }
        public DateTime StartsOn { get; set; }
        public DateTime EndsOn { get; set; }
        public PaymentPlatform PaymentPlatform { get; set; }
        public string StripeCustomerId { get; set; }
        public string StripeSubscriptionId { get; set; }
        public string StripeCardId { get; set; }
        public bool StripeCanceledRenewal { get; set; }
        public string AppleReceipt { get; set; }
        public SubscriptionStatus SubscriptionStatus { get; set; }
        public ReasonForCancellation ReasonForCancellation { get; set; }
        public CoachingPlanGoal? CoachingPlanGoal { get; set; }
        public string SubcriptionLabel { get; set; }
        public string ProductId { get; set; }
    }
}
