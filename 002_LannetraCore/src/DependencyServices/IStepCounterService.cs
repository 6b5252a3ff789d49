namespace Lannetra.Core.DependencyServices
{
	public interface IStepCounterService
	{
		bool IsGoogleFitInstalled { get; }

		/// <summary>
		/// Allow to know if our application has the right to access the stepCounterService datas
		/// </summary>
		/// <value><c>true</c> if has autorizations; otherwise, <c>false</c>.</value>
		bool HasAutorizations { get; }
		/// <summary>
		/// Counterpart to IsGoogleFitInstalled; opens the store page for the fitness app.
		/// </summary>
		void OpenFitStorePage();
		void AuthenticateUser(System.Windows.Input.ICommand callback);
	}
}
