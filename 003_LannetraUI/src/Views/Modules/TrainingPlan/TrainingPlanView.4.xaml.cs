namespace Lannetra.UI.Views.Modules.TrainingPlan
{
    using Lannetra.Core.Base;
    using Lannetra.Core.Models.Dto;
    using Lannetra.Core.Services.Modules.Workouts;
    using Lannetra.Core.Services.Repositories;
    using Lannetra.Core.Services.Repositories.Facades;
    using Lannetra.Core.ViewModels.Modules.TrainingPlan;
    using Lannetra.UI.Extensions;
    using Lannetra.UI.Models;
    using Lannetra.UI.Views.Modules.Training;
    using Lannetra.UI.Views.Popups;


    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    using static Lannetra.Core.Services.Modules.Workouts.WorkoutManager;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrainingPlanView : ContentPage
    {
    }
}
