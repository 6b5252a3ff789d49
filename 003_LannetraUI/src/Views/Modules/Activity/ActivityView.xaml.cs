/*
 * Builds the activity screen in code and keeps it bound to the view model. It builds the styles,
 * the named elements and the bindings for the timer, current-exercise statistics, parameter cards,
 * training items, laps and start/pause/resume/stop controls. The page can be rebuilt later around
 * the same binding context. List rows are not built here: template loader objects create them per
 * item, and each loader holds the page as `root` to resolve styles and colors through
 * FindStaticResource, which checks page resources before application resources.
 */
using System.Collections.Generic;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Lannetra.Core.Resources;
using Lannetra.Core.ViewModels.Base;
using Lannetra.Core.ViewModels.Modules.Activity;
using Lannetra.UI.Converters;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Lannetra.UI.Views.Modules.Activity
{
    public partial class ActivityView : ContentPage
    {
        /// <summary>
        /// Set to the page itself by InitializeComponent. Like the four element fields below, it is
        /// reassigned on each rebuild.
        /// </summary>
        private ActivityView viewModel;
        private Grid GridEl;
        private SvgCachedImage gps_signal;
        private CollectionView lapsList;
        private SvgCachedImage lock_image;

        public ActivityView()
        {
            InitializeComponent();
            // The last argument limits senders to the object that is the BindingContext at
            // construction time. A later change of BindingContext does not change which sender is
            // listened to.
            MessagingCenter.Subscribe<ActivityViewModel>(this, "ResetView", sender => ResetView(), BindingContext as ActivityViewModel);
        }

        /// <summary>
        /// After a race warm-up the view model is back in its pre-start state; the page is built
        /// again around the same view model, so the race starts on a fresh screen.
        /// </summary>
        private void ResetView()
        {
            // The order toolbar item is added again by InitializeComponent, so it would appear
            // twice without this clear.
            ToolbarItems.Clear();
            // Removing the old scope makes InitializeComponent start a new NameScope; registering
            // the same names twice in one scope would fail.
            ClearValue(NameScope.NameScopeProperty);
            InitializeComponent();
        }

        /// <summary>
        /// Order matters here: Resources is assigned before any FindStaticResource call, and
        /// "CenteredLabel" is added before the style based on it. Keys such as "orange", "red" and
        /// "NotBoolConverter" are not added here, so they must come from application resources.
        /// Setting Content last swaps the whole tree on a rebuild.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            var grid = new Grid();
            var gpsSignal = new SvgCachedImage();
            var lapsCollection = new CollectionView();
            var lockImage = new SvgCachedImage();

            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("viewModel", this);
            if (StyleId == null)
                StyleId = "viewModel";
            nameScope.RegisterName("GridEl", grid);
            if (grid.StyleId == null)
                grid.StyleId = "GridEl";
            nameScope.RegisterName("gps_signal", gpsSignal);
            if (gpsSignal.StyleId == null)
                gpsSignal.StyleId = "gps_signal";
            nameScope.RegisterName("lapsList", lapsCollection);
            if (lapsCollection.StyleId == null)
                lapsCollection.StyleId = "lapsList";
            nameScope.RegisterName("lock_image", lockImage);
            if (lockImage.StyleId == null)
                lockImage.StyleId = "lock_image";

            viewModel = this;
            GridEl = grid;
            gps_signal = gpsSignal;
            lapsList = lapsCollection;
            lock_image = lockImage;

            Resources = resources;

            // Resources
            var centeredLabel = new Style(typeof(Label));
            centeredLabel.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            centeredLabel.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            resources.Add("CenteredLabel", centeredLabel);

            var trainingItemLabel = new Style(typeof(Label));
            trainingItemLabel.BasedOn = (Style)FindStaticResource("CenteredLabel");
            trainingItemLabel.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            trainingItemLabel.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) });
            resources.Add("TrainingItemLabel", trainingItemLabel);

            var separatorGradient = new LinearGradientBrush
            {
                StartPoint = new Point(1, 1),
                EndPoint = new Point(0, 0)
            };
            separatorGradient.GradientStops.Add(new GradientStop { Offset = 0f, Color = (Color)FindStaticResource("orange") });
            separatorGradient.GradientStops.Add(new GradientStop { Offset = 1f, Color = (Color)FindStaticResource("red") });
            resources.Add("separatorGradient", separatorGradient);

            var separator = new Style(typeof(BoxView));
            separator.Setters.Add(new Setter { Property = VisualElement.BackgroundProperty, Value = FindStaticResource("separatorGradient") });
            separator.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 10, 0, 10) });
            resources.Add("separator", separator);

            var lap = new Style(typeof(Label));
            lap.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            lap.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Large, typeof(Label)) });
            lap.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            resources.Add("lap", lap);

            resources.Add("IsNullConverter", new IsNullOrEmptyConverter());
            resources.Add("IsNotNullConverter", new IsNotNullOrEmptyConverter());
            resources.Add("LockImageConverter", new LockImageConverter());
            resources.Add("IndexCollectionConverter", new CollectionViewIndexConverter());

            // Page
            SetBinding(Page.TitleProperty, new Binding("ActivityService.ActivityTitle"));
            SetValue(ViewModelLocator.AutoWireViewModelProperty, true);
            Resources = resources;

            var orderToolbarItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Secondary,
                Priority = 1,
                Text = Strings.session_dataOrder
            };
            orderToolbarItem.SetBinding(MenuItem.CommandProperty, new Binding("OpenOrderableParamsCmd"));
            ToolbarItems.Add(orderToolbarItem);

            // Grid
            grid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading", converter: (IValueConverter)FindStaticResource("NotBoolConverter")));
            grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("0.5*") });
            grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });

            gpsSignal.Margin = new Thickness(15);
            gpsSignal.HeightRequest = 24;
            gpsSignal.HorizontalOptions = LayoutOptions.Start;
            gpsSignal.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsOutside"));
            gpsSignal.SetValue(CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://Lannetra.UI.Assets.Icons.gps_signal.svg"));
            gpsSignal.VerticalOptions = LayoutOptions.Start;
            gpsSignal.WidthRequest = 24;
            grid.Children.Add(gpsSignal);

            var timerLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 96,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            timerLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsOutside", converter: (IValueConverter)FindStaticResource("NotBoolConverter")));
            timerLabel.SetBinding(Label.TextProperty, new Binding("CurrentTimerDuration", stringFormat: "{0:h\\:mm\\:ss}"));
            timerLabel.VerticalOptions = LayoutOptions.Center;
            grid.Children.Add(timerLabel);

            var bottomLayout = new StackLayout();
            Grid.SetRow(bottomLayout, 1);

            // Current exercise statistics
            var currentStatsLayout = new StackLayout();
            currentStatsLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsOutside"));
            currentStatsLayout.Orientation = StackOrientation.Horizontal;
            currentStatsLayout.VerticalOptions = LayoutOptions.End;

            var distanceLayout = new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand };
            var distanceValueLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Style = (Style)FindStaticResource("CenteredLabel")
            };
            distanceValueLabel.SetBinding(Label.TextProperty, new Binding("ActivityService.CurrentExerciceDistance", stringFormat: "{0:F2}"));
            distanceLayout.Children.Add(distanceValueLabel);
            var distanceCaptionLabel = new Label { Style = (Style)FindStaticResource("CenteredLabel") };
            distanceCaptionLabel.Text = Strings.session_distanceEx;
            distanceLayout.Children.Add(distanceCaptionLabel);
            currentStatsLayout.Children.Add(distanceLayout);

            var durationLayout = new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand };
            var durationValueLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Style = (Style)FindStaticResource("CenteredLabel")
            };
            durationValueLabel.SetBinding(Label.TextProperty, new Binding("CurrentTimerDuration", stringFormat: "{0:mm\\:ss}"));
            var longActivityTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsLongActivity"),
                Value = "True"
            };
            longActivityTrigger.Setters.Add(new Setter
            {
                Property = Label.TextProperty,
                Value = new Binding("CurrentTimerDuration", stringFormat: "{0:h\\:mm\\:ss}")
            });
            durationValueLabel.Triggers.Add(longActivityTrigger);
            durationLayout.Children.Add(durationValueLabel);
            var durationCaptionLabel = new Label { Style = (Style)FindStaticResource("CenteredLabel") };
            durationCaptionLabel.Text = Strings.session_durationEx;
            durationLayout.Children.Add(durationCaptionLabel);
            currentStatsLayout.Children.Add(durationLayout);

            var avgSpeedLayout = new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand };
            var avgSpeedValueLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Style = (Style)FindStaticResource("CenteredLabel")
            };
            avgSpeedValueLabel.SetBinding(Label.TextProperty, new Binding("ActivityService.CurrentExerciceAvgSpeed", stringFormat: "{0:F1}"));
            avgSpeedLayout.Children.Add(avgSpeedValueLabel);
            var avgSpeedCaptionLabel = new Label { Style = (Style)FindStaticResource("CenteredLabel") };
            avgSpeedCaptionLabel.Text = Strings.session_avgSpeedEx;
            avgSpeedLayout.Children.Add(avgSpeedCaptionLabel);
            currentStatsLayout.Children.Add(avgSpeedLayout);

            bottomLayout.Children.Add(currentStatsLayout);

            // Activity parameters
            var activityParamsList = new CollectionView { HeightRequest = 90 };
            activityParamsList.SetBinding(ItemsView.ItemsSourceProperty, new Binding("ActivityService.ActivityParams"));
            activityParamsList.MinimumHeightRequest = 90;
            var activityParamsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal) { ItemSpacing = 0 };
            activityParamsList.ItemsLayout = activityParamsLayout;
            var activityParamsTemplate = new DataTemplate();
            ((IDataTemplate)activityParamsTemplate).LoadTemplate = new ActivityParamTemplateLoader
            {
                parentValues = new object[] { activityParamsTemplate, activityParamsList, bottomLayout, grid, this },
                root = this
            }.LoadDataTemplate;
            activityParamsList.ItemTemplate = activityParamsTemplate;
            bottomLayout.Children.Add(activityParamsList);

            // Training items
            var trainingItemsList = new ListView();
            trainingItemsList.SetBinding(VisualElement.IsVisibleProperty, new Binding("TrainingItems", converter: (IValueConverter)FindStaticResource("IsNotNullConverter")));
            trainingItemsList.SetBinding(ListView.ItemsSourceProperty, new Binding("TrainingItems"));
            trainingItemsList.RowHeight = 50;
            trainingItemsList.SelectionMode = ListViewSelectionMode.None;
            trainingItemsList.SeparatorVisibility = SeparatorVisibility.None;
            trainingItemsList.VerticalOptions = LayoutOptions.FillAndExpand;
            var trainingItemTemplate = new DataTemplate();
            ((IDataTemplate)trainingItemTemplate).LoadTemplate = new TrainingItemTemplateLoader
            {
                parentValues = new object[] { trainingItemTemplate, trainingItemsList, bottomLayout, grid, this },
                root = this
            }.LoadDataTemplate;
            trainingItemsList.ItemTemplate = trainingItemTemplate;
            bottomLayout.Children.Add(trainingItemsList);

            // Laps
            var lapsLayout = new StackLayout();
            lapsLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("ActivityParams.IsFreeSession"));

            var newLapButton = new Button();
            newLapButton.SetBinding(Button.CommandProperty, new Binding("NewLapCmd"));
            newLapButton.HorizontalOptions = LayoutOptions.Center;
            newLapButton.Text = "Lap";
            newLapButton.Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(32, 16) : default(Thickness);
            lapsLayout.Children.Add(newLapButton);

            lapsCollection.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Laps"));
            var lapTemplate = new DataTemplate();
            ((IDataTemplate)lapTemplate).LoadTemplate = new LapTemplateLoader
            {
                parentValues = new object[] { lapTemplate, lapsCollection, lapsLayout, bottomLayout, grid, this },
                root = this
            }.LoadDataTemplate;
            lapsCollection.ItemTemplate = lapTemplate;
            lapsLayout.Children.Add(lapsCollection);
            bottomLayout.Children.Add(lapsLayout);

            // Start
            var startButton = new Button { Margin = new Thickness(15) };
            startButton.SetBinding(Button.CommandProperty, new Binding("StartActivityCmd"));
            startButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("ActivityService.IsStarted", converter: (IValueConverter)FindStaticResource("NotBoolConverter")));
            startButton.SetBinding(Button.TextProperty, new Binding("StartButtonText"));
            startButton.VerticalOptions = LayoutOptions.EndAndExpand;
            bottomLayout.Children.Add(startButton);

            // Running activity controls
            var controlsLayout = new StackLayout();
            controlsLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("ActivityService.IsStarted"));
            controlsLayout.Orientation = StackOrientation.Horizontal;
            controlsLayout.VerticalOptions = LayoutOptions.EndAndExpand;

            var pauseButton = new Button { Margin = new Thickness(15) };
            pauseButton.SetBinding(Button.CommandProperty, new Binding("PauseActivityCmd"));
            pauseButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            pauseButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("ActivityService.IsPaused", converter: (IValueConverter)FindStaticResource("NotBoolConverter")));
            pauseButton.Text = Strings.pause;
            controlsLayout.Children.Add(pauseButton);

            var resumeButton = new Button { Margin = new Thickness(15) };
            resumeButton.SetBinding(Button.CommandProperty, new Binding("ResumeActivityCmd"));
            resumeButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            resumeButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("ActivityService.IsPaused"));
            resumeButton.Text = Strings.resume;
            controlsLayout.Children.Add(resumeButton);

            lockImage.HeightRequest = 30;
            lockImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasLock"));
            lockImage.SetBinding(CachedImage.SourceProperty, new Binding("IsLocked", converter: (IValueConverter)FindStaticResource("LockImageConverter")));
            lockImage.WidthRequest = 30;
            var lockTapGesture = new TapGestureRecognizer();
            lockTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ToggleLockCmd"));
            lockImage.GestureRecognizers.Add(lockTapGesture);
            controlsLayout.Children.Add(lockImage);

            var stopButton = new Button { Margin = new Thickness(15) };
            stopButton.SetBinding(Button.CommandProperty, new Binding("StopActivityCmd"));
            stopButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            stopButton.Text = Strings.terminate;
            var raceWarmupTrigger = new DataTrigger(typeof(Button))
            {
                Binding = new Binding("IsRaceWarmup"),
                Value = "True"
            };
            raceWarmupTrigger.Setters.Add(new Setter { Property = Button.TextProperty, Value = Strings.skipHeating });
            stopButton.Triggers.Add(raceWarmupTrigger);
            controlsLayout.Children.Add(stopButton);

            bottomLayout.Children.Add(controlsLayout);
            grid.Children.Add(bottomLayout);

            Content = grid;
        }

        /// <summary>
        /// For "CenteredLabel" the page dictionary answers; for "red" the lookup falls through to
        /// Application.Current. A key found in neither throws instead of returning null.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }

        /// <summary>
        /// A card per activity parameter (ActivityParams: Name, Value).
        /// </summary>
        private sealed class ActivityParamTemplateLoader
        {
            internal object[] parentValues;
            /// <summary>
            /// The page whose resources the loader resolves against. A nested class can call the
            /// page's private FindStaticResource.
            /// </summary>
            internal ActivityView root;

            /// <summary>
            /// Runs once for every item view the collection creates. Each card has a bold value
            /// above a caption-size name, inside a white 125×80 frame with 5 units of padding
            /// around it.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var valueLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    Style = (Style)root.FindStaticResource("CenteredLabel"),
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.End
                };
                // A plain path, resolved against each card's item, not against the page's view
                // model.
                valueLabel.SetBinding(Label.TextProperty, "Value");

                var nameLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.End,
                    VerticalTextAlignment = TextAlignment.End
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");

                var frame = new Frame
                {
                    Padding = new Thickness(5),
                    BackgroundColor = Color.White,
                    HasShadow = true,
                    HeightRequest = 80,
                    WidthRequest = 125,
                    Content = new StackLayout { Children = { valueLabel, nameLabel } }
                };
                return new StackLayout { Padding = new Thickness(5), Children = { frame } };
            }
        }

        /// <summary>
        /// A lap row (LapDTO): number, duration, distance and pace. The lap number comes from the
        /// lap's place in the view model's Laps, read through the laps list.
        /// </summary>
        private sealed class LapTemplateLoader
        {
            internal object[] parentValues;
            internal ActivityView root;

            internal object LoadDataTemplate()
            {
                var lapStyle = (Style)root.FindStaticResource("lap");

                // The converter parameter is a Binding whose source is root.lapsList. That field
                // is read when the row is built, so after a rebuild it points at the new list.
                var numberSpan = new Span();
                numberSpan.SetBinding(Span.TextProperty, new Binding(".",
                    converter: (IValueConverter)root.FindStaticResource("IndexCollectionConverter"),
                    converterParameter: new Binding(".", source: root.lapsList)));
                var numberLabel = new Label
                {
                    Style = lapStyle,
                    TextColor = (Color)root.FindStaticResource("red"),
                    FormattedText = new FormattedString { Spans = { new Span { Text = "Lap " }, numberSpan } }
                };

                var durationLabel = new Label { Style = lapStyle };
                // The format keeps only minutes and seconds: 1 h 05 min 30 s shows as 05:30.
                durationLabel.SetBinding(Label.TextProperty, new Binding("TotalDuration", stringFormat: "{0:mm\\:ss}"));

                var distanceLabel = new Label { Style = lapStyle };
                // Two decimals, rounded: 3.456 shows as 3.46.
                distanceLabel.SetBinding(Label.TextProperty, new Binding("TotalDistance", stringFormat: "{0:F2}"));
                var distanceLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal,
                    Children = { distanceLabel, CreateUnitLabel("km") }
                };

                var paceLabel = new Label { Style = lapStyle };
                paceLabel.SetBinding(Label.TextProperty, new Binding("Pace", stringFormat: "{0:mm\\:ss}"));
                var paceLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal,
                    Children = { paceLabel, CreateUnitLabel("min/km") }
                };

                // The distance and pace columns get fixed widths of 100 and 110. The number and
                // duration columns split the remaining width equally.
                var grid = new Grid
                {
                    Margin = new Thickness(15, 0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = 100 },
                        new ColumnDefinition { Width = 110 }
                    }
                };
                grid.Children.Add(numberLabel, 0, 0);
                grid.Children.Add(durationLabel, 1, 0);
                grid.Children.Add(distanceLayout, 2, 0);
                grid.Children.Add(paceLayout, 3, 0);
                return new ContentView { Content = grid };
            }

            /// <summary>
            /// A caption-size label aligned to the bottom, so the unit sits low beside the large
            /// value.
            /// </summary>
            private static Label CreateUnitLabel(string unit)
            {
                return new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    Text = unit,
                    VerticalTextAlignment = TextAlignment.End
                };
            }
        }
    }
}
