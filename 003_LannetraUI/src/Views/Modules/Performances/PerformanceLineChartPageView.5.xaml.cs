using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using Microcharts;
using Lannetra.Core.ViewModels.Modules.Performances;
using Xamarin.Essentials;
using Lannetra.Core.Services.TranslationService;

using Lannetra.Core.Constants;
using Lannetra.Core.Enums;
using Lannetra.UI.CustomControls;
using Lannetra.UI.Extensions;
namespace Lannetra.UI.Views.Modules.Performances
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PerformanceLineChartPageView : ContentPage
    {
        public PerformanceLineChartPageView()
        {
            InitializeComponent();

            BindingContextChanged += (s, e) =>
            {
                if ((!(BindingContext is PerformanceLineChartPageModel pageModel)) ||
                    (BindingContext.GetType() == typeof(PerformanceLineChartPageModel)))
                    return;

                pageModel.PropertyChanged += OnPageModelPropertyChanged;
            };
        }

        /// <summary>
        /// Rebuilds one chart for each property change: a new chart view replaces the frame's
        /// content, so no chart view is reused or updated in place. Property names not listed here
        /// are ignored.
        /// </summary>
        internal void OnPageModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PerformanceLineChartPageModel.MoodModel))
            {
                // The cast assumes the binding context is still a PerformanceLineChartPageModel
                // when the event arrives. If it is not, this throws InvalidCastException.
                var pageModel = (PerformanceLineChartPageModel)BindingContext;
                var PerformanceLineMoodView = new MoodLineChartView(pageModel.MoodModel);
                frgPerformanceLineMoodChart.Content = PerformanceLineMoodView;
            }
            else if (e.PropertyName == nameof(PerformanceLineChartPageModel.MoodTrainingModel))
            {
                var pageModel = (PerformanceLineChartPageModel)BindingContext;
                // Both mood charts use MoodLineChartView and differ only in the model they are
                // given.
                var PerformanceLineMoodView = new MoodLineChartView(pageModel.MoodTrainingModel);
                frgPerformanceLineTrainingMoodChart.Content = PerformanceLineMoodView;

            }
            else if (e.PropertyName == nameof(PerformanceLineChartPageModel.HealthResultModel) ||
                     e.PropertyName == nameof(PerformanceLineChartPageModel.PreviousHealthResultModel) 
                     || e.PropertyName == nameof(PerformanceLineChartPageModel.VmaHealthResultModel))
            {
                // A change to any of the three health result properties rebuilds this chart, and
                // the chart is always built from HealthResultModel.
                var pageModel = (PerformanceLineChartPageModel)BindingContext;
                var PerformanceLinePreparationView = new PerformanceLineVmaChartView(pageModel.HealthResultModel, Navigation);
                frgPerformanceLinePreparationChart.Content = PerformanceLinePreparationView;
            }
            else if (e.PropertyName == nameof(PerformanceLineChartPageModel.BluetoothModel))
            {
                var pageModel = (PerformanceLineChartPageModel)BindingContext;
                // Sensor, 3 km and 12-minute charts all use BluetoothLineChartView. These views,
                // and the fitness test view, are given the page's Navigation.
                var PerformanceLineBluetoothView = new BluetoothLineChartView(pageModel.BluetoothModel, Navigation);
                frgPerformanceLineBluetoothChart.Content = PerformanceLineBluetoothView;
            }
            else if (e.PropertyName == nameof(PerformanceLineChartPageModel.Test3kmModel))
            {
                var pageModel = (PerformanceLineChartPageModel)BindingContext;
                var PerformanceLine3kmTestView = new BluetoothLineChartView(pageModel.Test3kmModel, Navigation);
                frgPerformanceLine3kmChart.Content = PerformanceLine3kmTestView;
            }
            else if (e.PropertyName == nameof(PerformanceLineChartPageModel.Test12minModel))
            {
                var pageModel = (PerformanceLineChartPageModel)BindingContext;
                var PerformanceLine12minTestView = new BluetoothLineChartView(pageModel.Test12minModel, Navigation);
                frgPerformanceLine12minChart.Content = PerformanceLine12minTestView;
            }
        }


    }
}
