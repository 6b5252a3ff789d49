/*
 * Statistics scope running from club to team to player; Unknown is zero.
 */
namespace Lannetra.Core.Models.Commons
{
	public enum ClubStatisticsType
	{
		Unknown = 0,
		Club = 1,
		Team = 2,
		Player = 3,
	}
}
