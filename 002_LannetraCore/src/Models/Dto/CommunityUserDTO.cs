/*
 * One ranking entry: id, name, fits, rank, position text and an integer current-user marker.
 */
using Lannetra.Core.Models.Commons;

namespace Lannetra.Core.Models.Dto
{
	public class CommunityUserDTO
	{
		public string Id { get; set; }
		public string Username { get; set; }
		public int Fits { get; set; }
		public FitRank FitRank { get; set; }
		public string Position { get; set; }
		public int IsCurrentUser { get; set; }
	}
}
