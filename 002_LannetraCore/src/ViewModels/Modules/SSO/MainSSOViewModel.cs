/*
 * Saves the shared senior fitness test through SSOService and then returns to the previous page.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Lannetra.Core.Services;
using Lannetra.Core.ViewModels.Base;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Modules.SSO
{
    public class MainSSOViewModel : BaseViewModel
    {
		#region Commands

		ICommand validateSSOCmd;
		public ICommand ValidateSSOCmd => validateSSOCmd ?? (validateSSOCmd = new Command(() => PerformValidateSSOCmd()));

		async Task PerformValidateSSOCmd()
		{
			// The save is awaited, so navigation starts only after it finishes.
			await SSOService.Instance.SaveSSO(SSOService.Instance.SeniorFitnessTest);
			await NavigationService.NavigateToPreviousPageAsync();
		}

		#endregion
	}
}
