/*
 * Builds, in code, the row view that shows one training item in the day's BindableLayout lists,
 * with every child bound to a TrainingItemDTO. LoadDataTemplate lays out a seven-column grid of
 * label, duration, speed and heart-rate cells with thin separators, and switches to a rest layout
 * when IsRest is true. Styles and converters come from FindResource, which searches parentValues
 * in order before application resources, so parentValues must be assigned before LoadDataTemplate
 * runs.
 */
using Lannetra.Core.Models.Dto;
using Xamarin.Forms;

namespace Lannetra.UI.Views.Modules.TrainingPlan
{
    public partial class TrainingPlanView : ContentPage
    {
        private sealed partial class TrainingItemTemplate
        {
            /// <summary>
            /// Elements searched for resources, first to last, where the first one holding the key
            /// wins; a foreach over a null array throws, so this must be set before any lookup.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// A row of the day's training items, for the BindableLayout lists (a View, not a cell).
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    Margin = new Thickness(15, 0, 15, 0),
                    HeightRequest = 50,
                    VerticalOptions = LayoutOptions.Center
                };
                // Columns 1, 3 and 5 are one-unit separator tracks, column 2 is fixed at 60 for
                // the duration, and columns 0, 4 and 6 split what is left 1.4 : 1 : 1, so with 340
                // units left the label gets 140 and speed and heart rate 100 each.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.4, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var restBackground = new BoxView { CornerRadius = 5 };
                // Spanning all seven columns and being added first puts this box behind the whole
                // row, so every later child draws over it.
                Grid.SetColumnSpan(restBackground, 7);
                restBackground.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.LightGray, Color.Gray);
                restBackground.SetBinding(VisualElement.IsVisibleProperty, nameof(TrainingItemDTO.IsRest));
                restBackground.Triggers.Add(new DataTrigger(typeof(BoxView))
                {
                    Binding = new Binding(nameof(TrainingItemDTO.IsRest)),
                    Value = true,
                    Setters =
                    {
                        new Setter
                        {
                            // The setter's colour is computed once, when the row is built, from
                            // the theme in effect then; a dark theme gives Gray, any other theme
                            // or a null Application.Current gives LightGray.
                            Property = VisualElement.BackgroundColorProperty,
                            Value = Application.Current?.RequestedTheme == OSAppTheme.Dark ? Color.Gray : Color.LightGray
                        }
                    }
                });
                grid.Children.Add(restBackground);

                var trainingLabel = new Label { BackgroundColor = Color.Transparent };
                Grid.SetColumn(trainingLabel, 0);
                trainingLabel.SetBinding(Label.TextProperty, nameof(TrainingItemDTO.TrainingLabel));
                grid.Children.Add(trainingLabel);

                var firstSeparator = new BoxView { Style = (Style)FindResource("separator") };
                Grid.SetColumn(firstSeparator, 1);
                grid.Children.Add(firstSeparator);

                var durationLabel = new Label { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
                Grid.SetColumn(durationLabel, 2);
                // A span of 1 is the normal layout; the trigger below widens it to 5 for rest
                // items so the duration covers columns 2 to 6, where the hidden separators and
                // speed and heart-rate labels would be.
                Grid.SetColumnSpan(durationLabel, 1);
                durationLabel.SetBinding(Label.TextProperty, new Binding(nameof(TrainingItemDTO.Duration),
                    converter: (IValueConverter)FindResource("TimeStringFormatConverter")));
                durationLabel.Triggers.Add(new DataTrigger(typeof(Label))
                {
                    Binding = new Binding(nameof(TrainingItemDTO.IsRest)),
                    Value = true,
                    Setters =
                    {
                        new Setter
                        {
                            Property = Grid.ColumnSpanProperty,
                            Value = 5
                        }
                    }
                });
                grid.Children.Add(durationLabel);

                var secondSeparator = new BoxView { Style = (Style)FindResource("separator") };
                Grid.SetColumn(secondSeparator, 3);
                // This separator, the speed label and the heart-rate label all bind IsVisible to
                // IsRest through the same NotBoolConverter binding, so the three show and hide
                // together with the duration's span change.
                secondSeparator.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(TrainingItemDTO.IsRest),
                    converter: (IValueConverter)FindResource("NotBoolConverter")));
                grid.Children.Add(secondSeparator);

                var speedValue = new Span { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
                // The path is a plain string rather than nameof, and F1 keeps one decimal, so a
                // SpeedMax of 12.345 reads "12.3 km/h" with the second, static span.
                speedValue.SetBinding(Span.TextProperty, new Binding("SpeedMax", stringFormat: "{0:F1}"));
                var speedText = new FormattedString();
                speedText.Spans.Add(speedValue);
                speedText.Spans.Add(new Span { Text = " km/h" });
                var speedLabel = new Label { FormattedText = speedText };
                Grid.SetColumn(speedLabel, 4);
                speedLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(TrainingItemDTO.IsRest),
                    converter: (IValueConverter)FindResource("NotBoolConverter")));
                grid.Children.Add(speedLabel);

                var thirdSeparator = new BoxView { Style = (Style)FindResource("separator") };
                Grid.SetColumn(thirdSeparator, 5);
                thirdSeparator.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(TrainingItemDTO.IsRest),
                    converter: (IValueConverter)FindResource("NotBoolConverter")));
                grid.Children.Add(thirdSeparator);

                var heartrateValue = new Span { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
                // The "0" custom format rounds to a whole number, so a HeartrateMax of 142.6 shows
                // as "143 bpm".
                heartrateValue.SetBinding(Span.TextProperty, new Binding("HeartrateMax", stringFormat: "{0:0}"));
                var heartrateText = new FormattedString();
                heartrateText.Spans.Add(heartrateValue);
                heartrateText.Spans.Add(new Span { Text = " bpm" });
                var heartrateLabel = new Label { FormattedText = heartrateText };
                Grid.SetColumn(heartrateLabel, 6);
                heartrateLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(TrainingItemDTO.IsRest),
                    converter: (IValueConverter)FindResource("NotBoolConverter")));
                grid.Children.Add(heartrateLabel);

                return grid;
            }

            private object FindResource(string key)
            {
                // Entries that are not VisualElements, or whose Resources is null, are skipped
                // rather than failing the lookup.
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }

                // Fallback when no parent holds the key; the ResourceDictionary indexer throws
                // KeyNotFoundException if the application resources lack it too.
                return Application.Current.Resources[key];
            }
        }
    }
}
