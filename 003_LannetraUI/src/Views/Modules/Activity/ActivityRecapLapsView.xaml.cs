/*
 * Shows the laps of the bound activity recap in lapCollectionView, and rebuilds the list each time
 * the view model reports a new ActivityService.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lannetra.Core.ViewModels.Modules.Activity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.Activity
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityRecapLapsView : ContentPage
    {
        public ActivityRecapLapsView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Binding alone does not fill the list; laps appear only after the view model raises a
            // change for ActivityService.
            if (BindingContext is ActivityRecapViewModel vm)
                vm.PropertyChanged += ActivityRecapKmView_PropertyChanged;
        }

        private void ActivityRecapKmView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActivityService")
            {
                InitLapsDataTable();
            }
        }

        private void InitLapsDataTable()
        {
            // Select is lazy, so the laps get their Id (the third gets 3) when the list is
            // enumerated; null Laps gives an empty list.
            lapCollectionView.ItemsSource = (((ActivityRecapViewModel)BindingContext).ActivityService.Laps?.Select((x, i) =>
            {
                x.Id = i + 1;
                return x;
            })) ?? new List<Core.Models.Dto.LapDTO>(); 
        }
    }
}
