/*
 * Binds the home page's tap gestures, rank icons, rank progress bar and two labels to view-model
 * members, naming each path with nameof so a renamed member fails to compile. Each binding
 * resolves against the BindingContext that its control inherits, and it updates when that context
 * or the bound property changes.
 */
using Xamarin.Forms;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.ViewModels.Pages;

namespace Lannetra.UI.Views.Pages
{
    public partial class HomePageView : ContentPage
    {
        /// <summary>
        /// Only sets bindings, with no handlers or layout, so it can run before or after the
        /// BindingContext is assigned.
        /// </summary>
        private void BindHomeContent(
            TapGestureRecognizer profileGesture,
            TapGestureRecognizer settingsGesture,
            TapGestureRecognizer bluetoothSettingsGesture,
            TapGestureRecognizer rankingGesture,
            Image currentFitRankIcon,
            Image nextFitRankIcon,
            ProgressBar fitRankProgressBar,
            TapGestureRecognizer navigationGesture,
            TapGestureRecognizer historyGesture,
            Label monthDistanceLabel,
            Label unsyncActivitiesLabel,
            TapGestureRecognizer progressGesture,
            TapGestureRecognizer healthScoreGesture,
            TapGestureRecognizer predictionsGesture)
        {
            // A tap runs the bound command, and since no CommandParameter is bound, the command
            // receives null.
            profileGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(HomePageViewModel.NavigationToProfileCmd));

            settingsGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(HomePageViewModel.NavigationToSettingsCmd));

            bluetoothSettingsGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(HomePageViewModel.OpenBluetoothSettingsCmd));

            rankingGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(HomePageViewModel.ShowRankingCmd));

            // The dotted path reads FitRankIconUri through CurrentFitRank, so while CurrentFitRank
            // is null the image gets no source.
            currentFitRankIcon.SetBinding(Image.SourceProperty, $"{nameof(HomePageViewModel.CurrentFitRank)}.{nameof(FitRankDTO.FitRankIconUri)}");

            nextFitRankIcon.SetBinding(Image.SourceProperty, $"{nameof(HomePageViewModel.NextFitRank)}.{nameof(FitRankDTO.FitRankIconUri)}");

            // ProgressBar clamps Progress to 0..1, so a FitRankProgress of 1.4 shows as full and
            // -0.2 as empty.
            fitRankProgressBar.SetBinding(ProgressBar.ProgressProperty, nameof(HomePageViewModel.FitRankProgress));

            navigationGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(HomePageViewModel.NavigationCmd));

            historyGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(HomePageViewModel.NavigationToHistoryCmd));

            // Two decimals, as the history page shows the same total; the unit is its own label.
            monthDistanceLabel.SetBinding(Label.TextProperty, nameof(HomePageViewModel.HistoryCurrentMonthDistance), stringFormat: "{0:F2}");

            // Has no string format, so the value's default text is shown as is.
            unsyncActivitiesLabel.SetBinding(Label.TextProperty, nameof(HomePageViewModel.UnsyncActivities));

            progressGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(HomePageViewModel.NavigationToProgressCmd));

            healthScoreGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(HomePageViewModel.NavigationToHealthScoreCmd));

            predictionsGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(HomePageViewModel.NavigationToPredictionsCmd));
        }
    }
}
