/*
 * Shows leaderboards from a ranking repository as one of four lists, chosen by two toggle pairs:
 * community or work, and all-time or current month. The constructor fetches the lists on a
 * background task and then displays the default community all-time one; work lists are loaded only
 * when the current user has a business name. Setting a toggle to true clears its partner and
 * re-runs DisplayRank, which assigns the chosen list to Ranking. The Ranking setter moves the
 * current user's entry out of a copy of that list into CurrentRanking, so the cached lists stay
 * whole.
 */
using Acr.UserDialogs;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories;
using Lannetra.Core.Resources;
using Lannetra.Core.Services.LocalDatabase;
using Lannetra.Core.ViewModels.Base;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Modules.Ranking
{
    public class MainRankingViewModel : BaseViewModel
    {
        private string _title;
        private List<DisplayRanking> ranking;
        private List<DisplayRanking> alwaysComunityRanking;
        private List<DisplayRanking> monthlyComunityRanking;
        private List<DisplayRanking> businessUsersRanking;
        private List<DisplayRanking> monthlyBusinessUsersRanking;
        private DisplayRanking currentRanking;
        private bool isCommunityChecked;
        private bool isWorkChecked;
        private bool isAlwaysChecked;
        private bool isCurrentMonthChecked;
        private bool isWorkCurrentMonth;
        private bool hasBusiness;
        private bool isLoading;
        private bool _isCurrentRankingAvailable;

        private readonly RankingRepository rankingRepository;

        public MainRankingViewModel ()
        {
            rankingRepository = new RankingRepository ();
            // A user with an empty or null business name never gets the work lists loaded, so
            // those lists stay null.
            HasBusiness = !string.IsNullOrEmpty (Lannetra.Core.Helpers.Context.Instance.CurrentUser.BusinessName);

            // Backing fields are set directly so the setters' DisplayRank does not run before any
            // list has been loaded.
            isCommunityChecked = true;
            isAlwaysChecked = true;
            Title = Lannetra.Core.Resources.Strings.rankingTitle;

            // Loading and the first display run on a thread-pool task; the constructor returns
            // before any data exists, and Ranking stays null until then.
            Task.Run (async () =>
            {
                await LoadData ();
                DisplayRank ();
            });
        }

        private async Task LoadData ()
        {
            IsLoading = true;

            var comunity = await rankingRepository.GetCommunityUsers ();
            // Each list puts the current user's entry (IsCurrentUser 1) first, then sorts by
            // ascending Position; entries whose position could not be parsed carry −1 and so come
            // before position 1.
            alwaysComunityRanking = comunity.Select (x => new DisplayRanking (x)).OrderByDescending (x => x.IsCurrentUser).ThenBy (x => x.Position).ToList ();

            var monthlyComunity = await rankingRepository.GetMonthlyCommunityUsers ();
            monthlyComunityRanking = monthlyComunity.Select (x => new DisplayRanking (x)).OrderByDescending (x => x.IsCurrentUser).ThenBy (x => x.Position).ToList ();

            if (HasBusiness)
            {
                var allBusinessUsers = await rankingRepository.GetBusinessUsersRanking ();
                // Individual work entries keep the repository's order, with no re-sorting.
                businessUsersRanking = allBusinessUsers.Select (x => new DisplayRanking (x)).ToList ();

                var monthlyRank = new List<DisplayRanking> ();
                // Team ranking, built from the same business-user result: users are grouped by
                // Team, teams are ordered by total Fits descending, and they are numbered from 1.
                // Example: team A with 120 Fits and team B with 80 become positions 1 and 2; if
                // the current user is in B, the reorder below lists B first while B keeps Position
                // 2.
                var geroupedByTeam = allBusinessUsers.GroupBy (x => x.Team).OrderByDescending (x => x.Sum (y => y.Fits)).ToList ();
                for (int i = 0; i < geroupedByTeam.Count (); i++)
                {
                    monthlyRank.Add (new DisplayRanking
                    {
                        Position = i + 1,
                        Username = geroupedByTeam[i].Key,
                        Fits = geroupedByTeam[i].Sum (x => x.Fits),
                        RankOrTeam = string.Empty,
                        IsCurrentUser = geroupedByTeam[i].Any (x => x.IsCurrentUser == 1) ? 1 : 0
                    });
                }

                monthlyBusinessUsersRanking = monthlyRank.OrderByDescending (x => x.IsCurrentUser).ThenBy (x => x.Position).ToList ();
            }

            IsLoading = false;
        }

        private void DisplayRank ()
        {
            IsLoading = true;
            // With community unchecked the work lists are used, including when both community and
            // work are false.
            if (IsCommunityChecked)
            {
                if (IsAlwaysChecked)
                {
                    Ranking = alwaysComunityRanking;
                }
                else
                {
                    Ranking = monthlyComunityRanking;
                }
            }
            else
            {
                if (IsAlwaysChecked)
                {
                    Ranking = businessUsersRanking;
                }
                else
                {
                    Ranking = monthlyBusinessUsersRanking;
                }
            }

            // True only for the team-totals view, where work and current month are both checked.
            IsWorkCurrentMonth = IsWorkChecked && IsCurrentMonthChecked;
            IsLoading = false;
        }

        private ICommand showRankListCmd;

        public ICommand ShowRankListCmd
        {
            get
            {
                // Created once and cached; disabled while IsBusy.
                return showRankListCmd ?? (showRankListCmd = new Command (PerformShowRankList, () => !IsBusy));
            }
        }

        private void PerformShowRankList ()
        {
            // Navigation is started without awaiting it.
            NavigationService.NavigateToAsync<RankListViewModel> ();
        }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged (nameof (Title));
            }
        }

        public List<DisplayRanking> Ranking
        {
            get => ranking;
            set
            {
                // Works on a copy, so removing the current user's row leaves the cached source
                // list intact and switching back finds the row again. Only the first row with
                // IsCurrentUser 1 is pulled out; if there is none, CurrentRanking keeps its
                // earlier value. Null or empty lists are stored as given.
                if (value != null && value.Count > 0)
                {
                    ranking = new List<DisplayRanking> (value);
                    int existingRankIndex = ranking.FindIndex (x => x.IsCurrentUser == 1);
                    if (existingRankIndex != -1)
                    {
                        CurrentRanking = ranking[existingRankIndex];
                        ranking.RemoveAt (existingRankIndex);
                    }
                }
                else
                {
                    ranking = value;
                }

                OnPropertyChanged (nameof (Ranking));
            }
        }

        public bool IsCommunityChecked
        {
            get => isCommunityChecked;
            set
            {
                isCommunityChecked = value;
                OnPropertyChanged (nameof (IsCommunityChecked));
                // Only true enforces exclusivity: it clears IsWorkChecked, whose setter does
                // nothing more when given false, and then redraws; false just records the value.
                if (value)
                {
                    IsWorkChecked = false;
                    DisplayRank ();
                }
            }
        }

        public bool IsWorkChecked
        {
            get => isWorkChecked;
            set
            {
                isWorkChecked = value;
                OnPropertyChanged (nameof (IsWorkChecked));
                if (value)
                {
                    IsCommunityChecked = false;
                    DisplayRank ();
                }
            }
        }

        public bool IsAlwaysChecked
        {
            get => isAlwaysChecked;
            set
            {
                isAlwaysChecked = value;
                OnPropertyChanged (nameof (IsAlwaysChecked));
                if (value)
                {
                    // Same pattern for the period pair: all-time clears current month and then
                    // redraws.
                    IsCurrentMonthChecked = false;
                    DisplayRank ();
                }
            }
        }

        public bool IsCurrentMonthChecked
        {
            get => isCurrentMonthChecked;
            set
            {
                isCurrentMonthChecked = value;
                OnPropertyChanged (nameof (IsCurrentMonthChecked));
                if (value)
                {
                    IsAlwaysChecked = false;
                    DisplayRank ();
                }
            }
        }

        public bool IsWorkCurrentMonth
        {
            get => isWorkCurrentMonth;
            set
            {
                isWorkCurrentMonth = value;
                OnPropertyChanged (nameof (IsWorkCurrentMonth));
            }
        }

        public bool HasBusiness
        {
            get => hasBusiness;
            set
            {
                hasBusiness = value;
                OnPropertyChanged (nameof (HasBusiness));
            }
        }

        public bool IsLoading
        {
            get => isLoading;
            set
            {
                isLoading = value;
                OnPropertyChanged (nameof (IsLoading));
            }
        }

        public DisplayRanking CurrentRanking
        {
            get => currentRanking;
            set
            {
                currentRanking = value;
                // IsCurrentRankingAvailable follows whether a current-user entry is set.
                IsCurrentRankingAvailable = (value != null);
                OnPropertyChanged (nameof (CurrentRanking));
            }
        }

        public bool IsCurrentRankingAvailable
        {
            get => _isCurrentRankingAvailable;
            set
            {
                _isCurrentRankingAvailable = value;
                OnPropertyChanged (nameof (IsCurrentRankingAvailable));
            }
        }
    }

    /// <summary>
    /// Row shared by individual and team rankings; IsCurrentUser equal to 1 marks the current
    /// user's row.
    /// </summary>
    public class DisplayRanking
    {
        public int Position { get; set; }
        public string Username { get; set; }
        public int Fits { get; set; }
        public string RankOrTeam { get; set; }
        public int IsCurrentUser { get; set; }

        public DisplayRanking ()
        {

        }

        public DisplayRanking (CommunityUserDTO community)
        {
            // Position arrives as text, and anything that does not parse as an integer becomes −1.
            // Here RankOrTeam holds the fit rank as text, while the business constructor fills it
            // with the team name.
            var canParse = int.TryParse (community.Position, out int number);
            Position = canParse ? number : -1;
            Username = community.Username;
            Fits = community.Fits;
            RankOrTeam = community.FitRank.ToString ();
            IsCurrentUser = community.IsCurrentUser;
        }

        public DisplayRanking (BusinessUserDTO business)
        {
            var canParse = int.TryParse (business.Position, out int number);
            Position = canParse ? number : -1;
            Username = business.Username;
            Fits = business.Fits;
            RankOrTeam = business.Team;
            IsCurrentUser = business.IsCurrentUser;
        }
    }
}
