/*
 * Pairs a bonus event value with a point count.
 */
using Lannetra.Core.Models.Commons;

namespace Lannetra.Core.Models.Dto
{
	public class BonusFitPointsDistributionDTO
	{
		public FitBonusEvent BonusEvent { get; set; }
		public int FitPoints { get; set; }
	}
}
