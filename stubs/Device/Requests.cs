// What the phone does around the app's pages: it prints, once and after the command that caused it, what the app asked
// of it outside its pages (a page opened in the browser, a mail composed, a share sheet, another app's activity, what
// the speech engine says); it makes the renderer of a shown view that needs one (a chart, a view with platform
// effects), printing a chart's data; and its finger drags a list row to another place.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Speech.Tts;
using BarEntry = MikePhil.Charting.Data.BarEntry;
using ChartEntry = MikePhil.Charting.Data.Entry;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

static partial class Program
{
    static readonly Dictionary<string, int> _printed = new Dictionary<string, int>();
    static readonly List<(string Name, (ListView List, int Index) Row)> _rows = new List<(string, (ListView, int))>();

    static void PrintRequests()
    {
        PrintNew("browser", Xamarin.Essentials.Browser.Opened, uri => uri);
        PrintNew("e-mail", Xamarin.Essentials.Email.Composed, m => $"to {string.Join(", ", m.To ?? new List<string>())}: {m.Subject} / {m.Body?.Trim()}");
        PrintNew("share", Xamarin.Essentials.Share.Requests, r => $"{r.Title}: {r.File?.FullPath}");
        PrintNew("activity", AndroidSystem.StartedActivities, intent => intent.ToString());
        PrintNew("voice", TextToSpeech.Said, text => text);
    }

    /// <summary>Prints the items of <paramref name="items"/> not printed yet.</summary>
    static void PrintNew<T>(string kind, IEnumerable<T> items, Func<T, string> text)
    {
        List<T> all;
        lock (items)
            all = items.ToList();
        _printed.TryGetValue(kind, out var printed);
        foreach (var item in all.Skip(printed))
            Print($"({kind}) {text(item)}");
        _printed[kind] = all.Count;
    }

    /// <summary>A chart, or a view with platform effects, gets its renderer when first shown; a chart's data sets print.</summary>
    static void Render(Element element)
    {
        if (!(element is View view) || !(view.Effects.Count > 0 || view is Lannetra.UI.Customs.BarChart || view is Lannetra.UI.Customs.LineChart))
            return;
        var renderer = Platform.GetRenderer(view);
        if (renderer == null)
            Platform.SetRenderer(view, renderer = Platform.CreateRendererWithContext(view, _activity));
        if ((renderer as Android.Views.ViewGroup)?.GetChildAt(0) is MikePhil.Charting.Charts.Chart chart)
            Print("(chart) " + (chart.IsEmpty ? chart.NoDataText : string.Join(" | ", chart.Data.DataSets.Select(set => string.Join(" ", set.Entries.Select(Value))))));
    }

    /// <summary>A bar's height (a stacked bar's segments joined by +), a line's point as x:y.</summary>
    static string Value(ChartEntry entry) =>
        entry is BarEntry bar ? (bar.YVals == null ? $"{bar.Y:0.##}" : string.Join("+", bar.YVals.Select(y => $"{y:0.##}"))) : $"{entry.X:0.##}:{entry.Y:0.##}";

    /// <summary>drag &lt;row&gt; &lt;place&gt;: a long press on the list row showing &lt;row&gt;, dropped on the row at &lt;place&gt; (1 = first).</summary>
    static void Drag(string args)
    {
        int cut = args.LastIndexOf(' ');
        var row = cut < 0 ? default : Find(_rows, args.Substring(0, cut));
        if (row.List == null || !int.TryParse(args.Substring(cut + 1), out var place))
            Console.WriteLine("No list row shows \"" + args + "\" (drag <row> <place>).");
        else if ((Platform.GetRenderer(row.List) as ListViewRenderer)?.Control is Android.Widget.ListView list)
            list.DragItem(row.Index, place - 1);
        else
            Console.WriteLine("(the row does not move)");
    }
}
