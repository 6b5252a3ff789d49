namespace Lannetra.Core.DependencyServices
{
	/// <summary>
	/// Google account session of the platform; logging out forgets the signed-in Google account.
	/// </summary>
	public interface IGoogleClientManager
	{
		void Logout();
	}
}
