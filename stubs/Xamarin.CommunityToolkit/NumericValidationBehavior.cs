// Stand-in for Xamarin.CommunityToolkit.Behaviors.NumericValidationBehavior: checks the entry's text
// on attaching and on every change (a number of the current culture, within MinimumValue and
// MaximumValue, with at most MaximumDecimalPlaces decimals) and gives the entry InvalidStyle while it
// is invalid, its own style again once valid.
using System.Globalization;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Behaviors
{
    /// <summary>
    /// Unlike the toolkit's class, which builds on ValidationBehavior with IsValid, ValidStyle and
    /// Flags, this stub has none of those. It checks the text at once on attach, on each text
    /// change and on each rule change. The view's style at attach time serves as the valid style.
    /// </summary>
    public class NumericValidationBehavior : Behavior<InputView>
    {
        public static readonly BindableProperty InvalidStyleProperty =
            BindableProperty.Create(nameof(InvalidStyle), typeof(Style), typeof(NumericValidationBehavior), propertyChanged: OnRuleChanged);

        public static readonly BindableProperty MinimumValueProperty =
            BindableProperty.Create(nameof(MinimumValue), typeof(double), typeof(NumericValidationBehavior), double.NegativeInfinity, propertyChanged: OnRuleChanged);

        public static readonly BindableProperty MaximumValueProperty =
            BindableProperty.Create(nameof(MaximumValue), typeof(double), typeof(NumericValidationBehavior), double.PositiveInfinity, propertyChanged: OnRuleChanged);

        public static readonly BindableProperty MaximumDecimalPlacesProperty =
            BindableProperty.Create(nameof(MaximumDecimalPlaces), typeof(double), typeof(NumericValidationBehavior), double.PositiveInfinity, propertyChanged: OnRuleChanged);

        private InputView _view;
        private Style _validStyle;

        public Style InvalidStyle
        {
            get => (Style)GetValue(InvalidStyleProperty);
            set => SetValue(InvalidStyleProperty, value);
        }

        public double MinimumValue
        {
            get => (double)GetValue(MinimumValueProperty);
            set => SetValue(MinimumValueProperty, value);
        }

        public double MaximumValue
        {
            get => (double)GetValue(MaximumValueProperty);
            set => SetValue(MaximumValueProperty, value);
        }

        public double MaximumDecimalPlaces
        {
            get => (double)GetValue(MaximumDecimalPlacesProperty);
            set => SetValue(MaximumDecimalPlacesProperty, value);
        }

        protected override void OnAttachedTo(InputView bindable)
        {
            base.OnAttachedTo(bindable);
            _view = bindable;
            _validStyle = bindable.Style;
            bindable.TextChanged += OnTextChanged;
            Validate();
        }

        protected override void OnDetachingFrom(InputView bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            bindable.Style = _validStyle;
            _view = null;
            base.OnDetachingFrom(bindable);
        }

        private static void OnRuleChanged(BindableObject bindable, object oldValue, object newValue)
            => ((NumericValidationBehavior)bindable).Validate();

        private void OnTextChanged(object sender, TextChangedEventArgs e) => Validate();

        private void Validate()
        {
            if (_view == null)
            {
                return;
            }
            var style = IsNumberInRange(_view.Text) ? _validStyle : InvalidStyle ?? _validStyle;
            if (_view.Style != style)
            {
                _view.Style = style;
            }
        }

        private bool IsNumberInRange(string text)
        {
            var culture = CultureInfo.CurrentCulture;
            if (!double.TryParse(text, NumberStyles.Number, culture, out var number))
            {
                return false;
            }
            var separator = text.IndexOf(culture.NumberFormat.NumberDecimalSeparator, System.StringComparison.Ordinal);
            var decimals = separator < 0 ? 0 : text.Length - separator - culture.NumberFormat.NumberDecimalSeparator.Length;
            return number >= MinimumValue && number <= MaximumValue && decimals <= MaximumDecimalPlaces;
        }
    }
}
