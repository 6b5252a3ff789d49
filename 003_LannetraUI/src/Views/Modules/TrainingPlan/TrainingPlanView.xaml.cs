/*
 * Builds the training plan page and, when the view model reports a lock screen, tints the unlock
 * image white and removes all toolbar items.
 */
using FFImageLoading.Transformations;
using Lannetra.Core.Models;
using Lannetra.Core.ViewModels.Modules.TrainingPlan;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.TrainingPlan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrainingPlanView : ContentPage
    {
        public TrainingPlanView()
        {
            InitializeComponent();
            BuildLayout();

            // The cast needs BindingContext to already be a TrainingPlanViewModel, so this check
            // must follow InitializeComponent and BuildLayout.
            if (((TrainingPlanViewModel)BindingContext).HasLockScreen)
            {
                SetTint(Application.Current.RequestedTheme);
                ToolbarItems.Clear();
            }
        }

        private void SetTint(OSAppTheme theme)
        {
            // EnableSolidColor fills the image with solid white. Each call appends another
            // transformation to unlock_subscription.
            TintTransformation transformation = new TintTransformation() { HexColor = "#ffffff", EnableSolidColor = true };
            unlock_subscription.Transformations.Add(transformation);
        }
    }
}
