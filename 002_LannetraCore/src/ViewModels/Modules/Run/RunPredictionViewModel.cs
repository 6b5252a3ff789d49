/*
 * Computes a race time prediction for a chosen distance and starts a race activity with it. The
 * page stays busy from construction until InitializeAsync receives RunPredictionParams and
 * CalculatePrediction sets PredictionTime and the average speed; only then can LetsGoCmd execute.
 * Standard distances read their predicted time directly, and other distances are interpolated
 * between two standard predictions. Running the command navigates to the activity screen with a
 * fixed warm-up and sprint sequence plus the race parameters.
 */
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Resources;
using Lannetra.Core.ViewModels.Base;
using Lannetra.Core.ViewModels.Modules.Activity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Modules.Run
{
    public class RunPredictionViewModel : BaseViewModel
    {
        private RunPredictionParams runPredictionParams;
        private TimeSpan predictionTime;
        /// <summary>
        /// Average race speed in km per hour, set by CalculatePrediction and passed on when the
        /// race starts.
        /// </summary>
        private double avgSpeed;
        private double distance;

        public RunPredictionViewModel ()
        {
            // Keeps LetsGoCmd disabled until a prediction exists.
            IsBusy = true;
        }

        public override Task InitializeAsync (object navigationData)
        {
            // Navigation data must be a RunPredictionParams; any other non-null type throws on
            // this cast.
            RunPredictionParams = (RunPredictionParams)navigationData;

            CalculatePrediction (RunPredictionParams);

            return base.InitializeAsync (navigationData);
        }

        private ICommand letsGoCmd;
        public ICommand LetsGoCmd
        {
            get
            {
                // The lambda discards the returned Task, so the command starts navigation without
                // awaiting it.
                return letsGoCmd ?? (letsGoCmd = new Command (() => PerformLetsGo (), () => !IsBusy));
            }
        }

        private async Task PerformLetsGo ()
        {
            await NavigationService.NavigateToAsync<ActivityViewModel> (new ActivityViewModelParams
            {
                ActivityType = ActivityType.RunningRace,
                IsOutside = true,
                IsRace = true,
                TrainingItems = new ObservableCollection<TrainingItemDTO> (GenerateRaceItems ()),
                RaceParams = new ActivityViewModelRaceParams
                {
                    RaceLabel = RunPredictionParams.RunLabel,
                    RaceDistance = RunPredictionParams.RunDistance,
                    RaceAvgSpeed = avgSpeed,
                    WarmupSpeed = RunPredictionParams.WarmupSpeed,
                    RacePredictionTime = PredictionTime
                }
            });
        }

        private void CalculatePrediction (RunPredictionParams param)
        {
            var regressionCalc = param.Predictions;
            // RunDistance is in meters; dividing by 1000 gives kilometres for the switch.
            Distance = param.RunDistance / 1000;
            // Only exact values match, so 21097 m gives 21.097 and falls to the interpolated
            // default. Speed is kilometres divided by predicted hours; for example, 10 km in 50
            // minutes (0.833 h) gives 12 km/h.
            switch (distance)
            {
                case 5:
                    PredictionTime = regressionCalc.FiveKmExperiencedTime;
                    avgSpeed = 5.0 / regressionCalc.FiveKmExperiencedTime.TotalHours;
                    break;
                case 10:
                    PredictionTime = regressionCalc.TenKmExperiencedTime;
                    avgSpeed = 10.0 / regressionCalc.TenKmExperiencedTime.TotalHours;
                    break;
                case 21.1:
                    PredictionTime = regressionCalc.HalfMarathonExperiencedTime;
                    avgSpeed = 21.1 / regressionCalc.HalfMarathonExperiencedTime.TotalHours;
                    break;
                case 42.2:
                    PredictionTime = regressionCalc.MarathonExperiencedTime;
                    avgSpeed = 42.2 / regressionCalc.MarathonExperiencedTime.TotalHours;
                    break;
                default:
                    PredictionTime = CalculatePrecisePrediction (distance, regressionCalc);
                    avgSpeed = Distance / PredictionTime.TotalHours;
                    break;
            }

            // IsBusy goes false first, so ChangeCanExecute makes the command re-read !IsBusy and
            // become enabled.
            IsBusy = false;
            (LetsGoCmd as Command).ChangeCanExecute ();
        }

        /// <summary>
        /// Scales the pace of the lower standard distance to the requested distance. It then adds
        /// the share of the gap between the upper prediction and a pure pace extrapolation that
        /// matches how far the distance lies between the two. Example for 7.5 km with 5 km in 25
        /// min and 10 km in 52 min: 5 min/km gives 37.5 min, the gap is 52 − 50 = 2 min, and ratio
        /// 0.5 adds 1 min, for 38.5 min.
        /// </summary>
        private TimeSpan CalculatePrecisePrediction (double distance, PerformancePredictionDTO prediction)
        {
            if (distance > 5 && distance < 10)
            {
                var startTime = prediction.FiveKmExperiencedTime;
                var startPredictionTime = prediction.TenKmExperiencedTime;
                var startTxPredictionTime = startTime.Ticks * 2;
                var diffTicks = startPredictionTime.Ticks - startTxPredictionTime;
                var ratio = (distance - 5) / 5;
                var diffTickForSameTime = startTime.Ticks / 5;
                return TimeSpan.FromTicks ((long)(diffTickForSameTime * distance + diffTicks * ratio));
            }
            else if (distance > 10 && distance < 21.1)
            {
                var startTime = prediction.TenKmExperiencedTime;
                var startPredictionTime = prediction.HalfMarathonExperiencedTime;
                var startTxPredictionTime = startTime.Ticks / (double)10 * (double)21.1;
                var diffTicks = startPredictionTime.Ticks - startTxPredictionTime;
                var ratio = (distance - 10) / (21.1 - 10);
                var diffTickForSameTime = startTime.Ticks / 10;
                return TimeSpan.FromTicks ((long)(diffTickForSameTime * distance + diffTicks * ratio));
            }
            else
            {
                // Every remaining distance uses the half-marathon and marathon pair, including
                // distances under 5 km, where ratio is negative, and distances above 42.2 km,
                // where it exceeds 1.
                var startTime = prediction.HalfMarathonExperiencedTime;
                var startPredictionTime = prediction.MarathonExperiencedTime;
                var startTxPredictionTime = startTime.Ticks / 21.1 * 42.2;
                var diffTicks = startPredictionTime.Ticks - startTxPredictionTime;
                var ratio = (distance - 21.1) / 21.1;
                var diffTickForSameTime = startTime.Ticks / (double)21.1;
                return TimeSpan.FromTicks ((long)(diffTickForSameTime * distance + diffTicks * ratio));
            }
        }

        private List<TrainingItemDTO> GenerateRaceItems ()
        {
            // Warm-up heart rate is 65% of 220, or 226 for female users, minus age in calendar
            // years; a 190 bpm maximum gives 123.5.
            var heartBeat = (((Context.Instance.CurrentUser.Gender == Gender.Female ? 226 : 220) - (DateTime.Now.Year - Context.Instance.CurrentUser.Birthday.Year)) * 0.65);
            // Fixed sequence: a 10-minute warm-up carrying the heart-rate target, three 10-second
            // sprints separated by 20-second rests, then a 5-minute long rest.
            var trainingItems = new List<TrainingItemDTO>
            {
                new TrainingItemDTO (Strings.stress_heatingTenMinuts, new TimeSpan (0, 10, 0), 0, heartBeat, ExerciseType.Warmup, 0, false,false,false,false,false),
                new TrainingItemDTO (Strings.stressTest_sprint, new TimeSpan (0, 0, 10), 0, 0, ExerciseType.Sprint, 0, false,false,false,false,false),
                new TrainingItemDTO (Strings.rest, new TimeSpan (0, 0, 20), 0, 0, ExerciseType.Resting, 0, false,false,false,false,false),
                new TrainingItemDTO (Strings.stressTest_sprint, new TimeSpan (0, 0, 10), 0, 0, ExerciseType.Sprint, 0, false,false,false,false,false),
                new TrainingItemDTO (Strings.rest, new TimeSpan (0, 0, 20), 0, 0, ExerciseType.Resting, 0, false,false,false,false,false),
                new TrainingItemDTO (Strings.stressTest_sprint, new TimeSpan (0, 0, 10), 0, 0, ExerciseType.Sprint, 0, false,false,false,false,false),
                new TrainingItemDTO (Strings.rest, new TimeSpan (0, 5, 0), 0, 0, ExerciseType.LongRest, 0, false,false,false,false,false)
            };
            return trainingItems;
        }

        public TimeSpan PredictionTime
        {
            get => predictionTime;
            set
            {
                predictionTime = value;
                OnPropertyChanged ("PredictionTime");
            }
        }

        public RunPredictionParams RunPredictionParams
        {
            get => runPredictionParams;
            set
            {
                runPredictionParams = value;
                OnPropertyChanged ("RunPredictionParams");
            }
        }

        public double Distance
        {
            get => distance;
            set
            {
                distance = value;
                OnPropertyChanged ("Distance");
            }
        }
    }

    /// <summary>
    /// RunDistance is in meters; Predictions must hold the 5 km, 10 km, half-marathon and marathon
    /// times read by the prediction code.
    /// </summary>
    public class RunPredictionParams
    {
        public PerformancePredictionDTO Predictions { get; set; }
        public string RunLabel { get; set; }
        public double RunDistance { get; set; }
        public double WarmupSpeed { get; set; }
    }
}
