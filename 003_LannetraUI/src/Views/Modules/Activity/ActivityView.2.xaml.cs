/*
 * Builds, in code, one row of a list of training intervals: a seven-column grid inside a ViewCell
 * showing the interval's label, duration, maximum speed and maximum heart rate, with thin
 * separator boxes between them. Each row reads its own item's properties (IsRest, TrainingLabel,
 * Duration, SpeedMax, HeartrateMax) through ordinary bindings. It also reads
 * ActivityService.ActivityType through root.viewModel, which is the same for every row and
 * switches the grid to another column layout when it equals "2". On rest rows a background box is
 * tinted, the duration widens over the speed and heart-rate cells, and those cells and their
 * separators are bound to hide. root must be set before LoadDataTemplate runs, because the styles
 * and the activity-type bindings are read through it.
 */
using System;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Models.SessionActivity;
using Lannetra.Core.ViewModels.Modules.Activity;
using Lannetra.UI.Converters;
using FFImageLoading.Svg.Forms;
using Lannetra.Core.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.Activity;

public partial class ActivityView
{
    private sealed class TrainingItemTemplateLoader
    {
        internal object[] parentValues;
        internal ActivityView root;

        /// <summary>
        /// Each call builds a new, separate set of views, so no view is shared between rows.
        /// </summary>
        internal object LoadDataTemplate()
        {
            // In the default layout the four star columns at indices 0, 2, 4 and 6 hold content,
            // and the 1-unit columns 1, 3 and 5 hold the separators.
            var grid = new Grid
            {
                ColumnDefinitions = {
                    new ColumnDefinition() { Width = GridLength.Star },
                    new ColumnDefinition() { Width = 1 },
                    new ColumnDefinition() { Width = GridLength.Star },
                    new ColumnDefinition() { Width = 1 },
                    new ColumnDefinition() { Width = GridLength.Star },
                    new ColumnDefinition() { Width = 1 },
                    new ColumnDefinition() { Width = GridLength.Star }
                },
                ColumnSpacing = 8,
                HeightRequest = 50,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(15,0,15,0),
                Triggers =
                {
                    new DataTrigger(typeof(Grid))
                    {
                        // This path is resolved against root.viewModel rather than the row's item,
                        // so every row switches layout together.
                        Binding = new Binding("BindingContext.ActivityService.ActivityType", source: root.viewModel),
                        Value="2",
                        Setters =
                        {
                            new Setter()
                            {
                                // In this layout columns 3 and 4 get zero width, which collapses
                                // separator2 and the speed cell. The 13-unit columns 1 and 5 keep
                                // the remaining separators. Spacing drops to 0 so the collapsed
                                // columns leave no gaps; at 8 units, the six gaps would add 48
                                // units.
                                Property = Grid.ColumnDefinitionsProperty,
                                Value = new ColumnDefinitionCollection
                                {
                                    new ColumnDefinition() { Width = new GridLength(2.5, GridUnitType.Star) },
                                    new ColumnDefinition() { Width = 13 },
                                    new ColumnDefinition() { Width = GridLength.Star },
                                    new ColumnDefinition() { Width = 0 },
                                    new ColumnDefinition() { Width = 0 },
                                    new ColumnDefinition() { Width = 13 },
                                    new ColumnDefinition() { Width = GridLength.Star }
                                }
                            },
                            new Setter()
                            {
                                Property = Grid.ColumnSpacingProperty,
                                Value = 0d
                            }
                        }
                    }
                }
            };

            // This background box stays transparent unless the item is a rest interval.
            var doesIntervalActivityExits = new BoxView
            {
                BackgroundColor = Color.Transparent,
                CornerRadius = new CornerRadius(5),
                Triggers =
                {
                    new DataTrigger(typeof(BoxView))
                    {
                        Binding = new Binding("IsRest"),
                        Value = "True",
                        Setters =
                        {
                            new Setter()
                            {
                                // The theme is read once, when the row is built, so a theme change
                                // afterwards does not recolour rows that already exist.
                                Property = BoxView.BackgroundColorProperty,
                                Value = Application.Current.RequestedTheme == OSAppTheme.Dark ? Color.Gray : Color.LightGray
                            }
                        }
                    }
                }
            };
            // Spanning all seven columns lets the tint cover the whole row, whichever column
            // layout is active.
            Grid.SetColumnSpan(doesIntervalActivityExits, 7);

            var trainingNumber = new Label
            {
                BackgroundColor = Color.Transparent,
                Style = (Style)root.FindStaticResource("CenteredLabel"),
                
            };
            Grid.SetColumn(trainingNumber, 0);
            // This path has no source, so it resolves against the row's own item.
            trainingNumber.SetBinding(Label.TextProperty,"TrainingLabel");
            
            var separator = new BoxView()
            {
                Style = (Style)root.FindStaticResource("separator"),
                Triggers =
                {
                    new DataTrigger(typeof(BoxView))
                    {
                        Binding = new Binding("BindingContext.ActivityService.ActivityType", source: root.viewModel),
                        Value = "2",
                        Setters =
                        {
                            new Setter
                            {
                                // In the activity-type-2 layout a horizontal margin of 6 on each
                                // side of the 13-unit column leaves a 1-unit line, the same width
                                // as in the default layout. The vertical margin of 10 shortens the
                                // line.
                                Property = View.MarginProperty,
                                Value = new Thickness(6, 10)
                            }
                        }
                    } 
                }
            };
            Grid.SetColumn(separator, 1);
            
            var duration = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Style = (Style)root.FindStaticResource("CenteredLabel"),
                Triggers =
                {
                    new DataTrigger(typeof(Label))
                    {
                        Binding = new Binding("IsRest"),
                        Value="True",
                        Setters =
                        {
                            new Setter()
                            {
                                // On rest rows the duration spans columns 2 to 6, taking the space
                                // of the speed and heart-rate cells.
                                Property = Grid.ColumnSpanProperty,
                                Value = 5
                            }
                        }
                    }
                }
            };
            Grid.SetColumn(duration, 2);
            // The explicit span of 1 is the non-rest value; while IsRest is true the trigger's
            // setter overrides it.
            Grid.SetColumnSpan(duration, 1);
            // The escaped colon formats minutes and seconds only. For example, 90 seconds shows as
            // "01:30", and any hours are not shown.
            duration.SetBinding(Label.TextProperty, new Binding("Duration", stringFormat: "{0:mm\\:ss}"));
            
            var separator2 = new BoxView()
            {
                Style = (Style)root.FindStaticResource("separator"),
            };
            Grid.SetColumn(separator2, 3);
            // The same IsRest binding through NotBoolValueConverter drives the speed cell, the
            // heart-rate cell and their separators, so they appear and disappear together.
            separator2.SetBinding(IsVisibleProperty, new Binding("IsRest", BindingMode.OneWay, new NotBoolValueConverter()));

            var speedMaxSpan = new Span
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Span))
            };
            // F1 keeps one decimal, so 23.46 shows as 23.5; the unit comes from the second, fixed
            // span.
            speedMaxSpan.SetBinding(Span.TextProperty, new Binding("SpeedMax", stringFormat: "{0:F1}"));

            var maxSpeed = new Label
            {
                Style = (Style)root.FindStaticResource("CenteredLabel"),
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        speedMaxSpan,
                        new Span
                        {
                            Text = " km/h"
                        },
                    }
                }
            };
            Grid.SetColumn(maxSpeed, 4);
            maxSpeed.SetBinding(IsVisibleProperty, new Binding("IsRest", BindingMode.OneWay, new NotBoolValueConverter()));

            var separator3 = new BoxView()
            {
                Style = (Style)root.FindStaticResource("separator"),
                Triggers =
                {
                    new DataTrigger(typeof(BoxView))
                    {
                        // Same 13-unit column and 6-unit margin as the first separator, giving a
                        // 1-unit line in the activity-type-2 layout.
                        Binding = new Binding("BindingContext.ActivityService.ActivityType", source: root.viewModel),
                        Value = "2",
                        Setters =
                        {
                            new Setter()
                            {
                                Property = BoxView.MarginProperty,
                                Value = new Thickness(6, 10)
                            }
                        }
                    }
                }
            };
            Grid.SetColumn(separator3, 5);
            separator3.SetBinding(IsVisibleProperty, new Binding("IsRest", BindingMode.OneWay, new NotBoolValueConverter()));

            var heartrateMaxSpan = new Span
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Span))
            };
            // The "0" format rounds to a whole number, so 142.6 shows as 143.
            heartrateMaxSpan.SetBinding(Span.TextProperty, new Binding("HeartrateMax", stringFormat: "{0:0}"));

            var heartrateMax = new Label
            {
                Style = (Style)root.FindStaticResource("CenteredLabel"),
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        heartrateMaxSpan,
                        new Span
                        {
                            Text = " bpm"
                        },
                    }
                }
            };
            Grid.SetColumn(heartrateMax, 6);
            heartrateMax.SetBinding(IsVisibleProperty, new Binding("IsRest", BindingMode.OneWay, new NotBoolValueConverter()));

            // Children added later draw on top, so adding the background box first keeps it behind
            // the labels and separators.
            grid.Children.Add(doesIntervalActivityExits);
            grid.Children.Add(trainingNumber);
            grid.Children.Add(separator);
            grid.Children.Add(duration);
            grid.Children.Add(separator2);
            grid.Children.Add(maxSpeed);
            grid.Children.Add(separator3);
            grid.Children.Add(heartrateMax);
            
            // The grid is wrapped in a ViewCell, the cell type used for list rows, instead of
            // being returned directly.
            return new ViewCell { View = grid };
        }
    }
}
