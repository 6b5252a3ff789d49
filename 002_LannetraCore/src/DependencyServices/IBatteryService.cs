/*
 * Platform contract that checks whether battery optimization is enabled and opens the battery
 * settings panel.
 */
namespace Lannetra.Core.DependencyServices
{
	public interface IBatteryService
	{
		 bool HasBatteryOptimizationEnabled();
		 void OpenBatterySettingPanel();
	}
}
