/*
 * Code-behind for a Xamarin.Forms view whose XAML is compiled at build time.
 */
using Lannetra.Core.ViewModels.Modules.Ranking;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.Ranking
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RankListView
    {
        public RankListView()
        {
            // Builds the view from its XAML, so named elements exist only after this call.
            InitializeComponent();
        }
    }
}
