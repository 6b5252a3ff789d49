/*
 * Holds the performance prediction that is passed in on navigation so that the page can bind to
 * it.
 */
using System.Threading.Tasks;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.ViewModels.Base;

namespace Lannetra.Core.ViewModels.Pages
{
    public class PredictionPageViewModel : BaseViewModel
    {
        public override Task InitializeAsync(object navigationData)
        {
            // The navigation data must be a PerformancePredictionDTO or null; any other type
            // throws InvalidCastException.
            PerformancePrediction = (PerformancePredictionDTO)navigationData;
            return base.InitializeAsync(navigationData);
        }
        public PerformancePredictionDTO PerformancePrediction
        {
            get => performancePrediction;
            set
            {
                performancePrediction = value;
                OnPropertyChanged(nameof(PerformancePrediction));
            }
        }
        PerformancePredictionDTO performancePrediction;
        public PredictionPageViewModel()
        {

        }
    }
}
