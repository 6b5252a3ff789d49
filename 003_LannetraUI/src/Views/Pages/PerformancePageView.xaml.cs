/*
 * Builds the tabbed performance page from compiled XAML, then on Android overrides tab colors
 * after XAML loads, so these values win over any set there.
 */
using Lannetra.Core.Resources;
using Lannetra.Core.ViewModels.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PerformancePageView : TabbedPage
    {
        public PerformancePageView()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.Android)
            {
                SelectedTabColor = Color.White;
                // The ARGB hex gives white at alpha BF, about 75% opaque, dimming unselected tabs.
                UnselectedTabColor = Color.FromHex("#BFFFFFFF");
            }
        }
    }
}
