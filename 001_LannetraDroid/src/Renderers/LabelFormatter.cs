/*
 * Turns x-axis values into date labels from a fixed list for the bar chart.
 */
using System;
using System.Collections.Generic;
using Java.Lang;
using MikePhil.Charting.Components;
using MikePhil.Charting.Formatter;

namespace Lannetra.Droid.Renderers
{
    public class LabelFormatter : Java.Lang.Object, IAxisValueFormatter
    {
        List<string> _labels;

        public int DecimalDigits => -1;

        public LabelFormatter(List<string> labels)
        {
            _labels = labels;
        }

        public string GetFormattedValue(float value, AxisBase axis)
        {
            // The value is shifted by one before truncation, so 0.5 gives index 1 and -0.5 gives
            // 0; indexes past the end of the list give an empty label.
            int index = (int)(value + 1);

            if (index <= _labels.Count - 1)
            {
                return _labels[index];
            }

            return "";
        }
    }
}
