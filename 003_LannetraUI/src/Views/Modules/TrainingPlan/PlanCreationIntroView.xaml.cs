/*
 * Lets the user set a session duration between 20 and 90 with a slider that snaps to whole numbers
 * and writes them into the view model. Tapping either of two rows flips its checkbox.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Lannetra.Core.ViewModels.Modules.TrainingPlan;

namespace Lannetra.UI.Views.Modules.TrainingPlan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanCreationIntroView : ContentPage
    {
        public PlanCreationIntroView()
        {
            InitializeComponent();

            var viewModel = (PlanCreationIntroViewModel)BindingContext;

            // Maximum is raised first because the default Maximum is 1, and Minimum may not exceed
            // Maximum.
            sessionDurationSlider.Maximum = 90;
            sessionDurationSlider.Minimum = 20;
            sessionDurationSlider.Value = viewModel.SessionDuration;

            sessionDurationSlider.ValueChanged += ((sender, args) =>
            {
                // Snaps to steps of 1, so 45.6 becomes 46.
                var newStep = Math.Round(args.NewValue / 1) * 1;
                // This raises ValueChanged again, but that pass rounds to the same value and so
                // stops.
                sessionDurationSlider.Value = newStep;
                viewModel.SessionDuration = (int)newStep;
            });
        }

        void HasRacePlanned_Tapped(object sender, EventArgs e)
        {
            hasRacePlannedCheckbox.IsChecked = !hasRacePlannedCheckbox.IsChecked;
        }

        void HasAutoDurationHandler_Tapped(object sender, EventArgs e)
        {
            hasAutoDurationHandlerCheckbox.IsChecked = !hasAutoDurationHandlerCheckbox.IsChecked;
        }
    }
}
