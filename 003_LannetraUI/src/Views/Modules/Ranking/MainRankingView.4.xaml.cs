/*
 * Builds, in code, the view for one row of the user ranking list: a 50-high grid of position,
 * username, fits and rank-or-team labels, split by thin separator boxes. The row's labels bind to
 * that row's data item. The last separator and the rank-or-team label instead take their
 * visibility from a page-level flag read through root.mainRanking and inverted by the
 * application's NotBoolConverter, so both disappear when IsWorkCurrentMonth is true. The root page
 * must be set before LoadDataTemplate runs, because the separator style and that binding source
 * come from it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.Ranking
{
    public partial class MainRankingView : ContentPage
    {
        /// <summary>
        /// Each LoadDataTemplate call creates new controls, so no two rows share a view.
        /// </summary>
        private sealed class UserRankingTemplateContent
        {
            /// <summary>
            /// Page that supplies the "separator" style and the mainRanking binding source; if it
            /// is left null, LoadDataTemplate throws at the first separator.
            /// </summary>
            internal MainRankingView root;

            internal object LoadDataTemplate()
            {
                // Create views with bindings for displaying each property.

                Grid contentGrid = new Grid
                {
                    StyleId = "contentGrid",
                    ColumnDefinitions = {
                                             new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) },
                                             new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) },
                                             new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                             new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) },
                                             new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) },
                                             new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) },
                                             new ColumnDefinition { Width = new GridLength(90, GridUnitType.Absolute) },
                                         },
                    RowDefinitions = {
                                             new RowDefinition { Height = new GridLength(50) }
                                         },
                    Padding = new Thickness(15, 0)
                };

                // With no column set, the position label falls into column 0, the 50-wide cell.
                Label positionLabel = new Label();
                // Paths like this resolve against the row's own BindingContext, the list item.
                positionLabel.SetBinding(Label.TextProperty, "Position");
                contentGrid.Children.Add(positionLabel);

                BoxView separatorView1 = new BoxView
                {
                    Style = (Style)root.Resources["separator"]
                };
                separatorView1.SetValue(Grid.ColumnProperty, 1);
                contentGrid.Children.Add(separatorView1);

                Label usernameLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                };
                // The star column takes what is left. On a 360-wide row, 30 of padding, 204 of
                // fixed columns and six default 6-unit column gaps leave 90 for the name, and
                // longer names are cut with an ellipsis.
                usernameLabel.SetValue(Grid.ColumnProperty, 2);
                usernameLabel.SetBinding(Label.TextProperty, "Username");
                contentGrid.Children.Add(usernameLabel);

                BoxView separatorView2 = new BoxView
                {
                    Style = (Style)root.Resources["separator"]
                };
                separatorView2.SetValue(Grid.ColumnProperty, 3);
                contentGrid.Children.Add(separatorView2);

                Label titlesLabel = new Label();
                titlesLabel.SetValue(Grid.ColumnProperty, 4);
                titlesLabel.SetBinding(Label.TextProperty, "Fits");
                contentGrid.Children.Add(titlesLabel);

                BoxView separatorView3 = new BoxView
                {
                    Style = (Style)root.Resources["separator"]
                };
                // The path starts at BindingContext because the source is the mainRanking element,
                // not the row item; the converter turns true into hidden.
                separatorView3.SetBinding(BoxView.IsVisibleProperty, new Binding("BindingContext.IsWorkCurrentMonth", converter: (Xamarin.Forms.IValueConverter)Application.Current.Resources["NotBoolConverter"], source: root.mainRanking));
                separatorView3.SetValue(Grid.ColumnProperty, 5);
                contentGrid.Children.Add(separatorView3);

                Label rankOrTeamLabel = new Label();
                rankOrTeamLabel.SetBinding(Label.TextProperty, "RankOrTeam");
                // Uses the same inverted flag as separatorView3, so the two show and hide
                // together, while the 90-wide column keeps its space either way.
                rankOrTeamLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsWorkCurrentMonth", converter: (Xamarin.Forms.IValueConverter)Application.Current.Resources["NotBoolConverter"], source: root.mainRanking));
                rankOrTeamLabel.SetValue(Grid.ColumnProperty, 6);
                contentGrid.Children.Add(rankOrTeamLabel);

                ContentView contentView = new ContentView
                {
                    Content = contentGrid
                };

                // The grid is returned inside a ContentView, which becomes the root view of the
                // row.
                return contentView;
            }
        }
    }
}
