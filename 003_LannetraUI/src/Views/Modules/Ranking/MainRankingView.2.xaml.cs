/*
 * Builds the ranking page in code: radio buttons bound to view-model flags choose category and
 * period, and a header row, the current user's row and the ranking list share one seven-column
 * layout.
 */
using System;
using Lannetra.Core.ViewModels.Modules.Ranking;
using Lannetra.UI.Extensions;
using FFImageLoading.Forms;
using Lannetra.Core.Resources;
using Lannetra.Core.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.Ranking
{
    public partial class MainRankingView : ContentPage
    {
        private MainRankingView mainRanking;
        private RadioButton community;
        private RadioButton work;
        private RadioButton always;
        private RadioButton month;
        private Grid headerGrid;
        private Grid currentUserGrid;
        private CollectionView rankList;

        /// <summary>
        /// Null when the binding context is not a MainRankingViewModel.
        /// </summary>
        protected MainRankingViewModel ViewModel => BindingContext as MainRankingViewModel;

        /// <summary>
        /// Assigns every field above, so they stay null until this runs.
        /// </summary>
        private void InitializeComponent()
        {
            mainRanking = this;
            this.SetBinding(TitleProperty, "Title");
            SetValue(ViewModelLocator.AutoWireViewModelProperty, true);

            var appResources = Application.Current.Resources;
            var notBoolConverter = (IValueConverter)appResources["NotBoolConverter"];
            var headerBackground = (Brush)appResources["gradiantOrangeRed"];

            Label CreateFilterLabel(RadioButton button)
            {
                var label = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    TextColor = Color.Black
                };
                label.Triggers.Add(new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsChecked", source: button),
                    Value = false,
                    Setters = { new Setter { Property = Label.TextColorProperty, Value = Color.White } }
                });
                return label;
            }

            DataTrigger CreateTextTrigger(Binding binding, string text)
            {
                return new DataTrigger(typeof(Label))
                {
                    Binding = binding,
                    Value = true,
                    Setters = { new Setter { Property = Label.TextProperty, Value = text } }
                };
            }

            ColumnDefinitionCollection CreateRankingColumns()
            {
                return new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = 50 },
                    new ColumnDefinition { Width = 1 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 1 },
                    new ColumnDefinition { Width = 60 },
                    new ColumnDefinition { Width = 1 },
                    new ColumnDefinition { Width = 90 }
                };
            }

            var radioButtonTemplate = new ControlTemplate(new RadioButtonTemplateContent { root = this }.LoadDataTemplate);
            Resources.Add("RadioButtonTemplate", radioButtonTemplate);

            Resources.Add(new Style(typeof(RadioButton))
            {
                Setters = { new Setter { Property = RadioButton.ControlTemplateProperty, Value = radioButtonTemplate } }
            });

            Resources.Add(new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Small, typeof(Label)) }
                }
            });

            var separatorGradient = new LinearGradientBrush
            {
                StartPoint = new Point(1, 1),
                EndPoint = new Point(0, 0),
                GradientStops =
                {
                    new GradientStop { Offset = 0f, Color = (Color)appResources["orange"] },
                    new GradientStop { Offset = 1f, Color = (Color)appResources["red"] }
                }
            };
            Resources.Add("separatorGradient", separatorGradient);

            var separatorColor = new SolidColorBrush();
            separatorColor.SetOnAppTheme(SolidColorBrush.ColorProperty, Color.Black, Color.White);
            Resources.Add("separatorColor", separatorColor);

            var separator = new Style(typeof(BoxView))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundProperty, Value = separatorGradient },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 10, 0, 10) }
                }
            };
            Resources.Add("separator", separator);

            var separatorSolid = new Style(typeof(BoxView))
            {
                BasedOn = separator,
                Setters = { new Setter { Property = VisualElement.BackgroundProperty, Value = separatorColor } }
            };
            Resources.Add("separatorSolid", separatorSolid);

            Resources.Add("teamRanking", new DataTemplate(new TeamRankingTemplateContent { root = this }.LoadDataTemplate));
            Resources.Add("userRanking", new DataTemplate(new UserRankingTemplateContent { root = this }.LoadDataTemplate));

            var infoItem = new ToolbarItem
            {
                IconImageSource = "outline_info_white_24",
                Order = ToolbarItemOrder.Primary,
                Priority = 1,
                Text = Strings.information
            };
            infoItem.SetBinding(MenuItem.CommandProperty, "ShowRankListCmd");
            ToolbarItems.Add(infoItem);

            var filterGrid = new Grid
            {
                Padding = new Thickness(15),
                Background = headerBackground,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                ColumnSpacing = 15,
                MinimumHeightRequest = 150,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            community = new RadioButton { GroupName = "Category" };
            community.SetBinding(RadioButton.IsCheckedProperty, "IsCommunityChecked");
            var communityLabel = CreateFilterLabel(community);
            communityLabel.Text = Strings.community;
            community.Content = communityLabel;
            filterGrid.Children.Add(community, 0, 0);

            work = new RadioButton { GroupName = "Category" };
            work.SetBinding(RadioButton.IsCheckedProperty, "IsWorkChecked");
            work.SetBinding(VisualElement.IsVisibleProperty, "HasBusiness");
            var workLabel = CreateFilterLabel(work);
            workLabel.Text = Strings.work_workButton;
            work.Content = workLabel;
            filterGrid.Children.Add(work, 1, 0);

            always = new RadioButton { GroupName = "Filter" };
            always.SetBinding(RadioButton.IsCheckedProperty, "IsAlwaysChecked");
            var alwaysLabel = CreateFilterLabel(always);
            alwaysLabel.Text = Strings.always;
            alwaysLabel.Triggers.Add(CreateTextTrigger(new Binding("BindingContext.IsWorkChecked", source: this), Strings.individual));
            always.Content = alwaysLabel;
            filterGrid.Children.Add(always, 0, 1);

            month = new RadioButton { GroupName = "Filter" };
            month.SetBinding(RadioButton.IsCheckedProperty, "IsCurrentMonthChecked");
            var monthLabel = CreateFilterLabel(month);
            monthLabel.SetBinding(Label.TextProperty, new Binding(".", stringFormat: "{0:MMMM}", source: DateTime.Now));
            monthLabel.Triggers.Add(CreateTextTrigger(new Binding("BindingContext.IsWorkChecked", source: this), Strings.businessTeam));
            month.Content = monthLabel;
            filterGrid.Children.Add(month, 1, 1);

            headerGrid = new Grid
            {
                Padding = new Thickness(15, 0),
                ColumnDefinitions = CreateRankingColumns(),
                RowDefinitions = { new RowDefinition { Height = 50 } }
            };

            headerGrid.Children.Add(new Label { Text = "#" }, 0, 0);
            headerGrid.Children.Add(new BoxView { Style = separator }, 1, 0);

            var usernameHeader = new Label { Text = Strings.username };
            usernameHeader.Triggers.Add(CreateTextTrigger(new Binding("IsWorkCurrentMonth"), Strings.work_team));
            headerGrid.Children.Add(usernameHeader, 2, 0);

            headerGrid.Children.Add(new BoxView { Style = separator }, 3, 0);

            var fitsIcon = new CachedImage
            {
                HeightRequest = 25,
                Source = (ImageSource)new ImageResourceExtension { Source = "Icons.fit.png" }.ProvideValue(null),
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 25
            };
            headerGrid.Children.Add(fitsIcon, 4, 0);

            var rankHeaderSeparator = new BoxView { Style = separator };
            rankHeaderSeparator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsWorkCurrentMonth", converter: notBoolConverter));
            headerGrid.Children.Add(rankHeaderSeparator, 5, 0);

            var rankHeader = new Label { Text = Strings.rank };
            rankHeader.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsWorkCurrentMonth", converter: notBoolConverter));
            rankHeader.Triggers.Add(CreateTextTrigger(new Binding("IsWorkChecked"), Strings.work_team));
            headerGrid.Children.Add(rankHeader, 6, 0);

            currentUserGrid = new Grid
            {
                Padding = new Thickness(15, 0),
                Background = headerBackground,
                ColumnDefinitions = CreateRankingColumns(),
                RowDefinitions = { new RowDefinition { Height = 50 } }
            };
            currentUserGrid.SetBinding(BindingContextProperty, "CurrentRanking");
            currentUserGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsCurrentRankingAvailable", source: this));

            var positionLabel = new Label();
            positionLabel.SetBinding(Label.TextProperty, "Position");
            currentUserGrid.Children.Add(positionLabel, 0, 0);

            currentUserGrid.Children.Add(new BoxView { Style = separatorSolid }, 1, 0);

            var usernameLabel = new Label { LineBreakMode = LineBreakMode.TailTruncation };
            usernameLabel.SetBinding(Label.TextProperty, "Username");
            currentUserGrid.Children.Add(usernameLabel, 2, 0);

            currentUserGrid.Children.Add(new BoxView { Style = separatorSolid }, 3, 0);

            var fitsLabel = new Label();
            fitsLabel.SetBinding(Label.TextProperty, "Fits");
            currentUserGrid.Children.Add(fitsLabel, 4, 0);

            var rankSeparator = new BoxView { Style = separatorSolid };
            rankSeparator.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsWorkCurrentMonth", converter: notBoolConverter, source: this));
            currentUserGrid.Children.Add(rankSeparator, 5, 0);

            var rankLabel = new Label();
            rankLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsWorkCurrentMonth", converter: notBoolConverter, source: this));
            rankLabel.SetBinding(Label.TextProperty, "RankOrTeam");
            currentUserGrid.Children.Add(rankLabel, 6, 0);

            rankList = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            rankList.SetBinding(ItemsView.ItemsSourceProperty, "Ranking");
            rankList.ItemTemplate = (DataTemplate)Resources["userRanking"];

            var emptyLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Strings.ranking_empty,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            emptyLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsLoading", converter: notBoolConverter, source: this));

            var loadingIndicator = new ActivityIndicator
            {
                HeightRequest = 24,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsRunning = true,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 24
            };
            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsLoading", source: this));

            rankList.EmptyView = new ContentView
            {
                Content = new Grid { Children = { emptyLabel, loadingIndicator } }
            };

            Content = new StackLayout
            {
                Children = { filterGrid, headerGrid, currentUserGrid, rankList }
            };
        }
    }
}
