// Stand-in for MPAndroidChart (MikePhil.Charting): the charts keep their data sets, axes, legend and settings as the
// renderers set them, for the program that plays the phone and tests to read; nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using MikePhil.Charting.Components;
using MikePhil.Charting.Data;
using MikePhil.Charting.Formatter;

namespace MikePhil.Charting.Charts
{
    public class Chart : Android.Views.View
    {
        public Chart(Context context) : base(context)
        {
        }

        public ChartData Data { get; set; }

        public Description Description { get; } = new Description();

        public Legend Legend { get; } = new Legend();

        public string NoDataText { get; private set; }

        public bool TouchEnabled { get; private set; } = true;

        public int AnimationMillis { get; private set; }

        public bool IsEmpty => Data == null || Data.EntryCount <= 0;

        public void SetNoDataText(string text) => NoDataText = text;

        public void SetTouchEnabled(bool enabled) => TouchEnabled = enabled;

        /// <summary>
        /// Only records the duration; MPAndroidChart runs the animation and redraws.
        /// </summary>
        public void AnimateY(int durationMillis) => AnimationMillis = durationMillis;

        /// <summary>Empties the data's sets, keeping the data.</summary>
        public void ClearValues() => Data?.DataSets.Clear();

        /// <summary>Drops the data: the chart shows its no-data text.</summary>
        public void Clear() => Data = null;
    }

    public class BarLineChartBase : Chart
    {
        public BarLineChartBase(Context context) : base(context)
        {
        }

        public bool AutoScaleMinMaxEnabled { get; set; }

        public YAxis AxisLeft { get; } = new YAxis();

        public YAxis AxisRight { get; } = new YAxis();

        public XAxis XAxis { get; } = new XAxis();
    }

    public class BarChart : BarLineChartBase
    {
        public BarChart(Context context) : base(context)
        {
        }
    }

    public class LineChart : BarLineChartBase
    {
        public LineChart(Context context) : base(context)
        {
        }
    }
}

namespace MikePhil.Charting.Components
{
    public class ComponentBase : Java.Lang.Object
    {
        public bool Enabled { get; set; } = true;

        public int TextColor { get; set; }

        public float TextSize { get; set; } = 10;
    }

    public class AxisBase : ComponentBase
    {
        public float AxisMinimum { get; set; }

        public int GridColor { get; set; }

        public bool CenterAxisLabels { get; private set; }

        public bool DrawAxisLine { get; private set; } = true;

        public bool DrawGridLines { get; private set; } = true;

        public int LabelCount { get; private set; } = 6;

        public bool ForceLabels { get; private set; }

        public IAxisValueFormatter ValueFormatter { get; set; }

        public void SetCenterAxisLabels(bool enabled) => CenterAxisLabels = enabled;

        public void SetDrawAxisLine(bool enabled) => DrawAxisLine = enabled;

        public void SetDrawGridLines(bool enabled) => DrawGridLines = enabled;

        public void SetLabelCount(int count, bool force)
        {
            LabelCount = count;
            ForceLabels = force;
        }
    }

    public class YAxis : AxisBase
    {
    }

    public class XAxis : AxisBase
    {
        public float LabelRotationAngle { get; set; }

        public XAxisPosition Position { get; set; } = XAxisPosition.Top;

        public sealed class XAxisPosition : Java.Lang.Object
        {
            private readonly string _name;

            private XAxisPosition(string name)
            {
                _name = name;
            }

            public static XAxisPosition Top { get; } = new XAxisPosition("TOP");

            public static XAxisPosition Bottom { get; } = new XAxisPosition("BOTTOM");

            public override string ToString() => _name;
        }
    }

    public class Description : ComponentBase
    {
    }

    public class LegendEntry : Java.Lang.Object
    {
    }

    public class Legend : ComponentBase
    {
        public float MaxSizePercent { get; set; } = 0.95f;

        public LegendEntry[] CustomEntries { get; private set; }

        public void SetCustom(LegendEntry[] entries) => CustomEntries = entries;
    }
}

namespace MikePhil.Charting.Data
{
    public class Entry : Java.Lang.Object
    {
        public Entry(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; }

        public float Y { get; }
    }

    public class BarEntry : Entry
    {
        public BarEntry(float x, float y) : base(x, y)
        {
        }

        /// <summary>A stacked bar: its height is the sum of the segments.</summary>
        public BarEntry(float x, float[] vals) : base(x, vals.Sum())
        {
            YVals = vals;
        }

        public float[] YVals { get; }
    }

    public class DataSet : Java.Lang.Object
    {
        public DataSet(IEnumerable<Entry> entries, string label)
        {
            // The entries are copied here, so later changes to the caller's list do not reach the
            // set, and null entries throw; MPAndroidChart's DataSet keeps the list it is given and
            // takes null as an empty list.
            Entries = entries.ToList();
            Label = label;
        }

        public List<Entry> Entries { get; }

        public string Label { get; }

        public List<int> Colors { get; } = new List<int> { unchecked((int)0xFF8CEAFF) };

        public bool DrawValues { get; private set; } = true;

        /// <summary>One colour with the given alpha (0-255).</summary>
        public void SetColor(int color, int alpha)
        {
            Colors.Clear();
            Colors.Add((alpha & 0xFF) << 24 | (color & 0xFFFFFF));
        }

        public void SetColors(params int[] colors)
        {
            Colors.Clear();
            Colors.AddRange(colors);
        }

        public void SetDrawValues(bool enabled) => DrawValues = enabled;
    }

    public class LineDataSet : DataSet
    {
        public LineDataSet(IList<Entry> entries, string label) : base(entries, label)
        {
        }

        public float LineWidth { get; set; } = 1;

        public int CircleColor { get; private set; }

        public bool DrawCircleHole { get; private set; } = true;

        public Mode LineMode { get; private set; } = Mode.Linear;

        public void SetCircleColor(int color) => CircleColor = color;

        public void SetDrawCircleHole(bool enabled) => DrawCircleHole = enabled;

        public void SetMode(Mode mode) => LineMode = mode;

        public sealed class Mode : Java.Lang.Object
        {
            private readonly string _name;

            private Mode(string name)
            {
                _name = name;
            }

            public static Mode Linear { get; } = new Mode("LINEAR");

            public static Mode CubicBezier { get; } = new Mode("CUBIC_BEZIER");

            public override string ToString() => _name;
        }
    }

    public class BarDataSet : DataSet
    {
        public BarDataSet(IList<BarEntry> entries, string label) : base(entries, label)
        {
        }
    }

    public class ChartData : Java.Lang.Object
    {
        public List<DataSet> DataSets { get; } = new List<DataSet>();

        public int EntryCount => DataSets.Sum(s => s.Entries.Count);

        public void AddDataSet(DataSet set) => DataSets.Add(set);
    }

    public class LineData : ChartData
    {
    }

    public class BarData : ChartData
    {
        public float BarWidth { get; set; } = 0.85f;
    }
}

namespace MikePhil.Charting.Formatter
{
    public interface IAxisValueFormatter
    {
        string GetFormattedValue(float value, AxisBase axis);
    }
}
