// Stand-in for Android.Widget.NumberPicker and LinearLayout of Mono.Android (the duration dialog's wheels and their
// row): values only, nothing drawn. The program that plays the phone turns a wheel by setting Value.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Widget
{
    public class NumberPicker : Android.Views.View
    {
        private int _value;

        public NumberPicker(Context context) : base(context)
        {
        }

        public int MinValue { get; set; }

        public int MaxValue { get; set; }

        /// <summary>Kept between MinValue and MaxValue, as the wheel does.</summary>
        public int Value
        {
            get => _value;
            set => _value = Math.Max(MinValue, Math.Min(MaxValue, value));
        }

        public override string ToString() => Value.ToString("00");
    }

    public class LinearLayout : Android.Views.View
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public List<Android.Views.View> Children { get; } = new List<Android.Views.View>();

        public void AddView(Android.Views.View child) => Children.Add(child);

        public override string ToString() => string.Join(" : ", Children.Select(c => c.ToString()));
    }
}
