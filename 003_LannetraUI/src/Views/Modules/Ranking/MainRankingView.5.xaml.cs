using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Lannetra.Core.ViewModels.Modules.Ranking;
namespace Lannetra.UI.Views.Modules.Ranking
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainRankingView : ContentPage
    {
        /// <summary>
        /// List the search filters; read from the view model's MifitRankings once, on first
        /// appearance, and kept for later appearances.
        /// </summary>
        IEnumerable<DisplayRanking> _mifitRankings;
        IEnumerable<DisplayRanking> _initialMifitRankings;
        public MainRankingView()
        {
            InitializeComponent();
            Title = TextResources.Ranking_Title;
        }

        Command _disconnectCommand;
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Rebuilt on every appearance; after the user dismisses the alert, rtm.RunOnByteSet is
            // called again to reconnect.
            _disconnectCommand = new Command(async () => {
                await DisplayAlert(TextResources.Generic_ConnectionError, TextResources.Generic_ConnectionErrorMessage, TextResources.Generic_Retry);
                rtm.RunOnByteSet();
            });
            rtm.ConnectionDisconnectedCommand = _disconnectCommand;
   
            // Only set while null, so a BindingContext change after the first appearance does not
            // change the filtered list.
            if (_mifitRankings == null)
                _mifitRankings = ((MainRankingViewModel)BindingContext).MifitRankings;
            if (_initialMifitRankings == null)
                _initialMifitRankings = ((MainRankingViewModel)BindingContext).MifitRankings;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        void Search_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Blank or whitespace-only text gives null, which restores the full list; otherwise
            // matching is case-insensitive substring on Username.
            var searchInput = string.IsNullOrWhiteSpace(((SearchBar)sender).Text) ? null : ((SearchBar)sender).Text.ToLower().Trim();
            MifitRankingListView.ItemsSource = searchInput == null ? _mifitRankings : _mifitRankings.Where(r => r.Username.ToLower().Contains(searchInput));
        }
    }
}
