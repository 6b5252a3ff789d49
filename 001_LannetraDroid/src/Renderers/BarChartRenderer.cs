/*
 * Draws a bar chart of running test speeds, one bar per activity with its day and month as the x
 * label. The native chart is built once in OnElementChanged and rebuilt whenever the element's
 * Activities property changes. Both paths go through LoadActivitiesData, which sets heart-rate
 * thresholds from the current user and the y-axis floor from lap speeds, then calls LoadChart to
 * add one data set per activity. Tests with heart-rate data become stacked bars split at the
 * speeds interpolated for 70% and 85% of the estimated maximum heart rate, so the thresholds must
 * be set before LoadChart runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.UI.Customs;
using MikePhil.Charting.Charts;
using MikePhil.Charting.Components;
using MikePhil.Charting.Data;
using MikePhil.Charting.Formatter;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using BarChartImplementation = MikePhil.Charting.Charts.BarChart;

[assembly: ExportRenderer(typeof(Lannetra.UI.Customs.BarChart), typeof(Lannetra.Droid.Renderers.BarChartRenderer))]
namespace Lannetra.Droid.Renderers
{
    public class BarChartRenderer : ViewRenderer<Lannetra.UI.Customs.BarChart, Android.Views.View>
    {
        /// <summary>
        /// The native chart view, created once and reused for every reload of data.
        /// </summary>
        private BarChartImplementation _barChart;
        /// <summary>
        /// Estimated maximum heart rate and its 85% and 70% fractions, set in LoadActivitiesData
        /// and read by GenerateStackedBarDataSet.
        /// </summary>
        private double _vmaBpm;
        private double _vma85PercentBpm;
        private double _vma70PercentBpm;
        /// <summary>
        /// Floor for the left axis, applied by StyleChart.
        /// </summary>
        private float _minSpeed;
        private DateTime _timeOfFirstTest;

        public BarChartRenderer(Android.Content.Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Lannetra.UI.Customs.BarChart> e)
        {
            base.OnElementChanged(e);

            // Build the view only the first time an element is attached; later element changes
            // keep the existing control.
            if (e.NewElement != null && Control == null)
            {
                // Axis text is light gray on a dark theme and dark gray otherwise; the grid lines
                // use the same color at alpha 44 of 255, so they stay faint.
                Android.Graphics.Color color = Xamarin.Forms.Application.Current.RequestedTheme == OSAppTheme.Dark ? Android.Graphics.Color.LightGray : Android.Graphics.Color.DarkGray;
                _barChart = new BarChartImplementation(Android.App.Application.Context);

                _barChart.AxisLeft.GridColor = (int)Android.Graphics.Color.Argb(44, color.R, color.G, color.B);
                _barChart.AxisLeft.TextColor = color;
                _barChart.AxisLeft.SetDrawAxisLine(false);
                _barChart.AxisLeft.TextColor = color;
                _barChart.AxisLeft.TextSize = 14;
                _barChart.AxisLeft.AxisMinimum = 0;
                _barChart.AxisRight.Enabled = false;
                _barChart.XAxis.Position = XAxis.XAxisPosition.Bottom;
                _barChart.XAxis.SetDrawAxisLine(false);
                _barChart.XAxis.SetDrawGridLines(false);
                _barChart.XAxis.TextColor = color;
                _barChart.XAxis.TextSize = 14;
                // Labels are tilted because each bar gets a dd/MM label and the labels sit close
                // together.
                _barChart.XAxis.LabelRotationAngle = 45;
                _barChart.Legend.Enabled = false;
                _barChart.Description.Enabled = false;
                _barChart.SetNoDataText(Core.Resources.Strings.graph_noData);
                _barChart.SetTouchEnabled(false);
                _barChart.AnimateY(1000);

                // An element that already has activities is drawn at once; otherwise the chart
                // shows the no-data text until the property changes.
                if (Element.Activities != null && Element.Activities.Count > 0)
                {
                    LoadActivitiesData(Element.Activities);
                }

                SetNativeControl(_barChart);
            }
        }

        void StyleChart()
        {
            // Replaces the floor of 0 set at creation with the value computed from the loaded
            // speeds.
            _barChart.AxisLeft.AxisMinimum = _minSpeed;
        }

        void ClearChart()
        {
            // Clearing is skipped when there is nothing to clear.
            if (!_barChart.IsEmpty)
            {
                _barChart.ClearValues();
                _barChart.Clear();
                _barChart.Invalidate();
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == nameof(Element.Activities))
            {
                List<ActivityDTO> activities = Element.Activities;

                // A null list leaves the current bars in place, while an empty list clears the
                // chart and draws nothing new.
                if (activities != null)
                {
                    ClearChart();
                    if (activities.Count > 0)
                    {
                        LoadActivitiesData(activities);
                    }
                }
            }
        }

        private void LoadActivitiesData(List<ActivityDTO> activities)
        {
            // Women get 226 and others 220, minus an age that counts calendar years only, e.g. a man
            // born in 1990 and running in 2024 gets 220 - 34 = 186.
            _vmaBpm = (Lannetra.Core.Helpers.Context.Instance.CurrentUser.Gender == Gender.Female ? 226 : 220) - (DateTime.Now.Year - Lannetra.Core.Helpers.Context.Instance.CurrentUser.Birthday.Year);
            // For example, a maximum of 186 gives 158.1 and 130.2.
            _vma85PercentBpm = _vmaBpm * 0.85;
            _vma70PercentBpm = _vmaBpm * 0.7;

            // Takes the start time of the last activity; every caller passes a list with at least
            // one item.
            _timeOfFirstTest = activities.LastOrDefault().StartTime;

            List<double> speeds = new List<double>();
            // Only tests with at least five laps count toward the axis floor, and only laps 0 to 2
            // with a speed of at least 2; lap 3 is always skipped.
            foreach (ActivityDTO activity in activities.Where(t => t.ActivityType == ActivityType.RunningTrainingTest && t.Laps != null && t.Laps.Any() && t.Laps.Count > 4))
            {
                for (int i = 0; i < 4; i++)
                {
                    if (activity.Laps[i].AverageSpeed >= 2 && i != 3)
                    {
                        speeds.Add(activity.Laps[i].AverageSpeed);
                    }
                }
            }

            // For first tests, lap 19 is used when laps exist, and the whole activity's average
            // otherwise; either speed must be above 2 to count.
            foreach (ActivityDTO activity in activities.Where(t => t.ActivityType == ActivityType.RunningTrainingFirstTest))
            {
                if (activity.Laps != null && activity.Laps.Any())
                {
                    if (activity.Laps[19].AverageSpeed > 2)
                    {
                        speeds.Add(activity.Laps[19].AverageSpeed);
                    }
                }
                else if (activity.AverageSpeed > 2)
                {
                    speeds.Add(activity.AverageSpeed);
                }
            }

            // The axis floor sits 2 below the slowest qualifying speed, e.g. 9.5 gives 7.5; with no
            // qualifying speed it is 0, as at creation.
            _minSpeed = (float)speeds.DefaultIfEmpty(2).Min() - 2;
            // The floor must be set before the data is loaded so that the bars start from it.
            StyleChart();
            LoadChart(activities);
        }

        private void LoadChart(List<ActivityDTO> activities)
        {
            List<string> dates = new List<string>();

            BarData barData = new BarData();
            // Each bar takes 0.9 of the one-unit slot at its x position, which leaves a small gap
            // between bars.
            barData.BarWidth = .9f;

            // The list index becomes the bar's x position, so bars appear in list order from left
            // to right.
            for (int i = 0; i < activities.Count; i++)
            {
                ActivityDTO activity = activities[i];

                // A test with more than one heart-rate sample gets a stacked bar; any other
                // activity, including a test without heart rates, gets a single bar.
                if (activity.ActivityType == ActivityType.RunningTrainingTest && activity.HeartRates != null && activity.HeartRates.Count > 1)
                {
                    barData.AddDataSet(GenerateStackedBarDataSet(activity, i));
                }
                else
                {
                    barData.AddDataSet(GenerateSingleBarDataSet(activity, i));
                }
                // Zero-padded day and month, for example 3 May gives "03/05".
                dates.Add($"{activity.StartTime.Day:00}/{activity.StartTime.Month:00}");
            }

            // One label more than the number of bars is forced and centred between ticks;
            // LabelFormatter shifts the value by one to pick the matching date.
            _barChart.XAxis.SetCenterAxisLabels(true);
            _barChart.XAxis.SetLabelCount(dates.Count + 1, true);
            _barChart.XAxis.ValueFormatter = new LabelFormatter(dates);

            _barChart.Data = barData;

            _barChart.Invalidate();
        }

        private BarDataSet GenerateSingleBarDataSet(ActivityDTO activity, float position)
        {
            List<BarEntry> entries = new List<BarEntry>();

            // A test bar shows its lap 4 speed; any other activity uses lap 19 when laps exist, or
            // its overall average speed otherwise.
            if (activity.ActivityType == ActivityType.RunningTrainingTest)
            {
                entries.Add(new BarEntry(position, (float)activity.Laps[4].AverageSpeed));
            }
            else
            {
                if (activity.Laps != null && activity.Laps.Any())
                {
                    entries.Add(new BarEntry(position, (float)activity.Laps[19].AverageSpeed));
                }
                else
                {
                    entries.Add(new BarEntry(position, (float)activity.AverageSpeed));
                }
            }

            BarDataSet barDataSet = new BarDataSet(entries, string.Empty);
            // Single bars are fully opaque red, with no value text drawn on them.
            barDataSet.SetColor(Android.Graphics.Color.ParseColor("#ff0000"), 255);
            barDataSet.SetDrawValues(false);

            return barDataSet;
        }

        /// <summary>
        /// Splits the bar at the lap speed where heart rate would cross the 70% and 85% thresholds,
        /// found by linear interpolation between two laps. The bar's total height is the lap 4
        /// speed.
        /// </summary>
        private BarDataSet GenerateStackedBarDataSet(ActivityDTO activity, int position)
        {
            try
            {
                // Among laps 0 to 3, find the first whose heart rate is above 85%; 4 means that
                // none is.
                int firstIndex = 4;

                for (int i = 0; i < 4; i++)
                {
                    if (activity.Laps[i].AverageHeartRate > _vma85PercentBpm)
                    {
                        firstIndex = i;
                        break;
                    }
                }

                int index;
                // When no early lap crosses, interpolate between lap 2 and lap 4. When lap 0
                // already crosses, index becomes -1, the lap lookup throws, and the catch branch
                // draws a plain bar.
                if (firstIndex == 4)
                {
                    index = 2;
                }
                else
                {
                    index = firstIndex - 1;
                }
                // For example, lap 1 at 150 bpm and 10 km/h with lap 2 at 165 bpm and 12 km/h
                // gives 10 + (158.1 - 150) × 2/15 ≈ 11.08 for a 158.1 threshold.
                double speed85 = activity.Laps[index].AverageSpeed + (_vma85PercentBpm - activity.Laps[index].AverageHeartRate) * ((activity.Laps[firstIndex].AverageSpeed - activity.Laps[index].AverageSpeed) / (activity.Laps[firstIndex].AverageHeartRate - activity.Laps[index].AverageHeartRate));

                // Same search for 70% over laps 0, 1, 2 and 4. If nothing matches, firstIndex
                // keeps the value from the 85% search.
                for (int i = 0; i <= 4; i++)
                {
                    if (i != 3 && activity.Laps[i].AverageHeartRate > _vma70PercentBpm)
                    {
                        firstIndex = i;
                        break;
                    }
                }

                double speed70;
                // If lap 0 is already above 70%, there is no earlier lap to interpolate from, so
                // lap 0's own speed is used.
                if (firstIndex != 0)
                {
                    if (firstIndex == 4)
                    {
                        index = 2;
                    }
                    else
                    {
                        index = firstIndex - 1;
                    }
                    speed70 = activity.Laps[index].AverageSpeed + (_vma70PercentBpm - activity.Laps[index].AverageHeartRate) * ((activity.Laps[firstIndex].AverageSpeed - activity.Laps[index].AverageSpeed) / (activity.Laps[firstIndex].AverageHeartRate - activity.Laps[index].AverageHeartRate));
                }
                else
                {
                    speed70 = activity.Laps.FirstOrDefault().AverageSpeed;
                }

                List<BarEntry> entries = new List<BarEntry>();
                // The three stacked segments run from 0 to speed70, from speed70 to speed85, and
                // from speed85 to the lap 4 speed; together they add up to the lap 4 speed.
                entries.Add(new BarEntry(position, new float[] { (float)speed70, (float)speed85 - (float)speed70, (float)activity.Laps[4].AverageSpeed - (float)speed85 }));

                BarDataSet barDataSet = new BarDataSet(entries, "");
                // Green, orange and red, in the same order as the segments.
                barDataSet.SetColors(new int[]
                {
                Android.Graphics.Color.ParseColor("#008000"),
                Android.Graphics.Color.ParseColor("#ffa500"),
                Android.Graphics.Color.ParseColor("#ff0000")
                });
                barDataSet.SetDrawValues(false);

                return barDataSet;
            }
            catch
            {
                // Any failure during interpolation falls back to the same plain red lap 4 bar that
                // GenerateSingleBarDataSet draws for tests.
                List<BarEntry> entries = new List<BarEntry>();
                entries.Add(new BarEntry(position, (float)activity.Laps[4].AverageSpeed));

                BarDataSet barDataSet = new BarDataSet(entries, "");
                barDataSet.SetDrawValues(false);
                barDataSet.SetColor(Android.Graphics.Color.ParseColor("#ff0000"), 255);
                return barDataSet;
            }
        }
    }
}
