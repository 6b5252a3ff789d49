/*
 * Holds a team's numeric id and its name.
 */
namespace Lannetra.Core.Models.Dto
{
	public class BusinessTeamDTO
	{
		public int Id { get; set; }
		public string Name { get; set; }
	}
}
