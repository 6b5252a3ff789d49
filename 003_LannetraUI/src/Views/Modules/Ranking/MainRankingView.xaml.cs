/*
 * Switches the ranking page between a per-user and a team layout according to two view-model
 * flags. When the bound view model reports a change to either flag, the page collapses or restores
 * the last two columns of its header and current-user grids and swaps the list's item template to
 * match. A stored combined flag records the layout applied last. Two nested classes build controls
 * in code: a bordered frame whose background follows checked and unchecked visual states, and a
 * seven-column team row whose trailing columns have zero width so it lines up with the collapsed
 * header.
 */
using Lannetra.Core.ViewModels.Modules.Ranking;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.Ranking
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainRankingView : ContentPage
    {
        /// <summary>
        /// Set only from the binding context; HandleGridTemplate reads it without a null check, so
        /// it may run only after a MainRankingViewModel has been bound, which is also when the
        /// handler gets attached.
        /// </summary>
        private MainRankingViewModel _viewModel;
        /// <summary>
        /// Holds whether IsWorkChecked and IsCurrentMonthChecked were both true when
        /// HandleGridTemplate last ran; it starts false.
        /// </summary>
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
                // Subscribes each time a MainRankingViewModel is bound; the layout is not adjusted
                // at binding time, only on later flag changes.
                viewModel.PropertyChanged += ViewModel_PropertyChanged;
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // nameof yields only the member names "IsWorkChecked" and "IsCurrentMonthChecked", so
            // just those two notifications redo the layout and all others are ignored.
            switch (e.PropertyName)
            {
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

            // The team layout needs both flags; for example, IsWorkChecked true with
            // IsCurrentMonthChecked false keeps the user layout. Indices 5 and 6 require each grid
            // to already hold at least seven column definitions, or the indexer throws.
            if (_viewModel.IsWorkChecked && _viewModel.IsCurrentMonthChecked)
            {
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
                // In the user layout, column 5 becomes a 1-unit-wide strip and column 6 a 90-unit
                // column.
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

            // The same condition picks the row template, so the header columns and the rows switch
            // together; both resource keys must exist in the page's Resources, or the lookup
            // throws.
            rankList.ItemTemplate = _viewModel.IsWorkChecked && _viewModel.IsCurrentMonthChecked ?
                (DataTemplate)Resources["teamRanking"] :
                (DataTemplate)Resources["userRanking"];

            _oldValue = _viewModel.IsWorkChecked && _viewModel.IsCurrentMonthChecked;
        }

        /// <summary>
        /// The filter buttons: a white-bordered frame, filled white while checked.
        /// </summary>
        private sealed class RadioButtonTemplateContent
        {
            internal MainRankingView root;

            internal object LoadDataTemplate()
            {
                // The ContentPresenter shows the templated control's own content, centred inside
                // the padded, shadowless frame.
                var frame = new Frame
                {
                    Padding = new Thickness(5),
                    BorderColor = Color.White,
                    HasShadow = false,
                    Content = new Grid
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        Children = { new ContentPresenter() }
                    }
                };
                // These group and state names are the ones RadioButton uses for its checked
                // states, so the frame turns white when checked and transparent otherwise.
                VisualStateManager.SetVisualStateGroups(frame, new VisualStateGroupList
                {
                    new VisualStateGroup
                    {
                        Name = "CheckedStates",
                        States =
                        {
                            new VisualState
                            {
                                Name = "Checked",
                                Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White } }
                            },
                            new VisualState
                            {
                                Name = "Unchecked",
                                Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent } }
                            }
                        }
                    }
                });
                return frame;
            }
        }

        /// <summary>
        /// A team row: the rank and team columns (5 and 6) have no width.
        /// </summary>
        private sealed class TeamRankingTemplateContent
        {
            internal MainRankingView root;

            internal object LoadDataTemplate()
            {
                // root must be assigned before this runs, because the separator style for both
                // divider BoxViews is read from the page's resources.
                var separator = (Style)root.Resources["separator"];
                // The widths 50, 1, star, 1, 60, 0, 0 give position, divider, name, divider and
                // fits, followed by the two zero-width columns that match the collapsed header.
                var contentGrid = new Grid
                {
                    StyleId = "contentGrid",
                    Padding = new Thickness(15, 0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = 50 },
                        new ColumnDefinition { Width = 1 },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = 1 },
                        new ColumnDefinition { Width = 60 },
                        new ColumnDefinition { Width = 0 },
                        new ColumnDefinition { Width = 0 }
                    },
                    RowDefinitions = { new RowDefinition { Height = 50 } }
                };

                var positionLabel = new Label();
                // Bindings resolve against each list item, so items need Position, Username and
                // Fits properties; Add(view, column, row) places every view in row 0.
                positionLabel.SetBinding(Label.TextProperty, "Position");
                contentGrid.Children.Add(positionLabel, 0, 0);
                contentGrid.Children.Add(new BoxView { Style = separator }, 1, 0);

                // Tail truncation keeps a long name inside the star column instead of crowding the
                // fits column.
                var usernameLabel = new Label { LineBreakMode = LineBreakMode.TailTruncation };
                usernameLabel.SetBinding(Label.TextProperty, "Username");
                contentGrid.Children.Add(usernameLabel, 2, 0);
                contentGrid.Children.Add(new BoxView { Style = separator }, 3, 0);

                var fitsLabel = new Label();
                fitsLabel.SetBinding(Label.TextProperty, "Fits");
                contentGrid.Children.Add(fitsLabel, 4, 0);

                return new ContentView { Content = contentGrid };
            }
        }
    }
}
