/*
 * Shows the fit points earned in a session. InitializeAsync casts the navigation data to
 * GamificationSessionFitsParams and starts InitValues without awaiting it. InitValues builds a
 * points dictionary, either from the step count and the bonus distribution table or from the
 * points passed in. It then adds a Total entry and raises StartAnimation, or sets HasNoFits when
 * the sum is not positive. If either distribution table is null or empty, it navigates to the home
 * page and clears the back stack.
 */
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Resources;
using System;
using Lannetra.Core.Services.LocalDatabase;
using Xamarin.Forms;
using Lannetra.Core.ViewModels.Base;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows.Input;
using System.Linq;

namespace Lannetra.Core.ViewModels.Pages
{
    public class GamificationSessionFitsViewModel : BaseViewModel
    {
        #region Fields

        private double _kcal;
        private int _steps;
        private bool _hasNoFits;

        #endregion

        #region Events

        public event EventHandler StartAnimation;

        #endregion

        #region Commands

        public ICommand ContinueCmd
        {
            // A new Command is built on every read of this property.
            get { return new Command(PerformContinue); }
        }

        /// <summary>
        /// Keys are FitBonusEvent names or the keys passed in, plus "Total" once points are found.
        /// </summary>
        public Dictionary<string, int> PointsDictionary { get; set; }

        #endregion

        #region Getters / Setters

        public double Kcal
        {
            get { return _kcal; }
            set
            {
                _kcal = value;
                OnPropertyChanged();
            }
        }

        public int Steps
        {
            get { return _steps; }
            set
            {
                _steps = value;
                OnPropertyChanged();
            }
        }

        public bool HasNoFits
        {
            get { return _hasNoFits; }
            set
            {
                _hasNoFits = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Constructors

        public GamificationSessionFitsViewModel()
        {
        }

        #endregion

        #region BaseViewModel methods

        public override Task InitializeAsync(object navigationData)
        {
            // The task from InitValues is discarded, so base initialization completes before the
            // database reads and the points calculation finish.
            InitValues((GamificationSessionFitsParams)navigationData);
            return base.InitializeAsync(navigationData);
        }

        #endregion

        #region Private Methods

        private async Task InitValues(GamificationSessionFitsParams gamificationParams)
        {
            Kcal = gamificationParams.Kcal;
            Steps = gamificationParams.Steps;

            var database = await LocalDatabase.Instance;

            var bonusDistribution = await database.GetAllBonusFitPointsDistribution();
            var fitPointsDistribution = await database.GetAllFitPointsDistribution();

            if (bonusDistribution != null && fitPointsDistribution != null && bonusDistribution.Count > 0 && fitPointsDistribution.Count > 0)
            {
                if (Steps > 0)
                {
                    // Integer division gives whole thousands only. For example, 7500 steps gives
                    // 7500 / 1000 = 7, times the Step bonus FitPoints, and the Steps10K tier below
                    // is also added because 7000 <= 7500 < 20000.
                    PointsDictionary = new Dictionary<string, int>
                    {
                        { FitBonusEvent.Step.ToString(), (Steps / 1000) * bonusDistribution.FirstOrDefault(b => b.BonusEvent == FitBonusEvent.Step).FitPoints }
                    };

                    // The tiers do not overlap, so at most one tier bonus is added, and fewer than
                    // 3500 steps earns only the per-thousand points; 7000 to 19999 steps use the
                    // Steps10K entry.
                    if (_steps >= 3500 && _steps < 7000)
                    {
                        PointsDictionary.Add(FitBonusEvent.Steps3500.ToString(), bonusDistribution.FirstOrDefault(b => b.BonusEvent == FitBonusEvent.Steps3500).FitPoints);
                    }
                    else if (_steps >= 7000 && _steps < 20000)
                    {
                        PointsDictionary.Add(FitBonusEvent.Steps10K.ToString(), bonusDistribution.FirstOrDefault(b => b.BonusEvent == FitBonusEvent.Steps10K).FitPoints);
                    }
                    else if (_steps >= 20000)
                    {
                        PointsDictionary.Add(FitBonusEvent.Steps20K.ToString(), bonusDistribution.FirstOrDefault(b => b.BonusEvent == FitBonusEvent.Steps20K).FitPoints);
                    }
                }
                else
                {
                    // With no steps, the passed points are copied into a new dictionary inserted
                    // in descending order of value; a null input gives an empty dictionary, which
                    // leads to HasNoFits.
                    PointsDictionary = gamificationParams.DictionaryPoints != null
                        ? gamificationParams.DictionaryPoints.OrderByDescending(a => a.Value).ToDictionary(p => p.Key, p => p.Value)
                        : new Dictionary<string, int>();
                }

                // The total is computed before "Total" is inserted, so it is not counted in its
                // own sum.
                if (PointsDictionary.Sum(a => a.Value) > 0)
                {
                    PointsDictionary.Add("Total", PointsDictionary.Sum(p => p.Value));
                    // The event is raised only after the dictionary is complete, including Total,
                    // and carries null event arguments.
                    StartAnimation?.Invoke(this, null);
                }
                else
                {
                    HasNoFits = true;
                }
            }
            else
            {
                await NavigationService.NavigateToAsync<HomePageViewModel>();
                // This runs after navigation to the home page finishes; its own task is not
                // awaited.
                NavigationService.RemoveBackStackAsync(true);
            }
        }

        private void PerformContinue()
        {
            NavigationService.ReturnToRootAsync();
        }

        #endregion
    }
}
