/*
 * Builds the training plan page in code: a swipeable carousel of daily trainings with its page
 * indicator, three item lists, a five-column week selector row, and a lock overlay, all wired
 * through bindings to named properties and commands. BuildLayout creates and assembles every
 * element and ends by assigning the page Content. CreateWeekCell produces each tappable week
 * label. The indicator and week grid are kept in fields so other parts of the class can reach them
 * after layout.
 */
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.TrainingPlan
{
    public partial class TrainingPlanView : ContentPage
    {
        private IndicatorView indicatorView;
        private Grid weekGrid;
        private SvgCachedImage unlock_subscription;

        private void BuildLayout()
        {
            viewModel = this;

            indicatorView = new IndicatorView
            {
                HorizontalOptions = LayoutOptions.Center
            };

            var dailyTrainings = new CarouselView
            {
                IndicatorView = indicatorView
            };
            dailyTrainings.SetBinding(ItemsView.ItemsSourceProperty, "DailyTrainingsToDisplay");
            dailyTrainings.SetBinding(CarouselView.PositionProperty, "DailyTrainingPosition", BindingMode.TwoWay);
            // The carousel and this page are passed to the template through parentValues. The
            // TwoWay position binding means swiping updates DailyTrainingPosition, and changing
            // that property scrolls the carousel.
            dailyTrainings.ItemTemplate = new DataTemplate(new o { parentValues = new object[] { dailyTrainings, this } }.LoadDataTemplate);

            // One template instance is shared by all three lists below. Its LoadDataTemplate runs
            // each time an item view is created.
            var trainingItemTemplate = new DataTemplate(new TrainingItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate);

            var firstItems = new StackLayout();
            firstItems.SetBinding(BindableLayout.ItemsSourceProperty, "DailyTrainingsItemsToDisplay");
            BindableLayout.SetItemTemplate(firstItems, trainingItemTemplate);

            var secondItems = new StackLayout();
            secondItems.SetBinding(BindableLayout.ItemsSourceProperty, "DailyTrainingsItemsToDisplay");
            BindableLayout.SetItemTemplate(secondItems, trainingItemTemplate);

            var thirdItems = new StackLayout();
            thirdItems.SetBinding(BindableLayout.ItemsSourceProperty, "DailyTrainingsItemsToDisplay");
            BindableLayout.SetItemTemplate(thirdItems, trainingItemTemplate);

            weekGrid = new Grid();
            // Columns run week 1, week 2, start button, week 3, week 4. So the week index and the
            // column differ after the button: week 3 has index 2 but sits in column 3.
            weekGrid.Children.Add(CreateWeekCell("Week1TappedCmd", 0), 0, 0);
            weekGrid.Children.Add(CreateWeekCell("Week2TappedCmd", 1), 1, 0);

            var startTraining = new Button();
            startTraining.SetBinding(Button.CommandProperty, "StartTrainingCmd");
            weekGrid.Children.Add(startTraining, 2, 0);

            weekGrid.Children.Add(CreateWeekCell("Week3TappedCmd", 2), 3, 0);
            weekGrid.Children.Add(CreateWeekCell("Week4TappedCmd", 3), 4, 0);

            // The gradiantOrangeRed key must exist in the application resources, or this indexer
            // lookup throws.
            var lockScreen = new StackLayout { Background = (Brush)Application.Current.Resources["gradiantOrangeRed"] };
            lockScreen.SetBinding(IsVisibleProperty, "HasLockScreen");

            var lockDescription = new Label();
            lockDescription.SetBinding(Label.TextProperty, "LockScreenDescription", BindingMode.TwoWay);
            lockScreen.Children.Add(lockDescription);

            unlock_subscription = new SvgCachedImage
            {
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://Lannetra.UI.Assets.Icons.lock.svg")
            };
            lockScreen.Children.Add(unlock_subscription);

            var lockButtonText = new Label();
            lockButtonText.SetBinding(Label.TextProperty, "LockScreenButtonText", BindingMode.TwoWay);

            var lockButton = new Frame { Content = lockButtonText };
            var chooseSubscription = new TapGestureRecognizer();
            chooseSubscription.SetBinding(TapGestureRecognizer.CommandProperty, "ChooseSubscriptionCmd");
            lockButton.GestureRecognizers.Add(chooseSubscription);
            lockScreen.Children.Add(lockButton);

            var page = new StackLayout();
            page.Children.Add(dailyTrainings);
            page.Children.Add(indicatorView);
            page.Children.Add(firstItems);
            page.Children.Add(secondItems);
            page.Children.Add(thirdItems);
            page.Children.Add(weekGrid);

            // Both children go into cell 0,0 of this grid, so they overlap. The lock screen is
            // added last, so it is drawn over the page whenever HasLockScreen makes it visible.
            var root = new Grid();
            root.Children.Add(page);
            root.Children.Add(lockScreen);

            Content = root;
        }

        private static View CreateWeekCell(string commandPath, int weekIndex)
        {
            var weekLabel = new Label();
            // The index is built into an indexer path. For example, weekIndex 2 gives the path
            // "WeekItems[2]".
            weekLabel.SetBinding(Label.TextProperty, "WeekItems[" + weekIndex + "]", BindingMode.TwoWay);

            var cell = new Frame { Content = weekLabel };
            var tapped = new TapGestureRecognizer();
            tapped.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            cell.GestureRecognizers.Add(tapped);
            return cell;
        }
    }
}
