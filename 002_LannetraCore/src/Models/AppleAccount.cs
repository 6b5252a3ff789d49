/*
 * Holds one account's email, name, token, status string and user id.
 */
namespace Lannetra.Core.Models
{
	public class AppleAccount
	{
		public string Email { get; set; }
		public string Name { get; set; }
		public string Token { get; set; }
		public string RealUserStatus { get; set; }
		public string UserId { get; set; }
	}
}
