/*
 * Code-behind for a Xamarin.Forms page whose whole layout comes from its paired XAML markup.
 */
using Lannetra.Core.ViewModels.Base;
using Lannetra.UI.Customs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.AtWork
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkActivityReportView : ContentPage
    {
        public WorkActivityReportView()
        {
            // Builds the XAML-declared controls; named elements stay null until this call returns.
            InitializeComponent();
        }
    }
}
