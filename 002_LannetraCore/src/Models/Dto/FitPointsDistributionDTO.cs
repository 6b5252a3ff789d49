/*
 * Holds the fit point and share fit point counts for one activity type.
 */
using Lannetra.Core.Models.Commons;

namespace Lannetra.Core.Models.Dto
{
    public class FitPointsDistributionDTO
    {
        public ActivityType ActivityType { get; set; }
        public int FitPoints { get; set; }
        public int ShareFitPoints { get; set; }
    }
}
