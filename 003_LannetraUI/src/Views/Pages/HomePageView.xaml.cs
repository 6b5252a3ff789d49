/*
 * Code-behind for the home page: the constructor passes the page's gesture recognizers, rank
 * icons, progress bar and labels to BindHomeContent, and each time the page appears it runs the
 * view model's appearing command, may raise the Google Fit prompt, then rebuilds the business
 * card. The card's tap command, title, description and image depend on the current user.
 * BindingContext must already be a HomePageViewModel when the page appears, or the casts throw.
 */
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Resources;
using Lannetra.Core.Services;
using Lannetra.Core.ViewModels.Pages;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePageView : ContentPage
    {
        public HomePageView()
        {
            InitializeComponent();
            BindHomeContent(profileGesture, settingsGesture, bluetoothSettingsGesture, rankingGesture,
                currentFitRankIcon, nextFitRankIcon, fitRankProgressBar, navigationGesture, historyGesture,
                monthDistanceLabel, unsyncActivitiesLabel, progressGesture, healthScoreGesture, predictionsGesture);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var homePageViewModel = (HomePageViewModel)BindingContext;
            homePageViewModel.OnAppearingCmd.Execute(null);
            // The preference defaults to false when unset, so the prompt command runs on every
            // appearance until true is stored under this key.
            var hasDeclineGoogleFit = Preferences.Get("HasDeclineGoogleFit", false);
            if (!hasDeclineGoogleFit)
            {
                homePageViewModel.AskForGoogleFitCmd.Execute(null);
            }

            GenerateBusinessHomeCard();
        }

        private void GenerateBusinessHomeCard()
        {
            var homePageViewModel = (HomePageViewModel)BindingContext;
            // This method runs on each OnAppearing, so old recognizers are cleared first; without
            // this, one tap would fire the commands added on earlier appearances as well.
            businessFrame.GestureRecognizers.Clear();
            // Order sets priority: an SSO business wins over club membership. A null user
            // or business falls through to the club check, and race mode is the fallback.
            if (Context.Instance.CurrentUser?.Business?.Type == BusinessType.SSO)
            {
                businessFrame.GestureRecognizers.Add(new TapGestureRecognizer { Command = homePageViewModel.NavigationToSSOCmd });
                businessTitle.Text = Strings.physical_condition_test;
                businessDescription.Text = Strings.physical_condition_test_exercise_prescription;
                businessImage.Source = ImageSource.FromResource("Lannetra.UI.Assets.Icons.History.stressTest.png");
            }
            else if (ClubService.IsSportsClubMember(Context.Instance.CurrentUser))
            {
                businessFrame.GestureRecognizers.Add(new TapGestureRecognizer { Command = homePageViewModel.NavigationToClubCmd });
                businessTitle.Text = Strings.club_feedback;
                businessDescription.Text = "Lannetra Club";
                businessImage.Source = ImageSource.FromResource("Lannetra.UI.Assets.Icons.Home.club.png");
            }
            else
            {
                // Every branch sets all four parts of the card, so nothing from a previous user
                // state lingers.
                businessFrame.GestureRecognizers.Add(new TapGestureRecognizer { Command = homePageViewModel.NavigationToRunCmd });
                businessTitle.Text = Strings.raceMode;
                businessDescription.Text = Strings.home_forRaceDay;
                businessImage.Source = ImageSource.FromResource("Lannetra.UI.Assets.Icons.Home.FinishFlag.png");
            }
        }
    }
}
