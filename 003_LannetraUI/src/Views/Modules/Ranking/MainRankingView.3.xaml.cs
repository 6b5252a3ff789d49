using Lannetra.Core.Extensions;
using Lannetra.Core.Resources;
using Lannetra.Core.ViewModels.Modules.Ranking;
using Lannetra.UI.Views.Base;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.Ranking
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainRankingView : ContentPage
    {
        /// <summary>
        /// Code-behind only builds the XAML tree; data comes from the binding context, which this
        /// constructor never sets.
        /// </summary>
        public MainRankingView()
        {
            // Must run first: it creates the named elements that the XAML bindings and triggers
            // reference.
            InitializeComponent();
        }
    }
}
