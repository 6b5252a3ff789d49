/*
 * Code-behind for a compiled-XAML Xamarin.Forms page whose constructor only loads the markup.
 */
namespace Lannetra.UI.Views.Modules.AtWork
{
    using Xamarin.Forms.Xaml;
    using Lannetra.Core.ViewModels.Base;
    using Xamarin.Forms;
    using Lannetra.Core.Resources;
    using Lannetra.Core.Helpers;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkPageDetailView : ContentPage
    {
        public WorkPageDetailView()
        {
            // Must run before anything else in the constructor, or controls declared in the XAML
            // stay null.
            InitializeComponent();
        }
    }
}
