using Acr.UserDialogs;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Resources;
using Lannetra.Core.Services.LocalDatabase;
using Lannetra.Core.ViewModels.Base;
using System;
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
            // returns, and stays null with an error shown if it fails.
            Task.Run (async () =>
            {
                try
                {
                    var localDatabase = await LocalDatabase.Instance;
                    FitRanks = await localDatabase.GetFitRanks ();
                }
                catch (Exception)
                {
                    UserDialogs.Instance.Alert (Strings.errorHasOccured, Strings.error);
                }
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
