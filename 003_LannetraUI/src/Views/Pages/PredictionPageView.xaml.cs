/*
 * Code-behind for a tabbed page built from XAML compiled at build time, adding nothing beyond
 * loading that markup.
 */
using Lannetra.UI.Customs;
using Lannetra.UI.Extensions;
using Lannetra.Core.Resources;
using Lannetra.Core.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PredictionPageView : TabbedPage
    {
        public PredictionPageView()
        {
            // Creates the page's children from the XAML, so it must run before any named element
            // is used.
            InitializeComponent();
        }
    }
}
