/*
 * Builds the performance line chart page in code: shared styles, a chart bound to the view model's
 * tests, a two-item legend and a bound list of tests. The check box color switches with light or
 * dark theme through ProvideThemeBinding.
 */
using System;
using Lannetra.Core.Resources;
using Lannetra.Core.ViewModels.Modules.Performances;
using Lannetra.UI.Customs;
using Lannetra.UI.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.Performances
{
    public partial class PerformanceLineChartPageView : ContentPage
    {
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            resources.Add("speed70Percent", Color.Green);
            resources.Add("speed85Percent", Color.Orange);
            resources.Add("vma", Color.Red);

            var checkBoxColorSetter = new Setter { Property = CheckBox.ColorProperty };
            checkBoxColorSetter.Value = ProvideThemeBinding(checkBoxColorSetter, Color.Black, Color.White);
            var checkBoxStyle = new Style(typeof(CheckBox));
            checkBoxStyle.Setters.Add(checkBoxColorSetter);
            resources.Add(checkBoxStyle);

            var boxViewStyle = new Style(typeof(BoxView));
            boxViewStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center });
            boxViewStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 5d });
            boxViewStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 30d });
            resources.Add(boxViewStyle);

            var dataTypeStyle = new Style(typeof(Label));
            dataTypeStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            dataTypeStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            dataTypeStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            dataTypeStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Caption, typeof(Label)) });
            resources.Add("dataTypeStyle", dataTypeStyle);

            var dataValueStyle = new Style(typeof(Label));
            dataValueStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Micro, typeof(Label)) });
            dataValueStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            resources.Add("dataValueStyle", dataValueStyle);

            Resources = resources;

            Title = Strings.chart_pro;
            IconImageSource = (ImageSource)((IMarkupExtension)new ImageResourceExtension { Source = "Icons.line_chart.png" }).ProvideValue(null);
            BindingContext = new PerformanceLineChartPageViewModel();

            var rootGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(220) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            var chartGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.Fill
            };

            var speedUnitLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label))
            };
            Grid.SetRow(speedUnitLabel, 0);
            speedUnitLabel.SetBinding(VisualElement.IsVisibleProperty, "IsGraphVisible");
            speedUnitLabel.Text = "km/h";
            speedUnitLabel.SetAppThemeColor(Label.TextColorProperty, Color.DarkGray, Color.LightGray);
            if (Device.RuntimePlatform != Device.Android)
                speedUnitLabel.IsVisible = false;
            chartGrid.Children.Add(speedUnitLabel);

            var lineChart = new LineChart();
            Grid.SetRow(lineChart, 1);
            lineChart.SetBinding(LineChart.ActivitiesProperty, "LineChartTests");
            lineChart.HorizontalOptions = LayoutOptions.Fill;
            chartGrid.Children.Add(lineChart);

            var heartRateLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.End
            };
            Grid.SetRow(heartRateLabel, 2);
            heartRateLabel.SetBinding(VisualElement.IsVisibleProperty, "IsGraphVisible");
            heartRateLabel.Text = Strings.graph_heartrate;
            heartRateLabel.SetAppThemeColor(Label.TextColorProperty, Color.DarkGray, Color.LightGray);
            if (Device.RuntimePlatform != Device.Android)
                heartRateLabel.IsVisible = false;
            chartGrid.Children.Add(heartRateLabel);

            rootGrid.Children.Add(chartGrid);

            var legendGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            Grid.SetRow(legendGrid, 1);

            var heartRateLegend = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(heartRateLegend, 0);
            heartRateLegend.Children.Add(new BoxView
            {
                BackgroundColor = Color.Orange,
                CornerRadius = new CornerRadius(8),
                HeightRequest = 16,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 16
            });
            heartRateLegend.Children.Add(new BoxView
            {
                Margin = new Thickness(-2, 0, 0, 0),
                BackgroundColor = Color.Orange,
                HeightRequest = 6,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 24
            });
            heartRateLegend.Children.Add(new Label
            {
                Margin = new Thickness(8, 0, 0, 0),
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Text = Strings.feedback_hrEvaluation,
                VerticalTextAlignment = TextAlignment.Center
            });
            legendGrid.Children.Add(heartRateLegend);

            var firstEvaluationLegend = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(firstEvaluationLegend, 1);
            firstEvaluationLegend.Children.Add(new BoxView
            {
                BackgroundColor = Color.Red,
                CornerRadius = new CornerRadius(8),
                HeightRequest = 16,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 16
            });
            firstEvaluationLegend.Children.Add(new Label
            {
                Margin = new Thickness(8, 0, 0, 0),
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Text = Strings.feedback_firstEvaluation,
                VerticalTextAlignment = TextAlignment.Center
            });
            legendGrid.Children.Add(firstEvaluationLegend);

            rootGrid.Children.Add(legendGrid);

            var performanceTestsView = new CollectionView();
            Grid.SetRow(performanceTestsView, 2);
            performanceTestsView.SetBinding(ItemsView.ItemsSourceProperty, "DisplayPerformanceTests");
            performanceTestsView.ItemTemplate = new DataTemplate(LoadPerformanceItemTemplate);
            rootGrid.Children.Add(performanceTestsView);

            Content = rootGrid;
        }

        private static BindingBase ProvideThemeBinding(Setter setter, Color light, Color dark)
        {
            var themeBinding = new AppThemeBindingExtension { Light = light, Dark = dark };
            // Runs the theme markup extension against a SetterTarget, so it yields a binding aimed
            // at the setter's property.
            return ((IMarkupExtension<BindingBase>)themeBinding).ProvideValue(new SetterTarget(setter));
        }

        private sealed class SetterTarget : IServiceProvider, IProvideValueTarget
        {
            private readonly Setter _setter;

            public SetterTarget(Setter setter)
            {
                _setter = setter;
            }

            public object TargetObject => _setter;

            public object TargetProperty => _setter.Property;

            public object GetService(Type serviceType)
            {
                // Only IProvideValueTarget is offered; any other service request gets null.
                return serviceType == typeof(IProvideValueTarget) ? this : null;
            }
        }
    }
}
