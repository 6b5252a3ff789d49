using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.Performances
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PerformanceLineChartPageView : ContentPage
    {
    }
}
