/*
 * Shows the details of a partnership offer the user has unlocked and lets them subscribe to it.
 * InitializeAsync builds Title and Description from the PartnershipUserRequestDTO received at
 * navigation. AcceptOfferCmd sends that same request through PartnershipRepository, showing a
 * loading indicator and then a success or error alert. IsBusy disables the command while a request
 * runs.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories;
using Lannetra.Core.Resources;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Modules.Partnership
{
    public class PartnershipDetailViewModel : Base.BaseViewModel
    {
        PartnershipUserRequestDTO _partnership;
        public PartnershipUserRequestDTO PartnershipRequest
        {
            get => _partnership;
            set
            {
                _partnership = value;
                OnPropertyChanged(nameof(PartnershipRequest));
            }
        }

        string _title;
        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        string _description;
        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        ICommand _acceptOfferCmd;
        public ICommand AcceptOfferCmd
        {
            // The command starts PerformAcceptOffer without awaiting it, so the CanExecute check
            // on IsBusy is what stops a second tap from sending another request.
            get => _acceptOfferCmd ?? (_acceptOfferCmd = new Command(
                () => { _ = PerformAcceptOffer(); },
                () => !IsBusy));
        }


        #region Commands

        public override Task InitializeAsync(object navigationData)
        {
            // The cast throws if the navigation data is not a PartnershipUserRequestDTO.
            // Partnership must be set, since every following line reads from it.
            PartnershipRequest = (PartnershipUserRequestDTO)navigationData;

            Title = $"{PartnershipRequest.Partnership.FreeTrialDays}{Strings.partnership_days_free_access.ToUpper()}";
            Description = Strings.partnership_freemonth_description2 + PartnershipRequest.Partnership.PublicName + Strings.partnership_offers_you +$"{PartnershipRequest.Partnership.FreeTrialDays}{Strings.partnership_days_free_coaching}";
            if (PartnershipRequest.Partnership.PaidSubscriptionPercentageOff > 0)
            {
                // The percentage shown is what remains to pay, not the discount. A
                // PaidSubscriptionPercentageOff of 30 gives a paidDiscount of 70, appended as 70%
                // to both Title and Description.
                int paidDiscount = 100 - PartnershipRequest.Partnership.PaidSubscriptionPercentageOff;

                Title += $" + {Strings.partnership_lannetra_premium_at.ToUpper()}{paidDiscount}%";
                Description += $" +{Strings.partnership_yearly_subscription_at}{paidDiscount}%";
            }

            // Appended after the optional discount text, so it always ends the description.
            Description += Strings.partnership_unlimited_access_explanation;

            return base.InitializeAsync(navigationData);
        }

        async Task PerformAcceptOffer()
        {
            // Set before anything is awaited and followed by ChangeCanExecute, so the bound button
            // is disabled at once.
            IsBusy = true;
            ((Command)AcceptOfferCmd).ChangeCanExecute();

            
            UserDialogs.Instance.ShowLoading(Strings.activating_offer);

           PartnershipRepository partnerhsipRepository = new PartnershipRepository();
            try
            {
                // On failure, the exception message is used as a resource key to look up the error
                // text; a message that is no key shows the generic error.
                await partnerhsipRepository.SubscribeToPartnership(PartnershipRequest);
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert(new AlertConfig
                {
                    Title = Strings.success,
                    Message = PartnershipRequest.Partnership.RequiresManualValidation ? Strings.partnership_validation_explanation : Strings.subscription_activated,
                    OkText = Strings.okText
                });

                // The return to the root page is not awaited, so the method goes on at once.
                _ = NavigationService.ReturnToRootAsync();
            }
            catch (Exception e)
            {
                UserDialogs.Instance.HideLoading();                
                UserDialogs.Instance.Alert(new AlertConfig
                {
                    Title = Strings.error,                    
                    Message = Strings.ResourceManager.GetString(e.Message) ?? Strings.errorHasOccured,
                    OkText = Strings.okText
                });
            }

           
           

            // Reached after both the success and the error path, so the button is enabled again
            // either way.
            IsBusy = false;
            ((Command)AcceptOfferCmd).ChangeCanExecute();
        }


      



        #endregion
    }
}
