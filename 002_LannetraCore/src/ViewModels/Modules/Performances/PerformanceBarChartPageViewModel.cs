/*
 * Builds the performance bar-chart page state from the user's recorded test activities. The
 * constructor first derives two heart-rate thresholds from the current user's gender and age. It
 * then turns each activity into a DisplayPerformanceItem, interpolating speeds at those thresholds
 * for qualifying running tests, preselects items, and fills BarChartTests with the selected
 * activities. After that, any IsSelected change on a DisplayPerformanceItem sends a
 * BarChartItemSelected message, and this view model answers it by rebuilding BarChartTests. The
 * thresholds must exist before InitializeTestData runs, because the interpolation reads them.
 */
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Models.Base;
using Lannetra.Core.Resources;
using Lannetra.Core.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Modules.Performances
{
    public class PerformanceBarChartPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Source activities, taken once from the shared context in the constructor; display items
        /// follow their order.
        /// </summary>
        private List<ActivityDTO> _allTests;
        private ObservableCollection<DisplayPerformanceItem> _displayPerformanceTests;
        private List<ActivityDTO> _barChartTests;
        /// <summary>
        /// Heart-rate thresholds in beats per minute, at 70% and 85% of the age-based maximum,
        /// written through the properties in InitializeData.
        /// </summary>
        private double _vma70PercentBpm;
        private double _vma85PercentBpm;
        public PerformanceBarChartPageViewModel ()
        {
            // Runs first because the per-test interpolation in InitializeTestData compares lap
            // heart rates against these thresholds.
            InitializeData ();

            _allTests = Context.Instance.PerformanceActivities;
            InitializeTestData ();
            // Called explicitly because items were selected before the subscription below existed,
            // so those selection messages had no handler here.
            PerformSelectTestsChanged ();
            // Any DisplayPerformanceItem whose IsSelected changes sends this message; the payload
            // is ignored and the whole chart list is rebuilt.
            MessagingCenter.Instance.Subscribe<DisplayPerformanceItem> (this, "BarChartItemSelected", (_) =>
            {
                PerformSelectTestsChanged ();
            });
        }

        private void InitializeData ()
        {
            // Age is only the difference of calendar years, with month and day ignored. Example: a
            // female user born 30 years ago gets 226 − 30 = 196, so 85% is 166.6 and 70% is 137.2
            // bpm; a male user of the same age gets 190, 161.5 and 133.
            var maxHeartRate = (Context.Instance.CurrentUser.Gender == Gender.Female ? 226 : 220) - (DateTime.Now.Year - Context.Instance.CurrentUser.Birthday.Year);
            Vma85PercentBpm = maxHeartRate * 0.85;
            Vma70PercentBpm = maxHeartRate * 0.7;
        }

        private void InitializeTestData ()
        {
            DisplayPerformanceTests = new ObservableCollection<DisplayPerformanceItem> ();
            for (int i = 0; i < _allTests.Count; i++)
            {
                var data = _allTests[i];
                var loopTest = new DisplayPerformanceItem
                {
                    Activity = data
                };
                // Full speed breakdown only for running training tests with at least two
                // heart-rate samples; the lap reads below expect at least five laps.
                if (data.ActivityType == ActivityType.RunningTrainingTest && data.HeartRates != null && data.HeartRates.Count > 1)
                {
                    try
                    {
                        // Finds the first of laps 0–3 whose average heart rate is above the 85%
                        // threshold; if none is, countLap stays 4 and the lower bound becomes lap
                        // 2, so lap 3 never serves as a bound here.
                        var countLap = 4;
                        for (int j = 0; j < 4; j++)
                        {
                            if (data.Laps[j].AverageHeartRate > _vma85PercentBpm)
                            {
                                countLap = j;
                                break;
                            }
                        }

                        int previousSpeedIndex;
                        if (countLap == 4)
                        {
                            previousSpeedIndex = 2;
                        }
                        else
                        {
                            previousSpeedIndex = countLap - 1;
                        }

                        // Linear interpolation of speed against heart rate between the two
                        // bounding laps. Example: lower lap at 160 bpm and speed 12, upper lap at
                        // 170 bpm and speed 14, threshold 166.6 gives 12 + 6.6 × (2 / 10) = 13.32.
                        var speed85Percent = data.Laps[previousSpeedIndex].AverageSpeed + (_vma85PercentBpm - data.Laps[previousSpeedIndex].AverageHeartRate) * ((data.Laps[countLap].AverageSpeed - data.Laps[previousSpeedIndex].AverageSpeed) / (data.Laps[countLap].AverageHeartRate - data.Laps[previousSpeedIndex].AverageHeartRate));

                        // Same search for the 70% threshold over laps 0–4, skipping lap 3; when no
                        // lap is above it, countLap keeps the value left by the 85% search.
                        for (int j = 0; j <= 4; j++)
                        {
                            if (j != 3 && data.Laps[j].AverageHeartRate > _vma70PercentBpm)
                            {
                                countLap = j;
                                break;
                            }
                        }

                        double speed70Percent;
                        // When lap 0 is already above the threshold there is no lower lap to
                        // interpolate from, so the first lap's speed is used as is.
                        if (countLap != 0)
                        {
                            if (countLap == 4)
                            {
                                previousSpeedIndex = 2;
                            }
                            else
                            {
                                previousSpeedIndex = countLap - 1;
                            }

                            speed70Percent = data.Laps[previousSpeedIndex].AverageSpeed + (_vma70PercentBpm - data.Laps[previousSpeedIndex].AverageHeartRate) * ((data.Laps[countLap].AverageSpeed - data.Laps[previousSpeedIndex].AverageSpeed) / (data.Laps[countLap].AverageHeartRate - data.Laps[previousSpeedIndex].AverageHeartRate));
                        }
                        else
                        {
                            speed70Percent = data.Laps.FirstOrDefault ().AverageSpeed;
                        }

                        loopTest.Speed70Percent = speed70Percent;
                        loopTest.Speed85Percent = speed85Percent;
                        loopTest.VmaSpeed = data.Laps[4].AverageSpeed;
                    }
                    catch
                    {
                        // Any exception in the block above turns the item into a small test that
                        // shows only lap 4's speed. Examples are Laps holding fewer than five
                        // entries, or countLap 0 in the 85% step, which gives a lower index of −1.
                        loopTest.IsSmallTest = true;
                        loopTest.SubTitle = data.Laps[4].AverageSpeed;
                    }

                    // The :d format renders the start time as a short date in the current culture.
                    loopTest.Title = $"{Strings.graph_36mTestOf} {data.StartTime:d}";
                }
                else
                {
                    loopTest.IsSmallTest = true;
                    if (data.ActivityType == ActivityType.RunningTrainingFirstTest)
                    {

                        // A first test with no laps falls back to the activity's overall average
                        // speed and skips the lap-based subtitle below.
                        if (data.Laps == null || !data.Laps.Any ())
                        {
                            loopTest.Title = $"{Strings.graph_6mTestOf} {data.StartTime:d}";
                            loopTest.SubTitle = data.AverageSpeed;
                            DisplayPerformanceTests.Add (loopTest);
                            continue;
                        }
                    }

                    if (data.ActivityType == ActivityType.RunningTrainingFirstTest)
                    {
                        loopTest.Title = $"{Strings.graph_6mTestOf} {data.StartTime:d}";
                        // With laps present, the subtitle is the speed at index 19, the twentieth
                        // lap; other activities in this branch use lap 4.
                        loopTest.SubTitle = data.Laps[19].AverageSpeed;
                    }
                    else
                    {
                        loopTest.Title = $"{Strings.graph_36mTestOf} {data.StartTime:d}";
                        loopTest.SubTitle = data.Laps[4].AverageSpeed;
                    }
                }

                DisplayPerformanceTests.Add (loopTest);
            }

            DefineTestsToDisplay ();
        }

        /// <summary>
        /// Selects the first ten items, or all of them if there are fewer, and also the last one,
        /// so with 15 tests items 0–9 and 14 start selected. Selecting an item that is already
        /// selected sends no message, because IsSelected only reacts to real changes.
        /// </summary>
        private void DefineTestsToDisplay ()
        {
            if (DisplayPerformanceTests.Count >= 10)
            {
                for (int i = 0; i < 10; i++)
                {
                    DisplayPerformanceTests[i].IsSelected = true;
                }
            }
            else
            {
                for (int i = 0; i < DisplayPerformanceTests.Count; i++)
                {
                    DisplayPerformanceTests[i].IsSelected = true;
                }
            }

            if (DisplayPerformanceTests.Any ())
            {
                DisplayPerformanceTests[DisplayPerformanceTests.Count - 1].IsSelected = true;
            }
        }

        /// <summary>
        /// Each read builds a fresh Command; executing it re-derives BarChartTests from the current
        /// selection.
        /// </summary>
        public ICommand SelectTestsChangedCmd
        {
            get
            {
                return new Command (PerformSelectTestsChanged);
            }
        }

        private void PerformSelectTestsChanged ()
        {
            // Chart order is by StartTime ascending, whatever the order in
            // DisplayPerformanceTests.
            BarChartTests = DisplayPerformanceTests.Where (x => x.IsSelected).Select (x => x.Activity).OrderBy (x => x.StartTime).ToList ();
        }

        #region Properties

        public ObservableCollection<DisplayPerformanceItem> DisplayPerformanceTests
        {
            get => _displayPerformanceTests;
            set
            {
                _displayPerformanceTests = value;
                OnPropertyChanged (nameof (DisplayPerformanceTests));
            }
        }

        public double Vma70PercentBpm
        {
            get => _vma70PercentBpm;
            set
            {
                _vma70PercentBpm = value;
                OnPropertyChanged (nameof (Vma70PercentBpm));
            }
        }

        public double Vma85PercentBpm
        {
            get => _vma85PercentBpm;
            set
            {
                _vma85PercentBpm = value;
                OnPropertyChanged (nameof (Vma85PercentBpm));
            }
        }

        public List<ActivityDTO> BarChartTests
        {
            get => _barChartTests;
            set
            {
                _barChartTests = value;
                OnPropertyChanged (nameof (BarChartTests));
            }
        }

        #endregion
    }

    /// <summary>
    /// One row of the selectable test list, wrapping an activity with the title, speeds and
    /// small-test flag computed by the page view model.
    /// </summary>
    public class DisplayPerformanceItem : BaseModel
    {
        private bool _isSelected;
        public ActivityDTO Activity { get; set; }
        public string Title { get; set; }
        public double SubTitle { get; set; }
        public double VmaSpeed { get; set; }
        public double Speed70Percent { get; set; }
        public double Speed85Percent { get; set; }
        public bool IsSmallTest { get; set; }
        public DateTime Date { get; set; }
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // The equality check means only actual changes send BarChartItemSelected, and the
                // message goes out before the property-change notification.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    MessagingCenter.Instance.Send (this, "BarChartItemSelected");
                    OnPropertyChanged (nameof (IsSelected));
                }
            }
        }
    }
}
