using Lannetra.Core.Models.Dto;
using Lannetra.Core.Services.LocalDatabase;
using Lannetra.Core.ViewModels.Base;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lannetra.Core.ViewModels.Modules.Ranking
{
    public class RankListViewModel : BaseViewModel
    {
        private List<FitRankDTO> fitRanks;
        public RankListViewModel ()
        {
            // Loaded in the background; FitRanks stays null until the local database query
            // returns.
            Task.Run (async () =>
            {
                var localDatabase = await LocalDatabase.Instance;
                FitRanks = await localDatabase.GetFitRanks ();
            });
        }

        public List<FitRankDTO> FitRanks
        {
            get => fitRanks;
            set
            {
                fitRanks = value;
                OnPropertyChanged (nameof (FitRanks));
            }
        }
    }
}
