using Xamarin.Forms;

namespace Lannetra.UI.Customs
{
    /// <summary>
    /// An Entry with a floating Title and a Suffix shown after the text (e.g. "m"); the renderer
    /// draws both.
    /// </summary>
    public class LannetraEntry : Entry
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(LannetraEntry));

        public static readonly BindableProperty SuffixProperty =
            BindableProperty.Create(nameof(Suffix), typeof(string), typeof(LannetraEntry));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string Suffix
        {
            get => (string)GetValue(SuffixProperty);
            set => SetValue(SuffixProperty, value);
        }
    }
}
