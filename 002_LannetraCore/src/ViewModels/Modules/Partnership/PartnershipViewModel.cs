/*
 * Lists partnerships that have not yet expired and asks for an access code before opening one. The
 * constructor starts a background task that fetches the list, with IsBusy set while it loads. A
 * correct code leads to PartnershipDetailViewModel with the partnership and the typed code.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories;
using Lannetra.Core.Resources;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Modules.Partnership
{
    public class PartnershipViewModel : Base.BaseViewModel
    {

        List<PartnershipDTO> _partnerships;
        public List<PartnershipDTO> Partnerships
        {
            get => _partnerships;
            set
            {
                _partnerships = value;
                OnPropertyChanged(nameof(Partnerships));
            }
        }

        public PartnershipViewModel()
        {
            IsBusy = true;
            PartnershipRepository partnershipRepository = new PartnershipRepository();
            Task.Run(async () =>
            {
                var list = await partnershipRepository.GetPartnerships();
                // ExpiresOn is compared with local time, and a partnership expiring exactly now is
                // still listed.
                Partnerships = list.Where(x => x.ExpiresOn >= System.DateTime.Now).ToList();
                IsBusy = false;
            });
        }


        #region commands

        public ICommand OpenPartnershipCmd
        {
            // Each read of the property builds a new Command, and the partnership arrives as the
            // command parameter.
            get => new Command<PartnershipDTO>(
            (PartnershipDTO partnership) =>
            {
                _ = PerformOpenPartnership(partnership);
            }
            );
        }

        async Task PerformOpenPartnership(PartnershipDTO partnership)
        {
            // The prompt masks the input as a password and can be cancelled. A cancelled prompt
            // ends the method without any message.
            PromptResult promptResult = await UserDialogs.Instance.PromptAsync(new PromptConfig()
            {
                InputType = InputType.Password,
                Title = Strings.partnership_accessCode,
                Message = Strings.planCreator_typeAccessCode,
                OkText = Strings.okText,
                CancelText = Strings.cancel,
                AutoCorrectionConfig = AutoCorrectionConfig.EnableWithoutPredictive,
                IsCancellable = true,               
            });

            if (!promptResult.Ok) { return; }
            // The comparison ignores case through ToLower on both sides, so typing abc matches a
            // code of ABC. A partnership with no public code rejects every entry.
            if (string.IsNullOrEmpty(partnership.PublicCode) || promptResult.Value.ToLower() != partnership.PublicCode.ToLower())
            {
                UserDialogs.Instance.Alert(new AlertConfig
                {
                    Title = Strings.error,                    
                    Message = Strings.error_invalidCode,
                    OkText = Strings.okText
                });
                return;
            }

            // The raw typed value is forwarded as UserInput, not the stored code.
            _ = NavigationService.NavigateToAsync<PartnershipDetailViewModel>(new PartnershipUserRequestDTO { Partnership = partnership, UserInput = promptResult.Value });

        }

        #endregion
    }
}
