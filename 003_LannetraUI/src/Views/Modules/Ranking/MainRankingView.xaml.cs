using Lannetra.Core.ViewModels.Modules.Ranking;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.Ranking
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainRankingView : ContentPage
    {
        private MainRankingViewModel _viewModel;
        private bool _oldValue;

        public MainRankingView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext is MainRankingViewModel viewModel)
            {
                _viewModel = viewModel;
                viewModel.PropertyChanged += ViewModel_PropertyChanged;
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // nameof yields only the member name, so it matches the PropertyName string even
                // while _viewModel is still null.
                case nameof(_viewModel.IsWorkChecked):
                case nameof(_viewModel.IsCurrentMonthChecked):
                    HandleGridTemplate();
                break;
            }
        }

        private void HandleGridTemplate()
        {
            if (_oldValue == _viewModel.IsWorkChecked && _viewModel.IsCurrentMonthChecked)
            {
                return;
            }

            if (_viewModel.IsWorkChecked && _viewModel.IsCurrentMonthChecked)
            {
                // Both grids need at least seven columns, or indexes 5 and 6 throw. Team mode
                // collapses those columns to zero width by replacing each definition rather than
                // editing it.
                headerGrid.ColumnDefinitions[5] = new ColumnDefinition
                {
                    Width = new GridLength(0, GridUnitType.Absolute)
                };
                headerGrid.ColumnDefinitions[6] = new ColumnDefinition
                {
                    Width = new GridLength(0, GridUnitType.Absolute)
                };
                currentUserGrid.ColumnDefinitions[5] = new ColumnDefinition
                {
                    Width = new GridLength(0, GridUnitType.Absolute)
                };
                currentUserGrid.ColumnDefinitions[6] = new ColumnDefinition
                {
                    Width = new GridLength(0, GridUnitType.Absolute)
                };
            }
            else
            {
                // Header and current-user rows get identical widths so both stay in the same
                // column layout.
                headerGrid.ColumnDefinitions[5] = new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Absolute)
                };
                headerGrid.ColumnDefinitions[6] = new ColumnDefinition
                {
                    Width = new GridLength(90, GridUnitType.Absolute)
                };
                currentUserGrid.ColumnDefinitions[5] = new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Absolute)
                };
                currentUserGrid.ColumnDefinitions[6] = new ColumnDefinition
                {
                    Width = new GridLength(90, GridUnitType.Absolute)
                };
            }

            // Both keys must be in this page's Resources. A missing key throws instead of keeping
            // the previous template.
            rankList.ItemTemplate = _viewModel.IsWorkChecked && _viewModel.IsCurrentMonthChecked ?
                (DataTemplate)Resources["teamRanking"] :
                (DataTemplate)Resources["userRanking"];

            // Records whether team mode was last applied, for the early-return check at the top.
            _oldValue = _viewModel.IsWorkChecked && _viewModel.IsCurrentMonthChecked;
        }
    }
}
