/*
 * Start page of the senior fitness test. Choosing a date retrieves that date's test through
 * SSOService. One command opens the form and another sends the current test through the feedback
 * repository. While a retrieval or send runs, IsBusy is set and both commands are disabled through
 * their can-execute checks.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Lannetra.Core.Repositories;
using Lannetra.Core.Resources;
using Lannetra.Core.Services;
using Lannetra.Core.ViewModels.Base;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Modules.SSO
{
    public class IntroSSOViewModel : BaseViewModel
    {
		#region Commands

		ICommand startFormCmd;
		public ICommand StartFormCmd => startFormCmd ?? (startFormCmd = new Command(PerformStartFormCmd, () => !IsBusy));

		ICommand sendSSOCmd;
		public ICommand SendSSOCmd => sendSSOCmd ?? (sendSSOCmd = new Command(() => PerformSendSSO(), () => !IsBusy));

		void PerformStartFormCmd() => NavigationService.NavigateToAsync<MainSSOViewModel>();

		async Task PerformSendSSO()
		{
			HandleCommandBlock(true);
			FeedbackRepository feedbackRepository = new FeedbackRepository();
			bool hasSucceed = await feedbackRepository.SendSSOFeedback(SSOService.Instance.SeniorFitnessTest);
			if (hasSucceed)
			{
				UserDialogs.Instance.Alert(Strings.physical_condition_test_saved, Strings.success, Strings.okText);
			}
			else
			{
				UserDialogs.Instance.Alert(Strings.errorHasOccured, Strings.caution, Strings.okText);
			}
			HandleCommandBlock(false);
		}

		async Task HandleNewSeniorTest()
		{
			HandleCommandBlock(true);
			await SSOService.Instance.RetrieveSSO(PhysicalTestDate);
			HandleCommandBlock(false);
		}

		/// <summary>
		/// The casts hold because both command properties create Xamarin.Forms Command instances;
		/// ChangeCanExecute makes bound controls re-evaluate !IsBusy.
		/// </summary>
		void HandleCommandBlock(bool shouldBlock)
		{
			IsBusy = shouldBlock;
			((Command)StartFormCmd).ChangeCanExecute();
			((Command)SendSSOCmd).ChangeCanExecute();
		}
		#endregion

		#region Properties

		DateTime physicalTestDate;
		public DateTime PhysicalTestDate { get => physicalTestDate; 
			set
			{
				physicalTestDate = value;

				OnPropertyChanged(nameof(PhysicalTestDate));
				// Every date change starts a retrieval for that date without awaiting it.
				HandleNewSeniorTest();
			}
		}
		#endregion

		public IntroSSOViewModel()
		{
			// Assigning through the property here triggers an initial retrieval for today.
			PhysicalTestDate = DateTime.Now;
		}
    }
}
