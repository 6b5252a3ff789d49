/*
 * Joins the user to a business with a token typed on this page, then moves on to team selection.
 * On success it fetches the business's teams, refreshes the current user's profile and saves it
 * locally. It then navigates forward with the team list as navigation data and drops this page
 * from the back stack, so Back does not return to token entry.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories;
using Lannetra.Core.ViewModels.Base;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Modules.AtWork
{
    public class WorkPageViewModel : BaseViewModel
    {
        string _workToken;
        List<BusinessTeamDTO> _teams;

        BusinessRepository businessRepository;
        AuthRepository authRepository;

        ICommand _joinWorkGroupCmd;

        public WorkPageViewModel()
        {
            businessRepository = new BusinessRepository();
            authRepository = new AuthRepository();
        }
        
        public ICommand JoinWorkGroupCmd => _joinWorkGroupCmd ?? (_joinWorkGroupCmd = new Command(async () => await JoinWorkGroup(), () => !IsBusy));

        private async Task JoinWorkGroup()
        {
            IsBusy = true;
            // A false result stops the flow and only clears IsBusy; no teams are fetched and no
            // navigation happens.
            var result = await businessRepository.JoinUserToBusiness(WorkToken);
            if(!result)
            {
                IsBusy = false;
                return;
            }

            var businessTeams = await businessRepository.GetBusinessTeams();
             
            Context.Instance.CurrentUser = await authRepository.GetUserInformations();
            Services.LocalFileStorage.LocalFileStorage.Instance.SaveUserProfile(Context.Instance.CurrentUser);

            // The team list passed here is what WorkPageDetailViewModel.InitializeAsync casts to
            // List<BusinessTeamDTO>.
            await NavigationService.NavigateToAsync<WorkPageDetailViewModel>(businessTeams);
            // This page is removed only after the new page is shown, so the stack is never left
            // without the current page on top.
            await NavigationService.RemoveLastFromBackStackAsync();

            IsBusy = false;
        }

        public string WorkToken
        {
            get => _workToken;
            set
            {
                _workToken = value;
            }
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
