/*
 * Pairs a partnership with the text the user entered for it.
 */
using Lannetra.Core.Models.Commons;

namespace Lannetra.Core.Models.Dto
{
    public class PartnershipUserRequestDTO
    {
        public PartnershipDTO Partnership { get; set; }
        public string UserInput { get; set; }
    }
}
