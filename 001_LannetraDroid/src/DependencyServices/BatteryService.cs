using Android.Content;
using Android.OS;
using Android.Provider;
using Lannetra.Core.DependencyServices;
using Lannetra.Droid.DependencyServices;
using Xamarin.Forms;

[assembly: Dependency(typeof(BatteryService))]
namespace Lannetra.Droid.DependencyServices
{
	/// <summary>
	/// The caller asks the user to change the setting when HasBatteryOptimizationEnabled is false,
	/// so it answers whether the app is exempt from battery optimisation.
	/// </summary>
	public class BatteryService : IBatteryService
	{
		public bool HasBatteryOptimizationEnabled()
		{
			var context = Android.App.Application.Context;
			var powerManager = (PowerManager)context.GetSystemService(Context.PowerService);

			return powerManager.IsIgnoringBatteryOptimizations(context.PackageName);
		}

		public void OpenBatterySettingPanel()
		{
			Intent intent = new Intent(Settings.ActionIgnoreBatteryOptimizationSettings);
			intent.SetFlags(ActivityFlags.NewTask);
			Android.App.Application.Context.StartActivity(intent);
		}
	}
}
