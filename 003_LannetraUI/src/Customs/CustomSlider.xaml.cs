/*
 * Wraps an inner 0 to 10 slider with a row of colored segments and a label, and exposes bindable
 * Value, Colors and DisplayLabels properties. Moving the slider sorts its position into one of
 * five bands, refreshes the label only when the band changes, and writes the position back to
 * Value for two-way binding. Setting Value from outside moves the inner slider, and every new
 * Colors array rebuilds the segment row.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Customs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomSlider : ContentView
    {
        /// <summary>
        /// Band of the last slider position, 0 to 4; it starts at -1 so the first ValueChanged
        /// always refreshes the label.
        /// </summary>
        int Range = -1;

        /// <summary>
        /// Five segment colors drawn until Colors is set, one for each band.
        /// </summary>
        static readonly Color[] DefaultColors = new Color[]
        {
            Color.FromHex("#ff620d"),
            Color.FromHex("#ffb03c"),
            Color.FromHex("#ffe13b"),
            Color.FromHex("#84ca60"),
            Color.FromHex("#32ac00")
        };

        public static readonly BindableProperty DisplayLabelsProperty =
            BindableProperty.Create(nameof(DisplayLabels), typeof(string[]), typeof(CustomSlider), null, BindingMode.OneWay, null, DisplayLabelPPChanged);
        public static readonly BindableProperty ColorsProperty =
            BindableProperty.Create(nameof(Colors), typeof(Color[]), typeof(CustomSlider), DefaultColors, BindingMode.OneWay, null, ColorsPPChanged);
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(double), typeof(CustomSlider), 0.5, BindingMode.TwoWay, null, ValuePPChanged);

        public CustomSlider()
        {
            InitializeComponent();

            // Bounds of 0 to 10 line up with the band thresholds of 2, 4, 6 and 8 in
            // Slider_ValueChanged.
            slider.Maximum = 10;
            slider.Minimum = 0;
            DisplayBackgroundColors(DefaultColors);
        }

        static void DisplayLabelPPChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A null label array is ignored, and the label keeps its previous text.
            if (newValue != null)
            {
                CustomSlider customSlider = (CustomSlider)bindable;
                customSlider.DisplayLabel();
            }
        }

        static void ColorsPPChanged(BindableObject bindable, object oldValue, object newValue)
        {
            CustomSlider customSlider = (CustomSlider)bindable;
            customSlider.DisplayBackgroundColors((Color[])newValue);
        }

        static void ValuePPChanged(BindableObject bindable, object oldValue, object newValue)
        {
            CustomSlider customSlider = (CustomSlider)bindable;

            // Pushes an outside Value into the inner slider, which then raises
            // Slider_ValueChanged.
            customSlider.slider.Value = (double)newValue;
        }

        private void Slider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            int range = 0;

            var newNal = e.NewValue;

            // Each band spans two units with an inclusive upper bound: 4.0 gives band 1, 4.01
            // gives band 2, and anything above 8 gives band 4.
            if (newNal <= 2)
            {
                range = 0;
            }
            else if (newNal > 2 && newNal <= 4)
            {
                range = 1;
            }
            else if (newNal > 4 && newNal <= 6)
            {
                range = 2;
            }
            else if (newNal > 6 && newNal <= 8)
            {
                range = 3;
            }
            else if (newNal > 8)
            {
                range = 4;
            }

            // Label text changes only when the band does, so dragging within one band causes no
            // relabeling.
            if (Range != range)
            {
                Range = range;
                DisplayLabel();
            }

            // The raw position, not the band, goes into the bindable Value so two-way bindings
            // receive it.
            Value = e.NewValue;
        }

        void DisplayLabel()
        {
            if (DisplayLabels != null)
            {
                // Label is the first entry, plus the band's own entry when exactly six are given;
                // with Range 3 it shows DisplayLabels[0] followed by DisplayLabels[4].
                sliderLabel.Text = DisplayLabels[0] + (DisplayLabels.Length == 6 ? DisplayLabels[Range + 1] : string.Empty);
            }
        }

        void DisplayBackgroundColors(Color[] colorList)
        {
            // Old segments are removed first so repeated color changes don't stack extra rows.
            backgroundColors.Children.Clear();

            for (int i = 0; i < colorList.Length; i++)
            {
                // The first segment rounds its left corners and the last its right ones, with all
                // others square; a single color takes the first rule.
                backgroundColors.Children.Add(new BoxView
                {
                    BackgroundColor = colorList[i],
                    CornerRadius = i == 0 ? new CornerRadius(5, 0, 5, 0) : i == (colorList.Length - 1) ? new CornerRadius(0, 5, 0, 5) : new CornerRadius(0)
                });
            }
        }

        public string[] DisplayLabels
        {
            set => SetValue(DisplayLabelsProperty, value);
            get => (string[])GetValue(DisplayLabelsProperty);
        }

        public Color[] Colors
        {
            set => SetValue(ColorsProperty, value);
            get => (Color[])GetValue(ColorsProperty);
        }

        public double Value
        {
            set => SetValue(ValueProperty, value);
            get => (double)GetValue(ValueProperty);
        }
    }
}
