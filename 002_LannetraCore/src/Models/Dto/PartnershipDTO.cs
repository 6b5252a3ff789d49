/*
 * Describes a partnership offer: internal and public names and codes, a description, picture and
 * partner links, free trial days, a percentage off a paid subscription, an expiry date, a hidden
 * flag, and whether the offer needs manual validation or is reserved to new clients.
 * ValidManualCodes is one string, not a list.
 */
using System;

namespace Lannetra.Core.Models.Dto
{
    public class PartnershipDTO
    {
        public int Id { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime UpdatedOn { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public string PublicCode { get; set; }
        public string PublicName { get; set; }
        public int FreeTrialDays { get; set; }
        public int PaidSubscriptionPercentageOff { get; set; }
        public bool IsHidden { get; set; }
        public string PictureDescriptionURL { get; set; }
        public DateTime ExpiresOn { get; set; }
        public bool RequiresManualValidation { get; set; }
        public string PartnerURL { get; set; }
        public string ValidManualCodes { get; set; }
        public bool ReservedToNewClients { get; set; }
    }
}
