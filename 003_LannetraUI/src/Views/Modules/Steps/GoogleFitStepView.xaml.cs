/*
 * Page code-behind that keeps its binding context as a GoogleFitStepViewModel and runs that view
 * model's appearing command each time the page appears.
 */
using Lannetra.Core.ViewModels.Modules.Steps;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.Steps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GoogleFitStepView : ContentPage
    {
        GoogleFitStepViewModel ViewModel;

        public GoogleFitStepView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The cast throws if the binding context is set to any other type.
            ViewModel = (GoogleFitStepViewModel)BindingContext;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A binding context must be set before the page appears, or ViewModel is still null
            // here.
            ViewModel.ViewAppearingCmd.Execute(null);
        }
    }
}
