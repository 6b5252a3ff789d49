/*
 * Shows the teams of a business the user has joined and lets them join one team or open the
 * activity report page. The team list arrives as navigation data in InitializeAsync. Both commands
 * are enabled only when that list is non-null and non-empty, so their CanExecute is re-raised
 * right after the list is set. Choosing a team opens an action sheet. The selected option joins
 * that team through the repository, then reloads the user's profile and saves it locally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories;
using Lannetra.Core.ViewModels.Base;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Modules.AtWork
{
    public class WorkPageDetailViewModel : BaseViewModel
    {
        List<BusinessTeamDTO> _teams;
        AuthRepository authRepository;
        BusinessRepository businessRepository;

        ICommand _selectBusinessTeamCmd;
        ICommand _generateActivityReportCmd;

        public WorkPageDetailViewModel()
        {
            authRepository = new AuthRepository();
            businessRepository = new BusinessRepository();
        }

        public override Task InitializeAsync(object navigationData)
        {
            // The cast expects a List<BusinessTeamDTO>: any other type throws
            // InvalidCastException, and null leaves both commands disabled.
            Teams = (List<BusinessTeamDTO>)navigationData;
            ((Command)SelectBusinessTeamCmd).ChangeCanExecute();
            ((Command)GenerateActivityReportCmd).ChangeCanExecute();

            return base.InitializeAsync(navigationData);
        }

        public ICommand SelectBusinessTeamCmd => _selectBusinessTeamCmd ?? (_selectBusinessTeamCmd = new Command(SelectBusinessTeam, () => Teams != null && Teams.Count > 0));

        public ICommand GenerateActivityReportCmd => _generateActivityReportCmd ?? (_generateActivityReportCmd = new Command(async () => await GenerateActivityReport(), () => Teams != null && Teams.Count > 0));

        private void SelectBusinessTeam()
        {
            IsBusy = true;

            // Each option's lambda captures its own team x, so tapping an entry joins exactly that
            // team. IsBusy stays true while the sheet is open and is reset only by Cancel or at
            // the end of SelectedBusinessTeam.
            var options = Teams.Select(x => new ActionSheetOption(x.Name, () => SelectedBusinessTeam(x))).ToList();

            UserDialogs.Instance.ActionSheet(new ActionSheetConfig
            {
                Title = Resources.Strings.work_chooseTeam,
                Cancel = new ActionSheetOption(Resources.Strings.subscription_later, () => { IsBusy = false; }),
                Options = options
            });
        }

        async Task GenerateActivityReport()
        {
            IsBusy = true;
            await NavigationService.NavigateToAsync<WorkActivityReportViewModel>();
            IsBusy = false;
        }

        async Task SelectedBusinessTeam(BusinessTeamDTO businessTeam)
        {
            // A failed join skips the profile refresh but still clears IsBusy, so the page is no
            // longer busy in either case.
            var result = await businessRepository.JoinUserToBusinessTeam(businessTeam);
            if (!result)
            {
                IsBusy = false;
                return;
            }

            // The profile is fetched again after a successful join and then saved locally.
            Context.Instance.CurrentUser = await authRepository.GetUserInformations();
            Services.LocalFileStorage.LocalFileStorage.Instance.SaveUserProfile(Context.Instance.CurrentUser);
            IsBusy = false;
        }

        public List<BusinessTeamDTO> Teams
        {
            get => _teams;
            set
            {
                _teams = value;
                OnPropertyChanged(nameof(Teams));
            }
        }
    }
}
