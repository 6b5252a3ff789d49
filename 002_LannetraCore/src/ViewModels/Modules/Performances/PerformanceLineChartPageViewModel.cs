/*
 * Builds the performance test chart. Each activity from Context.Instance.PerformanceActivities
 * becomes a DisplayLinePerformanceItem holding its title and the heart rate and speed values read
 * from its laps. LineChartTests holds the activities of the selected items, sorted by start time.
 * Selection changes travel through MessagingCenter: setting IsSelected to a new value sends
 * LineChartItemSelected, and this view model answers by rebuilding LineChartTests. The constructor
 * order matters, since the first selection is made before the subscription exists and is picked up
 * by the explicit call to PerformSelectTestsChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Base;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Modules.Performances
{
    public class PerformanceLineChartPageViewModel : Base.BaseViewModel
    {
        List<ActivityDTO> _allTests;

        List<DisplayLinePerformanceItem> _displayPerformanceTests;
        public List<DisplayLinePerformanceItem> DisplayPerformanceTests
        {
            get { return _displayPerformanceTests; }
            set
            {
                _displayPerformanceTests = value;
                OnPropertyChanged(nameof(DisplayPerformanceTests));
            }
        }

        double _vma70PercentBpm;
        public double Vma70PercentBpm
        {
            get => _vma70PercentBpm;
            set
            {
                _vma70PercentBpm = value;
                OnPropertyChanged(nameof(Vma70PercentBpm));
            }
        }

        double _vma85PercentBpm;
        public double Vma85PercentBpm
        {
            get => _vma85PercentBpm;
            set
            {
                _vma85PercentBpm = value;
                OnPropertyChanged(nameof(Vma85PercentBpm));
            }
        }

        List<ActivityDTO> _lineChartTests;
        public List<ActivityDTO> LineChartTests
        {
            get => _lineChartTests;
            set
            {
                _lineChartTests = value;
                // The graph is shown only when at least one test is selected. The setter reads
                // Count, so it expects a list and not null.
                IsGraphVisible = LineChartTests.Count > 0;
                OnPropertyChanged(nameof(LineChartTests));
            }
        }

        bool _isGraphVisible;
        public bool IsGraphVisible
        {
            get => _isGraphVisible;
            set
            {
                _isGraphVisible = value;
                OnPropertyChanged(nameof(IsGraphVisible));
            }
        }

        #region constructor
        public PerformanceLineChartPageViewModel()
        {
            InitializeData();
            _allTests = Context.Instance.PerformanceActivities;
            InitializeTestData();
            // The IsSelected changes made while building the items were sent before this view
            // model subscribed, so the first chart list has to be built by this direct call.
            PerformSelectTestsChanged();
            // The message payload is ignored, and any selection change rebuilds the whole list.
            MessagingCenter.Instance.Subscribe<DisplayLinePerformanceItem>(this, "LineChartItemSelected", _=> PerformSelectTestsChanged());
        }
        #endregion

        #region work
        void InitializeData()
        {
            
        }

        void InitializeTestData()
        {
            DisplayPerformanceTests = new List<DisplayLinePerformanceItem>();

            for (int i = 0;i < _allTests.Count; i++)
            {
                var test = _allTests[i];
                var displayTest = new DisplayLinePerformanceItem
                {
                    Activity = test
                };

                if (test.ActivityType == ActivityType.RunningTrainingTest)
                {
                    // The :d format writes StartTime as a short date in the current culture.
                    displayTest.Title = $"{Strings.graph_36mTestOf} {test.StartTime:d}";
                    
                    // Heart rate values are copied only when the activity has heart rate samples.
                    // Otherwise they stay at 0 while the speeds are still set.
                    if (test.HeartRates != null && test.HeartRates.Any())
                    {
                        // Tests of this type read laps 0, 1, 2 and 4, so they must carry at least
                        // five laps; lap 3 is not used.
                        displayTest.TestEnd1HR = test.Laps[0].AverageHeartRate;
                        displayTest.TestEnd2HR = test.Laps[1].AverageHeartRate;
                        displayTest.TestEnd3HR = test.Laps[2].AverageHeartRate;
                        displayTest.TestVmaHR = test.Laps[4].AverageHeartRate;
                    }

                    displayTest.TestEnd1Speed = test.Laps[0].AverageSpeed;
                    displayTest.TestEnd2Speed = test.Laps[1].AverageSpeed;
                    displayTest.TestEnd3Speed = test.Laps[2].AverageSpeed;
                    displayTest.TestVmaSpeed = test.Laps[4].AverageSpeed;
                }
                else
                {
                    // Every other activity type is handled as the short test.
                    displayTest.IsSmallTest = true;
                    displayTest.Title = $"{Strings.graph_6mTestOf} {test.StartTime:d}";

                    // When laps are present, lap 19 is read, so there must be at least twenty.
                    // Without laps, the activity-wide average is used instead.
                    if (test.Laps != null && test.Laps.Any())
                    {
                        displayTest.TestVmaSpeed = test.Laps[19].AverageSpeed; // l'indice 19 est le temps le plus long : 6mn
                    }
                    else
                    {
                        displayTest.TestVmaSpeed = test.AverageSpeed;
                    }
                    
                    if (test.HeartRates != null && test.HeartRates.Any())
                    {
                        if (test.Laps != null && test.Laps.Any())
                        {
                            displayTest.TestVmaHR = test.Laps[19].AverageHeartRate; // l'indice 19 est le temps le plus long : 6mn
                        }
                        else
                        {
                            displayTest.TestVmaHR = test.AverageHeartRate;
                        }
                    }
                }

                DisplayPerformanceTests.Add(displayTest);
            }

            DefineTestsToDisplay();
        }

        void DefineTestsToDisplay()
        {
            // Selects the first three items, or all of them when there are fewer, and then the
            // last item. With five items, indices 0, 1, 2 and 4 are selected; with three or fewer,
            // every item is.
            if(DisplayPerformanceTests.Count >= 3)
            {
                for (int i = 0; i < 3; i++)
                {
                    DisplayPerformanceTests[i].IsSelected = true;
                }
            }
            else
            {
                for (int i = 0; i < DisplayPerformanceTests.Count; i ++)
                {
                    DisplayPerformanceTests[i].IsSelected = true;
                }
            }

            if (DisplayPerformanceTests.Any())
            {
                // Runs after the loop, so with three or fewer items it sets an item that is
                // already selected. The IsSelected setter sends no message for an unchanged value.
                DisplayPerformanceTests[DisplayPerformanceTests.Count - 1].IsSelected = true;
            }
        }

        #endregion

        #region commands

        public System.Windows.Input.ICommand SelectTestsChangedCmd
        {
            get
            {
                // Each read builds a new Command around the same method.
                return new Command(PerformSelectTestsChanged);
            }
        }

        void PerformSelectTestsChanged()
        {
            // Sorting by StartTime keeps the chart in chronological order, whatever order the
            // items were selected in.
            LineChartTests = DisplayPerformanceTests.Where(x => x.IsSelected).Select(x =>x.Activity).OrderBy(x => x.StartTime).ToList();
        }

        #endregion
    }

    public class DisplayLinePerformanceItem : BaseModel
    {
        public ActivityDTO Activity { get; set; }
        public string Title { get; set; }

        public double TestEnd1HR { get; set; }
        public double TestEnd2HR { get; set; }
        public double TestEnd3HR { get; set; }
        public double TestVmaHR { get; set; }

        public double TestEnd1Speed { get; set; }
        public double TestEnd2Speed { get; set; }
        public double TestEnd3Speed { get; set; }
        public double TestVmaSpeed { get; set; }

        public bool IsSmallTest { get; set; }
        public DateTime Date { get; set; }

        bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // The guard keeps a repeated value from sending LineChartItemSelected, so the
                // chart is rebuilt only on an actual change.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    Xamarin.Forms.MessagingCenter.Instance.Send(this, "LineChartItemSelected");
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }


    }
}
