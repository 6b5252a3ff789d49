// Stand-in for Xamarin.CommunityToolkit.UI.Views.AvatarView: a Size x Size view of colour Color that
// shows Source when it has one, else Text (the initials) in TextColor.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public class AvatarView : ContentView
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(AvatarView), propertyChanged: OnSourceChanged);

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(AvatarView));

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(AvatarView), Color.Default);

        /// <summary>
        /// Left at its default, Color gives no background here, whereas the Toolkit's AvatarView
        /// picks a colour from its colour theme.
        /// </summary>
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(AvatarView), Color.Default);

        public static readonly BindableProperty SizeProperty =
            BindableProperty.Create(nameof(Size), typeof(double), typeof(AvatarView), 40.0);

        private readonly Image _image = new Image { Aspect = Aspect.AspectFill, IsVisible = false };
        private readonly Label _label = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };

        public AvatarView()
        {
            _label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
            _label.SetBinding(Label.TextColorProperty, new Binding(nameof(TextColor), source: this));
            _image.SetBinding(Image.SourceProperty, new Binding(nameof(Source), source: this));
            this.SetBinding(BackgroundColorProperty, new Binding(nameof(Color), source: this));
            this.SetBinding(WidthRequestProperty, new Binding(nameof(Size), source: this));
            this.SetBinding(HeightRequestProperty, new Binding(nameof(Size), source: this));
            // The grid fills a plain square with no corner rounding, unlike the Toolkit's
            // AvatarView, which is round by default.
            Content = new Grid { Children = { _label, _image } };
        }

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public double Size
        {
            get => (double)GetValue(SizeProperty);
            set => SetValue(SizeProperty, value);
        }

        private static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var avatar = (AvatarView)bindable;
            avatar._image.IsVisible = newValue != null;
            avatar._label.IsVisible = newValue == null;
        }
    }
}
