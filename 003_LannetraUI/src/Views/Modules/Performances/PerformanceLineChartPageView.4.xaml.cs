/*
 * Builds in code the view for one performance item: a framed card with a bound title, then a
 * detail grid or a summary grid, with a checkbox bound to IsSelected beside them. The detail grid
 * shows heart rate and speed for four test types, and its visibility goes through the converter
 * found under NotBoolConverter. The summary grid's visibility binds to IsSmallTest directly. Both
 * grids fill their labels through one helper that puts a bound, formatted value span before a
 * fixed unit span. Styles and the converter are looked up in the page's resources first, then the
 * application's.
 */
using Lannetra.Core.Resources;
using Lannetra.Core.ViewModels.Modules.Performances;
using System;
using System.Text; using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml; 
namespace Lannetra.UI.Views.Modules.Performances
{
    public partial class PerformanceLineChartPageView : ContentPage
    {
        /// <summary>
        /// Each call builds a fresh view tree, and every binding is a path resolved against the
        /// binding context given to the returned ContentView.
        /// </summary>
        private object LoadPerformanceItemTemplate()
        {
            var titleLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            Grid.SetRow(titleLabel, 0);
            Grid.SetColumn(titleLabel, 0);
            Grid.SetColumnSpan(titleLabel, 4);
            titleLabel.SetBinding(Label.TextProperty, "Title");

            // Four equal star columns hold the four test types, and the Auto fifth column gets no
            // child here. Row 0 gets no child either, row 1 holds type names, row 2 heart rates
            // and row 3 speeds.
            var detailsGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            // If the converter key is not found, the as-cast yields null and the binding passes
            // IsSmallTest through unconverted.
            detailsGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSmallTest", converter: GetResource("NotBoolConverter") as IValueConverter));

            detailsGrid.Children.Add(CreateTypeLabel(Strings.chart_soft_end), 0, 1);
            detailsGrid.Children.Add(CreateTypeLabel(Strings.chart_ext_end), 1, 1);
            detailsGrid.Children.Add(CreateTypeLabel(Strings.chart_fast_end), 2, 1);
            detailsGrid.Children.Add(CreateTypeLabel(Strings.chart_aero), 3, 1);

            // The "{0:0}" format prints a whole number, so a heart rate of 152.6 shows as "153
            // bpm".
            detailsGrid.Children.Add(CreateValueLabel("TestEnd1HR", "{0:0}", "bpm"), 0, 2);
            detailsGrid.Children.Add(CreateValueLabel("TestEnd2HR", "{0:0}", "bpm"), 1, 2);
            detailsGrid.Children.Add(CreateValueLabel("TestEnd3HR", "{0:0}", "bpm"), 2, 2);
            detailsGrid.Children.Add(CreateValueLabel("TestVmaHR", "{0:0}", "bpm"), 3, 2);

            // The "{0:f1}" format keeps one decimal, so 12.34 shows as "12.3 km/h".
            detailsGrid.Children.Add(CreateValueLabel("TestEnd1Speed", "{0:f1}", "km/h"), 0, 3);
            detailsGrid.Children.Add(CreateValueLabel("TestEnd2Speed", "{0:f1}", "km/h"), 1, 3);
            detailsGrid.Children.Add(CreateValueLabel("TestEnd3Speed", "{0:f1}", "km/h"), 2, 3);
            detailsGrid.Children.Add(CreateValueLabel("TestVmaSpeed", "{0:f1}", "km/h"), 3, 3);

            var summaryGrid = new Grid
            {
                Margin = new Thickness(0, 5, 0, 0),
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // With no converter, this grid is visible exactly when IsSmallTest is true.
            summaryGrid.SetBinding(VisualElement.IsVisibleProperty, "IsSmallTest");

            var speedLabel = CreateFormattedLabel("TestVmaSpeed", "{0:f1}", "km/h");
            speedLabel.HorizontalTextAlignment = TextAlignment.Center;
            summaryGrid.Children.Add(speedLabel, 0, 0);

            var heartRateLabel = CreateFormattedLabel("TestVmaHR", "{0:0}", "bpm");
            heartRateLabel.HorizontalTextAlignment = TextAlignment.Center;
            // When the bound TestVmaHR value matches "0", the trigger's setter sets the label's
            // Text to "-".
            var noHeartRateTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("TestVmaHR"),
                Value = "0"
            };
            noHeartRateTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = "-" });
            heartRateLabel.Triggers.Add(noHeartRateTrigger);
            summaryGrid.Children.Add(heartRateLabel, 1, 0);

            var contentStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };
            contentStack.Children.Add(titleLabel);
            contentStack.Children.Add(detailsGrid);
            contentStack.Children.Add(summaryGrid);

            var selectionCheckBox = new CheckBox
            {
                VerticalOptions = LayoutOptions.Center
            };
            selectionCheckBox.SetBinding(CheckBox.IsCheckedProperty, "IsSelected");

            var rowStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            // The content stack goes in first, so the checkbox sits at the right end of the row.
            rowStack.Children.Add(contentStack);
            rowStack.Children.Add(selectionCheckBox);

            var frame = new Frame
            {
                Margin = new Thickness(15, 5),
                Padding = new Thickness(10),
                Content = rowStack
            };

            return new ContentView { Content = frame };
        }

        /// <summary>
        /// Gives a fixed caption the dataTypeStyle style, or no style if the key is found in
        /// neither resource dictionary.
        /// </summary>
        private Label CreateTypeLabel(string text)
        {
            return new Label
            {
                Style = GetResource("dataTypeStyle") as Style,
                Text = text
            };
        }

        /// <summary>
        /// The same as a summary label, plus the dataValueStyle style used inside the detail grid.
        /// </summary>
        private Label CreateValueLabel(string path, string format, string unit)
        {
            var label = CreateFormattedLabel(path, format, unit);
            label.Style = GetResource("dataValueStyle") as Style;
            return label;
        }

        /// <summary>
        /// Static and resource-free: three spans make up the text, namely the bound value formatted
        /// with format, a literal space, and the unit. For example, 12.34 with "{0:f1}" and "km/h"
        /// reads "12.3 km/h".
        /// </summary>
        private static Label CreateFormattedLabel(string path, string format, string unit)
        {
            var valueSpan = new Span();
            valueSpan.SetBinding(Span.TextProperty, new Binding(path, stringFormat: format));

            var formattedText = new FormattedString();
            formattedText.Spans.Add(valueSpan);
            formattedText.Spans.Add(new Span { Text = " " });
            formattedText.Spans.Add(new Span { Text = unit });

            return new Label { FormattedText = formattedText };
        }

        /// <summary>
        /// Page resources are checked before application resources, so a page-level key overrides
        /// an application one of the same name. A null result makes the callers' as-casts give
        /// null.
        /// </summary>
        private object GetResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
