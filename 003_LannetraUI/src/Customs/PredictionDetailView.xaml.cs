/*
 * Shows predicted running results for two levels, beginner and experienced, over a distance in
 * kilometres. Setting either time property fires its change callback, which reads Distance and
 * fills three XAML labels: total time, time per kilometre and average speed. Set Distance before
 * the time values, because changing Distance later does not rewrite the labels. StartDate and
 * EndDate are only stored, with no callback.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Customs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PredictionDetailView : ContentView
    {
        /// <summary>
        /// Distance in kilometres, default 5; both callbacks divide by it when a time value
        /// changes.
        /// </summary>
        public static readonly BindableProperty DistanceProperty =
            BindableProperty.Create(nameof(Distance), typeof(int), typeof(PredictionDetailView), 5);

        public static readonly BindableProperty BeginnerValueProperty =
            BindableProperty.Create(nameof(BeginnerValue), typeof(TimeSpan), typeof(PredictionDetailView),
                default(TimeSpan), propertyChanged: BeginerValueChanged);

        public static readonly BindableProperty ExperiencedValueProperty =
            BindableProperty.Create(nameof(ExperiencedValue), typeof(TimeSpan), typeof(PredictionDetailView),
                default(TimeSpan), propertyChanged: ExperiencedValueChanged);

        /// <summary>
        /// These defaults are taken when the type's static fields initialize, not per instance.
        /// </summary>
        public static readonly BindableProperty StartDateProperty =
            BindableProperty.Create(nameof(StartDate), typeof(DateTime), typeof(PredictionDetailView), DateTime.Now);

        public static readonly BindableProperty EndDateProperty =
            BindableProperty.Create(nameof(EndDate), typeof(DateTime), typeof(PredictionDetailView), DateTime.Now);

        public PredictionDetailView()
        {
            InitializeComponent();
        }

        static void BeginerValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (PredictionDetailView) bindable;

            var ts = (TimeSpan) newValue;
            // The hh, mm and ss parts show hours, minutes and seconds, for example 00:25:00.
            control.beginnerTotalTime.Text = ts.ToString(@"hh\:mm\:ss");
            // Time per kilometre is total seconds over Distance: 25 minutes over 5 km gives 1500 /
            // 5 = 300 seconds, shown as 05:00.
            control.beginnerTimeForKm.Text = TimeSpan.FromSeconds(ts.TotalSeconds / control.Distance)
                .ToString(@"mm\:ss");
            // Speed in km/h is Distance over total hours: 5 / (25 / 60) gives 12.0, with one
            // decimal.
            control.beginnerSpeed.Text = (control.Distance / ts.TotalHours).ToString("F1");
        }

        /// <summary>
        /// Same steps as the beginner callback, written to the experienced labels.
        /// </summary>
        static void ExperiencedValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (PredictionDetailView) bindable;

            var ts = (TimeSpan) newValue;
            control.experiencedTotalTime.Text = ts.ToString(@"hh\:mm\:ss");
            control.experiencedTimeForKm.Text = TimeSpan.FromSeconds(ts.TotalSeconds / control.Distance)
                .ToString(@"mm\:ss");
            control.experiencedSpeed.Text = (control.Distance / ts.TotalHours).ToString("F1");
        }

        public int Distance
        {
            get => (int) GetValue(DistanceProperty);
            set => SetValue(DistanceProperty, value);
        }

        public TimeSpan BeginnerValue
        {
            get => (TimeSpan) GetValue(BeginnerValueProperty);
            set => SetValue(BeginnerValueProperty, value);
        }

        public TimeSpan ExperiencedValue
        {
            get => (TimeSpan) GetValue(ExperiencedValueProperty);
            set => SetValue(ExperiencedValueProperty, value);
        }

        public DateTime StartDate
        {
            get => (DateTime) GetValue(StartDateProperty);
            set => SetValue(StartDateProperty, value);
        }

        public DateTime EndDate
        {
            get => (DateTime) GetValue(EndDateProperty);
            set => SetValue(EndDateProperty, value);
        }
    }
}
