/*
 * Lets the user ask for an activity report over a date range. The range defaults to the last
 * month, ending now. The command sends both dates to the business repository while a loading
 * dialog is shown. The repository returns a bool: true shows an alert naming the current user's
 * email, and false shows a generic error alert. IsBusy is set for the whole request and is what
 * the command's CanExecute reads.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories;
using Lannetra.Core.Resources;
using Lannetra.Core.ViewModels.Base;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Modules.AtWork
{
    public class WorkActivityReportViewModel : BaseViewModel
    {
        BusinessRepository businessRepository;

        DateTime startDate;
        DateTime endDate;

        ICommand _generateReportCmd;

        public WorkActivityReportViewModel()
        {
            businessRepository = new BusinessRepository();

            // The default range is one month back from the moment the page is created. For
            // example, opening it on 15 March at 10:00 gives a StartDate of 15 February at 10:00.
            StartDate = DateTime.Now.AddMonths(-1);
            EndDate = DateTime.Now;
        }
        
        /// <summary>
        /// The command is created on first access and cached, so every binding gets the same
        /// Command instance.
        /// </summary>
        public ICommand GenerateReportCmd => _generateReportCmd ?? (_generateReportCmd = new Command(async () => await PerformReportGeneration(), () => !IsBusy));

        private async Task PerformReportGeneration()
        {
            IsBusy = true;
            UserDialogs.Instance.ShowLoading(Strings.creation_pending);

            var result = await businessRepository.GenerateActivityReport(StartDate, EndDate);
            // The loading dialog is hidden as soon as the repository answers and before either
            // alert, so the two dialogs never overlap.
            UserDialogs.Instance.HideLoading();

            if(result)
            {
                UserDialogs.Instance.Alert(string.Format(Strings.summary_check_email, Context.Instance.CurrentUser.Email), Strings.creation_pending, Strings.okText);
            }
            else
            {
                UserDialogs.Instance.Alert(Strings.errorHasOccured, Strings.error, Strings.okText);
            }

            IsBusy = false;
        }

        public DateTime StartDate
        {
            get => startDate;
            set
            {
                startDate = value;
                OnPropertyChanged(nameof(StartDate));
            }
        }

        public DateTime EndDate
        {
            get => endDate;
            set
            {
                endDate = value;
                OnPropertyChanged(nameof(EndDate));
            }
        }
    }
}
