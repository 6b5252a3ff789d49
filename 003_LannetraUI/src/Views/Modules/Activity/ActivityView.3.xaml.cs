using Lannetra.Core.Models.Dto;
using Lannetra.Core.Resources;
using Lannetra.Core.ViewModels.Modules.Activity;
using Lannetra.UI.Converters;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.Activity
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityView : ContentPage
    {
    }
}
