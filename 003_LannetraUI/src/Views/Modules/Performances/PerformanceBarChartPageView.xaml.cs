/*
 * Code-behind for a XAML-compiled page that passes each checkbox change to the bound view model's
 * command.
 */
using Lannetra.Core.ViewModels.Modules.Performances;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.Performances
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PerformanceBarChartPageView : ContentPage
    {
        public PerformanceBarChartPageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// BindingContext must already be a PerformanceBarChartPageViewModel when a box toggles,
        /// and the command always gets a null parameter.
        /// </summary>
        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            ((PerformanceBarChartPageViewModel)BindingContext).SelectTestsChangedCmd.Execute(null);
        }
    }
}
