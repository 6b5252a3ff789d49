using Xamarin.Forms;

namespace Lannetra.UI.Customs
{
    /// <summary>
    /// A DatePicker with a Title the renderer shows as its hint.
    /// </summary>
    public class LannetraDatePicker : DatePicker
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(LannetraDatePicker));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }
    }
}
