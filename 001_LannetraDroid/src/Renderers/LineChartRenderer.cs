/*
 * Draws speed against heart rate, one line data set per activity, with heart rate on x and speed
 * on y. The native chart is built once in OnElementChanged and reloaded when the element's
 * Activities property changes. Each load picks one of three builders by activity type and data.
 * Full tests with heart rates become a curve through four laps; tests without heart rates become a
 * single point at the estimated maximum heart rate; other activities become a single point from
 * lap 19 or from their overall averages.
 */
using System;
using System.Collections.Generic;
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
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using LineChartImplementation = MikePhil.Charting.Charts.LineChart;
using Entry = MikePhil.Charting.Data.Entry;
using System.Linq;

[assembly: ExportRenderer(typeof(Lannetra.UI.Customs.LineChart), typeof(Lannetra.Droid.Renderers.LineChartRenderer))]
namespace Lannetra.Droid.Renderers
{
    public class LineChartRenderer : ViewRenderer<Lannetra.UI.Customs.LineChart, Android.Views.View>
    {
        /// <summary>
        /// The native chart view, created once and reused for every reload of data.
        /// </summary>
        private LineChartImplementation _lineChart;
        private DateTime _timeOfFirstTest;

        public LineChartRenderer(Android.Content.Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Lannetra.UI.Customs.LineChart> e)
        {
            base.OnElementChanged(e);

            // Build the view only the first time an element is attached; later element changes
            // keep the existing control.
            if (e.NewElement != null && Control == null)
            {
                Android.Graphics.Color color = Xamarin.Forms.Application.Current.RequestedTheme == OSAppTheme.Dark ? Android.Graphics.Color.LightGray : Android.Graphics.Color.DarkGray;
                _lineChart = new LineChartImplementation(Android.App.Application.Context);
                
                // Grid lines use the axis text color at alpha 44 of 255; the text is light gray on
                // a dark theme and dark gray otherwise.
                _lineChart.AxisLeft.GridColor = (int)Android.Graphics.Color.Argb(44, color.R, color.G, color.B);
                _lineChart.AxisLeft.TextColor = color;
                _lineChart.AxisLeft.SetDrawAxisLine(false);
                _lineChart.AxisLeft.TextColor = color;
                _lineChart.AxisLeft.TextSize = 14;
                _lineChart.AxisRight.Enabled = false;
                _lineChart.XAxis.Position = XAxis.XAxisPosition.Bottom;
                _lineChart.XAxis.SetDrawAxisLine(false);
                _lineChart.XAxis.SetDrawGridLines(false);
                _lineChart.XAxis.TextColor = color;
                _lineChart.XAxis.TextSize = 14;
                _lineChart.Legend.Enabled = true;
                // The legend is replaced by a single empty custom entry instead of one entry per
                // data set.
                _lineChart.Legend.SetCustom(new LegendEntry[] { new LegendEntry() });
                _lineChart.Legend.MaxSizePercent = 2f;

                _lineChart.Description.Enabled = false;
                _lineChart.SetNoDataText(Core.Resources.Strings.graph_noData);
                _lineChart.SetTouchEnabled(false);
                _lineChart.AnimateY(1000);

                if (Element.Activities != null && Element.Activities.Count > 0)
                {
                    // Records the first activity's start time before loading; the same happens on
                    // every property-driven reload.
                    _timeOfFirstTest = Element.Activities.First().StartTime;
                    LoadActivitiesData(Element.Activities);
                }

                SetNativeControl(_lineChart);
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if(e.PropertyName == nameof(Element.Activities))
            {
                List<ActivityDTO> activities = Element.Activities;

                // A null list leaves the current lines in place, while an empty list clears the
                // chart and draws nothing new.
                if(activities != null)
                {
                    ClearChart();
                    if (activities.Count > 0)
                    {
                        _timeOfFirstTest = activities.First().StartTime;
                        LoadActivitiesData(activities);
                    }
                }
            }
        }

        private void LoadActivitiesData(List<ActivityDTO> activities)
        {
            // Red is used for single-point sets and orange for full test curves.
            int testColor = (int)Android.Graphics.Color.ParseColor("#ff0000");
            int test85Color = (int)Android.Graphics.Color.ParseColor("#ffa500");

            LineData lineData = new LineData();

            for (int i = 0; i < activities.Count; i++)
            {
                // A test with any heart-rate samples is drawn from its laps; a test without them
                // is reduced to one point for lap 4.
                if (activities[i].ActivityType == ActivityType.RunningTrainingTest)
                {
                    if (activities[i].HeartRates != null && activities[i].HeartRates.Any())
                    {
                        lineData.AddDataSet(FullTestToDataSet(activities[i].Laps, test85Color));
                    }
                    else
                    {
                        lineData.AddDataSet(FullTestWithoutHRToDataSet(activities[i].Laps[4], testColor));
                    }
                }
                else
                {
                    // Every activity that is not a test uses ShortTestToDataSet.
                    lineData.AddDataSet(ShortTestToDataSet(activities[i], testColor));
                }
            }

            _lineChart.Data = lineData;
            // Lets the y-axis range follow the plotted speeds, since no axis minimum is set on
            // this chart.
            _lineChart.AutoScaleMinMaxEnabled = true;
            _lineChart.Invalidate();
        }

        private LineDataSet ShortTestToDataSet(ActivityDTO activity, int color)
        {
            List<Entry> entries = new List<Entry>();

            // Lap 19 is used when laps exist; otherwise the activity's own average heart rate and
            // speed give the point.
            if (activity.Laps != null && activity.Laps.Any())
            {
                entries.Add(new Entry((float)activity.Laps[19].AverageHeartRate, (float)activity.Laps[19].AverageSpeed));
            }
            else
            {
                entries.Add(new Entry((float)activity.AverageHeartRate, (float)activity.AverageSpeed));
            }

            LineDataSet lineDataSet = new LineDataSet(entries, string.Empty);
            lineDataSet.LineWidth = 2f;
            lineDataSet.SetDrawValues(false);
            lineDataSet.SetDrawCircleHole(false);
            // Only the circle color is set here; the line color is left unchanged.
            lineDataSet.SetCircleColor(color);

            return lineDataSet;
        }

        private LineDataSet FullTestWithoutHRToDataSet(LapDTO vmaLap, int color)
        {
            // Same rule as the bar chart: women get 226, others 220, minus calendar-year age.
            float vmaBpm = (Lannetra.Core.Helpers.Context.Instance.CurrentUser.Gender == Gender.Female ? 226 : 220) - (DateTime.Now.Year - Lannetra.Core.Helpers.Context.Instance.CurrentUser.Birthday.Year);

            List<Entry> entries = new List<Entry>();
            // The point sits at x equal to the estimated maximum, for example 186 bpm with a lap 4
            // speed of 15 gives the point (186, 15).
            entries.Add(new Entry(vmaBpm, (float)vmaLap.AverageSpeed));

            LineDataSet lineDataSet = new LineDataSet(entries, string.Empty);
            lineDataSet.LineWidth = 2f;
            lineDataSet.SetDrawCircleHole(false);
            lineDataSet.SetDrawValues(false);

            lineDataSet.SetColor(color, 255);
            lineDataSet.SetCircleColor(color);

            return lineDataSet;
        }

        private LineDataSet FullTestToDataSet(List<LapDTO> laps, int color)
        {
            List<Entry> entries = new List<Entry>();

            // Laps 0, 1, 2 and 4 are plotted in that order; lap 3 is left out, as it is in the bar
            // chart.
            entries.Add(new Entry((float)laps[0].AverageHeartRate, (float)laps[0].AverageSpeed));
            entries.Add(new Entry((float)laps[1].AverageHeartRate, (float)laps[1].AverageSpeed));
            entries.Add(new Entry((float)laps[2].AverageHeartRate, (float)laps[2].AverageSpeed));
            entries.Add(new Entry((float)laps[4].AverageHeartRate, (float)laps[4].AverageSpeed));

            LineDataSet lineDataSet = new LineDataSet(entries, string.Empty);
            lineDataSet.LineWidth = 2f;
            lineDataSet.SetDrawCircleHole(false);
            lineDataSet.SetDrawValues(false);
            // A cubic Bézier mode draws a smooth curve through the four points instead of straight
            // segments.
            lineDataSet.SetMode(LineDataSet.Mode.CubicBezier);

            lineDataSet.SetColor(color, 255);
            lineDataSet.SetCircleColor(color);

            return lineDataSet;
        }

        private void ClearChart()
        {
            // Clearing is skipped when there is nothing to clear.
            if (!_lineChart.IsEmpty)
            {
                _lineChart.ClearValues();
                _lineChart.Clear();
                _lineChart.Invalidate();
            }
        }
    }
}
