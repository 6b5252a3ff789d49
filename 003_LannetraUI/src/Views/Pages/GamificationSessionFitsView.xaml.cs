/*
 * Shows the points earned in a gamified session: once bound to its view model, the page waits for
 * the model's StartAnimation event and then builds the points list row by row. For each entry in
 * the model's PointsDictionary, it adds a horizontal row with a label, the value and a fit icon,
 * fades the row in, plays a coin sound and pauses before the next row. The "Total" entry gets a
 * separator line above it and a bold label. A Continue button bound to the model's ContinueCmd is
 * added only after every row has been shown. Sounds come from embedded resources in the view
 * model's assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Lannetra.Core.ViewModels.Pages;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Strings = Lannetra.Core.Resources.Strings;

namespace Lannetra.UI.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GamificationSessionFitsView : ContentPage
    {
        public GamificationSessionFitsView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The handler is attached whenever the new binding context is this view model; other
            // context types are ignored.
            if (BindingContext is GamificationSessionFitsViewModel viewModel)
            {
                viewModel.StartAnimation += HandleAnimation;
            }
        }

        private Stream GetStreamFromFile(string filename)
        {
            var assembly = typeof(GamificationSessionFitsViewModel).GetTypeInfo().Assembly;
            // The resource name is the fixed prefix plus the file name, so "tadaa1.flac" looks up
            // "Lannetra.Core.Resources.Sounds.tadaa1.flac". GetManifestResourceStream returns null
            // when no resource has that name.
            var stream = assembly.GetManifestResourceStream("Lannetra.Core.Resources.Sounds." + filename);
            return stream;
        }


        /// <summary>
        /// The method is async void because it is an event handler; each awaited delay hands
        /// control back to the UI between rows.
        /// </summary>
        private async void HandleAnimation(object sender, EventArgs e)
        {
           
                // The fanfare gets its own player instance, so loading the coin sound into the
                // shared Current player below does not replace it.
                var third = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
                third.Load(GetStreamFromFile("tadaa1.flac"));
                third.Play();

                // The coin sound is loaded once here and replayed for every row.
                var player = CrossSimpleAudioPlayer.Current;
                player.Load(GetStreamFromFile("coinfall2.wav"));
                // Rows appear in the order the dictionary enumerates its entries.
                Dictionary<string, int> data = ((GamificationSessionFitsViewModel)BindingContext).PointsDictionary;
                foreach (var item in data)
                {
                    var fitName = new Label
                    {
                        Text = SetDetailFitViewText(item),
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Start,
                        FontSize = 24,
                        FontAttributes = item.Key == "Total" ? FontAttributes.Bold : FontAttributes.None
                    };

                    var fitValue = new Label
                    {
                        Text = item.Value.ToString(),
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.End,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        FontSize = 24,
                        FontAttributes = FontAttributes.Bold
                    };

                    var fitImage = new CachedImage
                    {
                        Source = ImageSource.FromResource("Lannetra.UI.Assets.Icons.fit.png"),
                        Aspect = Aspect.AspectFit,
                        VerticalOptions = LayoutOptions.Center
                    };
                    // The row starts fully transparent so that FadeTo can animate it into view.
                    var stack = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Opacity = 0,
                        Margin = new Thickness(15, 0)
                    };

                    // The separator line is added before the Total row, so it sits between the
                    // individual entries and the sum.
                    if (item.Key == "Total")
                    {
                        fitsDetails.Children.Add(new BoxView()
                        {
                            HeightRequest = 2,

                            BackgroundColor = Application.Current.RequestedTheme == OSAppTheme.Dark ? Color.White : Color.Black
                        });
                    }
                    stack.Children.Add(fitName);
                    stack.Children.Add(fitValue);
                    stack.Children.Add(fitImage);
                    fitsDetails.Children.Add(stack);

                    // The fade is not awaited, so the coin sound starts together with the
                    // animation.
                    stack.FadeTo(1);

                    CrossSimpleAudioPlayer.Current.Play();

                    // Each row adds 1.5 seconds, so four entries take about six seconds before the
                    // Continue button appears.
                    await Task.Delay(1500);
                }

                // Continue button.
                fitsDetails.Children.Add(new Button
                {
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    Text = Strings._continue,
                    Margin = new Thickness(15),
                    Command = ((GamificationSessionFitsViewModel)BindingContext).ContinueCmd
                });
            }

        /// <summary>
        /// Maps a points key to the text shown on its row. The three training keys share one
        /// string. KCAL and Step include the model's current Kcal or Steps value; Kcal is cast to
        /// int, so 312.8 shows as "312". Any key not listed, such as "Total", is shown as the raw
        /// key.
        /// </summary>
        private string SetDetailFitViewText(KeyValuePair<string, int> item)
        {
            switch (item.Key)
            {
                case "Running":
                    return Strings.feature_freerun;
                case "Cycling":
                    return Strings.typeOfRun_cycling;
                case "RunningTraining":
                    return Strings.training;
                case "CyclingTraining":
                    return Strings.training;
                case "EllipticalTraining":
                    return Strings.training;
                case "RunningTrainingFirstTest":
                    return Strings.firstEvaluation;
                case "RunningTrainingTest":
                    return Strings.evaluation;
                case "RunningRace":
                    return Strings.race;
                case "BetterMAS":
                    return Strings.betterMas;
                case "KCAL":
                    return ((int)((GamificationSessionFitsViewModel)BindingContext).Kcal) + " " + Strings.calories;
                case "AllWeekSessionDone":
                    return Strings.weekDone;
                case "Step":
                    return ((GamificationSessionFitsViewModel)BindingContext).Steps + " " + Strings.stepYesterday;
                case "Steps10K":
                    return Strings.bonus10kSteps;
                case "Steps20K":
                    return Strings.bonus20kSteps;
                case "Steps3500":
                    return Strings.bonus3500Steps;
                default:
                    return item.Key;
            }
        }
    }
}
