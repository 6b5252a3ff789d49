/*
 * A XAML-compiled page whose code-behind forwards every checkbox toggle to the bound view model's
 * command.
 */
using Lannetra.Core.ViewModels.Modules.Performances;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.Performances
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PerformanceLineChartPageView : ContentPage
    {
        public PerformanceLineChartPageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// BindingContext must already be a PerformanceLineChartPageViewModel; the command runs
        /// with a null parameter, and the new checked state in e is not passed on.
        /// </summary>
        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            ((PerformanceLineChartPageViewModel)BindingContext).SelectTestsChangedCmd.Execute(null);
        }
    }
}
