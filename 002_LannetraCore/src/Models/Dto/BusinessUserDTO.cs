/*
 * One business ranking entry: name, fits, steps, team, position text and an integer current-user
 * marker.
 */
using Lannetra.Core.Models.Commons;

namespace Lannetra.Core.Models.Dto
{
	public class BusinessUserDTO
	{
		public string Username { get; set; }
		public int Fits { get; set; }
		public int Steps { get; set; }
		public string Team { get; set; }
		public string Position { get; set; }
		public int IsCurrentUser { get; set; }

	}
}
