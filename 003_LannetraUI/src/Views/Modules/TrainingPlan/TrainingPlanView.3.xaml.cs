/*
 * Builds in code the view tree for one item of a data template on the training plan page: a padded
 * stack that wraps a framed card. Named elements and resources are looked up by walking
 * parentValues, which must be set before LoadDataTemplate is called. The header binds the period
 * dates and the goal through the element named viewModel. The title, day, duration and done icon
 * bind to the item's own binding context. Each call creates a new set of controls.
 */
using FFImageLoading.Svg.Forms;
using Lannetra.Core.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.TrainingPlan
{
    public partial class TrainingPlanView : ContentPage
    {
        private sealed partial class o
        {
            /// <summary>
            /// Enclosing objects searched in order for names and resources, so earlier entries take
            /// precedence. It must be assigned before LoadDataTemplate runs, because enumerating a
            /// null array throws.
            /// </summary>
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                // Returns the first non-null match from the name scopes of the bindable entries.
                // Entries that are not bindable, or that have no name scope, are skipped, and the
                // result is null when nothing matches.
                object FindByName(string name)
                {
                    foreach (var value in parentValues)
                    {
                        if (value is BindableObject bindable)
                        {
                            INameScope scope = NameScope.GetNameScope(bindable);
                            object found = scope?.FindByName(name);
                            if (found != null)
                                return found;
                        }
                    }
                    return null;
                }

                // Checks each visual element's own resource dictionary in array order, then the
                // application's resources. It returns null when the key is found in neither.
                object FindResource(string key)
                {
                    foreach (var value in parentValues)
                    {
                        if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object resource))
                            return resource;
                    }
                    if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out object appResource))
                        return appResource;
                    return null;
                }

                // The header bindings use this element as their explicit source, which is why
                // their paths begin with BindingContext to reach its data.
                object viewModel = FindByName("viewModel");
                double mediumSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));

                var periodTitleLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    Text = Strings.plan_Period
                };

                var startSpan = new Span();
                // The format gives a two-digit day and a month without a leading zero, so 5 March
                // shows as 05/3.
                startSpan.SetBinding(Span.TextProperty, new Binding("BindingContext.StartPeriodDate", stringFormat: "{0:dd/M}", source: viewModel));
                var separatorSpan = new Span { Text = " - " };
                var endSpan = new Span();
                endSpan.SetBinding(Span.TextProperty, new Binding("BindingContext.EndPeriodDate", stringFormat: "{0:dd/M}", source: viewModel));

                var periodText = new FormattedString();
                periodText.Spans.Add(startSpan);
                periodText.Spans.Add(separatorSpan);
                periodText.Spans.Add(endSpan);

                var periodLabel = new Label { FormattedText = periodText };

                var periodLayout = new StackLayout();
                periodLayout.Children.Add(periodTitleLabel);
                periodLayout.Children.Add(periodLabel);

                var goalTitleLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.End,
                    Text = Strings.planCreator_goal
                };

                var goalLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
                // If the converter resource is missing, the cast yields null and the goal is shown
                // unconverted. A resource of another type would throw InvalidCastException.
                goalLabel.SetBinding(Label.TextProperty, new Binding(
                    "BindingContext.SubCycle.CoachingPlanGoal",
                    converter: (IValueConverter)FindResource("CoachingPlanGoalToStringConverter"),
                    source: viewModel));

                var goalLayout = new StackLayout { HorizontalOptions = LayoutOptions.EndAndExpand };
                goalLayout.Children.Add(goalTitleLabel);
                goalLayout.Children.Add(goalLabel);

                var headerLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                headerLayout.Children.Add(periodLayout);
                headerLayout.Children.Add(goalLayout);

                var titleLabel = new Label
                {
                    Margin = new Thickness(0, 15, 0, 15),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = mediumSize,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // Has no explicit source, so it resolves against the item's binding context rather
                // than viewModel.
                titleLabel.SetBinding(Label.TextProperty, "Title");

                // Three equal-width columns. Row 0 holds the captions and row 1 holds the values
                // beneath them, because Children.Add takes the column before the row.
                var detailsGrid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };

                var dayOfWeekTitleLabel = new Label { Text = Strings.plan_DayOfWeek };
                detailsGrid.Children.Add(dayOfWeekTitleLabel, 0, 0);

                var dayOfWeekLabel = new Label { FontSize = mediumSize };
                dayOfWeekLabel.SetBinding(Label.TextProperty, "Training.TrainingDayOfWeekNumber");
                detailsGrid.Children.Add(dayOfWeekLabel, 0, 1);

                var durationTitleLabel = new Label { Text = Strings.plan_ScheduledDuration };
                detailsGrid.Children.Add(durationTitleLabel, 1, 0);

                var durationLabel = new Label { FontSize = mediumSize };
                // Converter lookup here has the same null and cast behaviour as the goal label
                // above.
                durationLabel.SetBinding(Label.TextProperty, new Binding(
                    "Training.TrainingDuration",
                    converter: (IValueConverter)FindResource("TimeStringFormatConverter")));
                detailsGrid.Children.Add(durationLabel, 1, 1);

                var doneTitleLabel = new Label { Text = Strings.plan_TrainingDone };
                detailsGrid.Children.Add(doneTitleLabel, 2, 0);

                // The SVG is loaded from an embedded resource through the FFImageLoading
                // converter, which parses the resource URI into an image source.
                var doneIcon = new SvgCachedImage
                {
                    Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://Lannetra.UI.Assets.Icons.done.svg")
                };
                // Lets the item's IconStringReplacement map swap strings inside the SVG text
                // before it is rendered, so each item can restyle the same icon.
                doneIcon.SetBinding(SvgCachedImage.ReplaceStringMapProperty, "IconStringReplacement");
                detailsGrid.Children.Add(doneIcon, 2, 1);

                var cardLayout = new StackLayout();
                cardLayout.Children.Add(headerLayout);
                cardLayout.Children.Add(titleLabel);
                cardLayout.Children.Add(detailsGrid);

                var frame = new Frame { Content = cardLayout };

                // The returned root holds only the card frame, padded by 10 on every side and
                // centered horizontally.
                var rootLayout = new StackLayout
                {
                    Padding = new Thickness(10),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Start
                };
                rootLayout.Children.Add(frame);
                return rootLayout;
            }
        }
    }
}
