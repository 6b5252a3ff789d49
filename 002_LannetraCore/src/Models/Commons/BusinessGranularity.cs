/*
 * Scope levels running from business down to member, with Unknown as the explicit zero.
 */
namespace Lannetra.Core.Models.Commons
{
	public enum BusinessGranularity
	{
		Unknown = 0,
		Business = 1,
		Team = 2,
		Member = 3,
	}
}
