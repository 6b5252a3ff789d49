/*
 * Builds a three-tab recap page whose tabs share the page's view model, then listens to that
 * model's property changes. When IsHistory is raised, the page sets whether the back button shows
 * and adds either a delete or a validate toolbar button bound to the model's commands.
 */
using Lannetra.Core.Resources;
using Lannetra.Core.ViewModels.Modules.Activity;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.Activity
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityRecapView : TabbedPage
    {
        /// <summary>
        /// Requires BindingContext to already be an ActivityRecapViewModel once InitializeComponent
        /// returns; otherwise the cast gives null, subscribing throws, and the child tabs receive a
        /// null context.
        /// </summary>
        public ActivityRecapView()
        {
            InitializeComponent();

            //Stats
            Children.Add(new ActivityRecapStatsView() { BindingContext = this.BindingContext });
            //Km
            Children.Add(new ActivityRecapKmView() { BindingContext = this.BindingContext });
            //Laps
            Children.Add(new ActivityRecapLapsView() { BindingContext = this.BindingContext });

            (BindingContext as ActivityRecapViewModel).PropertyChanged += ActivityRecapView_PropertyChanged;

            // Tab colours are set only on Android; other platforms keep their defaults.
            if (Device.RuntimePlatform == Device.Android)
            {
                SelectedTabColor = Color.White;
                UnselectedTabColor = Color.FromHex("#BFFFFFFF");
            }
        }

        private void ActivityRecapView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ActivityRecapViewModel.IsHistory):
                    InitHistoryDetail();
                    break;
            }
        }

        private void InitHistoryDetail()
        {
            // The back button is shown only when viewing a history entry.
            NavigationPage.SetHasBackButton(this, (BindingContext as ActivityRecapViewModel).IsHistory);

            if ((BindingContext as ActivityRecapViewModel).IsHistory)
            {
                ToolbarItems.Add(new ToolbarItem
                {
                    Text = Strings.history_delete,
                    IconImageSource = ImageSource.FromFile("outline_delete_white_24"),
                    Command = (BindingContext as ActivityRecapViewModel).DeleteHistoryCmd,
                });
            }
            else
            {
                ToolbarItems.Add(new ToolbarItem
                {
                    Text = Strings.validate,
                    Command = (BindingContext as ActivityRecapViewModel).ValidateRecapCmd,
                });
            }
        }
    }
}
