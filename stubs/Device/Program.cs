// The start, standing in for the Android phone: it starts the app as Android does (SplashScreenActivity with its
// launch intent through OnCreate, OnStart, OnResume), sends the app's backend calls to LANNETRA_API_URL, and then
// is the screen and the finger: it prints the page as text and takes typed commands (see Help).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Fitness;
using Acr.UserDialogs;
using Android.OS;
using Lannetra.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

static partial class Program
{
    const string Help = @"Commands:
  show                    print the screen again
  tap <text>              tap the button, link, row, tab or toolbar item showing <text>
  type <field> <text>     type <text> into the field named <field> (or its number); for a picker, pick <text>
  back                    the phone's back button
  answer <button> [text]  answer the open dialog (a prompt takes [text])
  google <e-mail> [name]  choose that Google account on Google's sign-in screen; 'google cancel' closes it
  steps <n>               the phone counted <n> steps yesterday (Google Fit)
  install <package>       install an app on the phone (Google Fit: com.google.android.apps.fitness)
  photo <w> <h>           the gallery and the camera give a <w>x<h> photo
  open <n>                tap notification <n> of the status bar
  drag <row> <place>      long-press the list row showing <row> and drop it on the row at <place> (1 = first)
  pull                    pull the list down (refresh)
  end                     scroll the list to its end (loads more)
  swipe [left|right]      swipe the carousel: left shows the next card, right the previous
  quit                    (an empty line prints this help)";

    static readonly Dictionary<string, Action<string>> Commands = new Dictionary<string, Action<string>>();
    static List<(string Name, Action Tap)> _targets = new List<(string, Action)>();
    static List<(string Name, Action<string> Set)> _fields = new List<(string, Action<string>)>();
    static List<View> _lists = new List<View>();
    static int _shownToasts;
    static SplashScreenActivity _activity;

    /// <summary>Events.cs adds the commands of the other device events (GPS fix, heart-rate belt, ...).</summary>
    static partial void AddDeviceEvents(Dictionary<string, Action<string>> commands);

    static void Main(string[] args)
    {
        // The app's users' phones are French.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("fr-FR");
        Looper.PrepareMainLooper();
        var context = Android.App.Application.Context = new Android.App.Application();
        var api = Environment.GetEnvironmentVariable("LANNETRA_API_URL");
        if (!string.IsNullOrEmpty(api))
            Lannetra.Core.Helpers.Context.Instance.HttpClient = new HttpClient(new BackendRoute(new Uri(api)) { InnerHandler = new HttpClientHandler() });

        Commands["show"] = _ => { };
        Commands["tap"] = Tap;
        Commands["type"] = Type;
        Commands["back"] = _ => { if (Screen.Dialogs.Count > 0) Screen.Answer(Cancel(Screen.Dialogs.Last())); else if (!(Xamarin.Forms.Application.Current.MainPage?.SendBackButtonPressed() ?? false)) Console.WriteLine("(the app goes to the background)"); };
        Commands["answer"] = Answer;
        Commands["google"] = Google;
        Commands["steps"] = a => HistoryClient.StepsByDay[DateTime.Today.AddDays(-1)] = int.Parse(a);
        Commands["install"] = a => Android.Content.PM.PackageManager.InstalledPackages.Add(a);
        Commands["photo"] = a =>
        {
            var size = a.Split(' ').Select(int.Parse).ToArray();
            // A new file each time: the app may still hold the previous photo open.
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"lannetra-photo-{Guid.NewGuid():N}.jpg");
            using (var file = System.IO.File.Create(path))
                new Android.Graphics.Bitmap(size[0], size[1]).Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, file);
            Plugin.Media.CrossMedia.GalleryPhotoPath = Plugin.Media.CrossMedia.CameraPhotoPath = Xamarin.Essentials.MediaPicker.GalleryPhotoPath = path;
        };
        Commands["open"] = a => AndroidSystem.NotificationManager.Posted.Values.ElementAt(int.Parse(a) - 1).ContentIntent.Send();
        Commands["drag"] = Drag;
        Commands["pull"] = _ => Gesture<RefreshView>(r => r.IsRefreshing = true);
        // The threshold event is raised at once, however many items remain, while on a phone Forms
        // raises it only when scrolling comes within RemainingItemsThreshold items of the end; in
        // both, a threshold of -1 turns it off.
        Commands["end"] = _ => Gesture<ItemsView>(i => i.SendRemainingItemsThresholdReached(), i => i.RemainingItemsThreshold >= 0);
        Commands["swipe"] = a => Gesture<CarouselView>(c => c.Position = Math.Max(0, Math.Min((c.ItemsSource?.Cast<object>().Count() ?? 0) - 1, c.Position + (a == "right" ? -1 : 1))));
        AddDeviceEvents(Commands);

        Run(() =>
        {
            // The launch intent names only the activity. It lacks the MAIN action and LAUNCHER
            // category that Android adds when the app is started from the home screen.
            _activity = new SplashScreenActivity { Intent = new Intent(context, typeof(SplashScreenActivity)) };
            AndroidSystem.CurrentActivity = _activity;
            _activity.OnCreate(null);
            _activity.OnStart();
            _activity.OnResume();
        });
        Console.WriteLine(Help);
        Show();
        while (!Screen.Quit)
        {
            Console.Write("> ");
            var line = Console.ReadLine();
            if (line == null)
                break;
            var parts = line.Trim().Split(new[] { ' ' }, 2);
            if (parts[0] == "quit" || parts[0] == "exit")
                break;
            if (!Commands.TryGetValue(parts[0], out var command))
            {
                Console.WriteLine(parts[0] == "" ? Help : "Unknown command (an empty line lists them).");
                continue;
            }

            Run(() => command(parts.Length > 1 ? parts[1].Trim() : ""));
            Show();
        }
    }

    /// <summary>Runs on the main thread, then lets the app work until it is idle and its backend calls are answered.</summary>
    static void Run(Action action)
    {
        // An exception from the command is printed and the app keeps running, and Pump does the
        // same for work queued later; on Android, an unhandled exception on the main thread ends
        // the app.
        Looper.Post(() => { try { action(); } catch (Exception e) { Console.WriteLine("! " + e.Message); } });
        var end = DateTime.UtcNow.AddSeconds(30);
        do
            Looper.Pump(300, 30000, e => Console.WriteLine($"! {e.GetType().Name}: {e.Message}"));
        while (BackendRoute.InFlight > 0 && DateTime.UtcNow < end);
    }

    static void Tap(string text)
    {
        if (Screen.Dialogs.Count > 0 && Screen.Answer(text))
            return;
        var tap = Find(_targets, text);
        if (tap == null)
            Console.WriteLine("Nothing shows \"" + text + "\".");
        else
            tap();
    }

    /// <summary>A finger gesture on the first list or carousel of the screen that takes it.</summary>
    static void Gesture<T>(Action<T> gesture, Func<T, bool> takes = null) where T : View
    {
        var view = _lists.OfType<T>().FirstOrDefault(v => takes?.Invoke(v) ?? true);
        if (view == null)
            Console.WriteLine("Nothing on the screen takes that gesture.");
        else
            gesture(view);
    }

    static void Type(string args)
    {
        // The field is the longest name that starts the arguments (or a number); the rest is the text.
        var field = _fields.Select((f, i) => (f, Name: (i + 1).ToString()))
            .SelectMany(x => new[] { (x.f, x.Name), (x.f, x.f.Name) })
            .Where(x => args.StartsWith(x.Item2 + " ", StringComparison.OrdinalIgnoreCase) || args.Equals(x.Item2, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(x => x.Item2.Length).FirstOrDefault();
        if (field.f.Set == null)
            Console.WriteLine("No field starts \"" + args + "\".");
        else
            field.f.Set(args.Substring(Math.Min(args.Length, field.Item2.Length)).Trim());
    }

    static void Answer(string args)
    {
        if (Screen.Dialogs.LastOrDefault() is PromptArguments prompt)
        {
            foreach (var button in new[] { prompt.Accept, prompt.Cancel })
                if (args.StartsWith(button, StringComparison.OrdinalIgnoreCase) && Screen.Answer(button, args.Substring(button.Length).Trim()))
                    return;
        }
        else if (Screen.Answer(args))
            return;
        Console.WriteLine("No open dialog has the button \"" + args + "\".");
    }

    /// <summary>The user answers Google's sign-in screen; Android gives the result to the activity (request 143) between
    /// pausing it (the screen was over it) and resuming it.</summary>
    static void Google(string args)
    {
        var request = AndroidSystem.ActivitiesForResult.LastOrDefault(r => GoogleSignIn.IsSignInRequest(r.Intent));
        if (request.Intent == null)
        {
            Console.WriteLine("Google's sign-in screen is not open.");
            return;
        }

        AndroidSystem.ActivitiesForResult.Remove(request);
        var parts = args.Split(new[] { ' ' }, 2);
        var data = parts[0] == "cancel" ? null : GoogleSignIn.Answer(request.Intent, parts[0], parts.Length > 1 ? parts[1] : null);
        ((Activity)_activity).OnPause();
        ((Activity)_activity).OnActivityResult(request.RequestCode, data == null ? Result.Canceled : Result.Ok, data);
        ((Activity)_activity).OnResume();
    }

    static string Cancel(object dialog) =>
        dialog is AlertArguments a ? a.Cancel ?? a.Accept : dialog is ActionSheetArguments s ? s.Cancel : ((PromptArguments)dialog).Cancel;

    static T Find<T>(List<(string Name, T)> items, string text)
    {
        bool Is(string name) => string.Equals(name?.Trim(), text, StringComparison.OrdinalIgnoreCase);
        bool Has(string name) => name?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        return items.Where(i => Is(i.Name)).Concat(items.Where(i => Has(i.Name))).Select(i => i.Item2).FirstOrDefault();
    }

    /// <summary>Prints what the phone shows: the top page (with its tabs and toolbar), a dialog over it, the status bar.</summary>
    static void Show()
    {
        _targets = new List<(string, Action)>();
        _fields = new List<(string, Action<string>)>();
        _lists = new List<View>();
        _rows.Clear();
        var page = Screen.CurrentPage;
        Console.WriteLine($"==== {(string.IsNullOrEmpty(page?.Title) ? page?.GetType().Name : page.Title)} ====");
        if (page?.Parent is TabbedPage tabs)
            Print("Tabs: " + string.Join(" ", tabs.Children.Select(t => Link(t == tabs.CurrentPage ? "*" + t.Title : t.Title, () => tabs.CurrentPage = t))));
        if (page?.Parent is NavigationPage nav && nav.Navigation.NavigationStack.Count > 1)
            Print("(back: " + nav.Navigation.NavigationStack.Reverse().Skip(1).First().GetType().Name + ")");
        // The toolbar holds the items of the page and of the tabbed pages around it, as Android's toolbar tracker does.
        var pages = new List<Page>();
        for (var p = page; p != null && !(p is NavigationPage); p = p.Parent as Page)
            pages.Insert(0, p);
        foreach (var item in pages.SelectMany(p => p.ToolbarItems))
            Print("Toolbar: " + Link(item.Text, () => ((IMenuItemController)item).Activate()));
        if (page is ContentPage content)
            Collect(content.Content, null);
        if (UserDialogs.Loading != null)
            Print("(loading) " + UserDialogs.Loading);
        foreach (var toast in UserDialogs.Toasts.Skip(_shownToasts))
            Print("(toast) " + toast);
        _shownToasts = UserDialogs.Toasts.Count;
        PrintRequests();
        switch (Screen.Dialogs.LastOrDefault())
        {
            case AlertArguments alert:
                Print($"---- {alert.Title}: {alert.Message} " + string.Join(" ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null).Select(b => $"[{b}]")));
                break;
            case ActionSheetArguments sheet:
                Print($"---- {sheet.Title} " + string.Join(" ", new[] { sheet.Destruction }.Concat(sheet.Buttons).Concat(new[] { sheet.Cancel }).Where(b => b != null).Select(b => $"[{b}]")));
                break;
            case PromptArguments prompt:
                Print($"---- {prompt.Title}: {prompt.Message} ({prompt.InitialValue}) [{prompt.Accept}] [{prompt.Cancel}]");
                break;
        }

        if (AndroidSystem.ActivitiesForResult.Any(r => GoogleSignIn.IsSignInRequest(r.Intent)))
            Print("---- Google's sign-in screen: google <e-mail> [name] | google cancel");
        if (AlertDialog.Showing != null)
            Print($"---- {AlertDialog.Showing}: duration <h:m:s> | duration cancel");
        int n = 0;
        foreach (var notification in AndroidSystem.NotificationManager.Posted.Values)
            Print($"(notification {++n}) {notification}");
    }

    static void Print(string text) => Console.WriteLine(text);

    static string Link(string name, Action tap)
    {
        _targets.Add((name?.TrimStart('*'), tap));
        return $"[{name}]";
    }

    static void Field(string name, string value, Action<string> set)
    {
        _fields.Add((name, set));
        Print($"{{{_fields.Count}}} {name}: {value}");
    }

    /// <summary>The file an image shows: its file, the end of its address, or its embedded resource's file name.</summary>
    static string ImageName(ImageSource source)
    {
        if (source is FileImageSource file)
            return file.File;
        if (source is UriImageSource uri)
            return uri.Uri?.Segments.Last();
        // Forms' FromResource keeps the resource id only in its loader (a delegate around a delegate).
        for (var loader = (source as StreamImageSource)?.Stream as Delegate; loader?.Target != null; )
        {
            var captured = loader.Target.GetType().GetFields().Select(f => f.GetValue(loader.Target)).ToList();
            if (captured.OfType<string>().FirstOrDefault() is string id)
                return string.Join(".", id.Split('.').Reverse().Take(2).Reverse());
            loader = captured.OfType<Delegate>().FirstOrDefault();
        }
        return null;
    }

    /// <summary>One element and what it holds; <paramref name="tap"/> is what a tap on it does (its own or its row's).</summary>
    static void Collect(Element element, Action tap)
    {
        if (element is VisualElement visual && !visual.IsVisible)
            return;
        Render(element);
        // Only the first tap recognizer is used, and SendTapped does not check
        // NumberOfTapsRequired, so a double-tap recognizer fires on a single tap here, unlike on a
        // phone.
        if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer recognizer)
            tap = () => recognizer.SendTapped(view);
        if (element is RefreshView || element is ItemsView)
            _lists.Add((View)element);
        switch (element)
        {
            case Label label:
                var text = label.FormattedText == null ? label.Text : string.Concat(label.FormattedText.Spans.Select(s =>
                    s.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer r ? Link(s.Text, () => r.SendTapped(label)) : s.Text));
                if (!string.IsNullOrWhiteSpace(text))
                    Print(tap == null ? text : Link(text, tap));
                return;
            case Button button:
                // A button without text goes by its image, else by its number among the things to tap.
                var name = string.IsNullOrEmpty(button.Text) ? (button.ImageSource == null ? "button " + (_targets.Count + 1) : "image " + ImageName(button.ImageSource)) : button.Text;
                Print(Link(name, button.SendClicked) + (button.IsEnabled ? "" : " (disabled)"));
                return;
            case InputView through when through.InputTransparent:
                // Touches go through it to what holds it (a read-only field whose frame opens a picker).
                var shown = $"{through.Placeholder}: {through.Text}";
                Print(tap == null ? shown : Link(shown, tap));
                return;
            case Slider slider:
                Field("slider", $"{slider.Value:0.##} ({slider.Minimum:0.##}-{slider.Maximum:0.##})" + (slider.IsEnabled ? "" : " (disabled)"), s => { if (slider.IsEnabled) slider.Value = double.Parse(s); });
                return;
            case ProgressBar bar:
                Print($"(progress {bar.Progress:P0})");
                return;
            case Entry _:
            case Editor _:
                var input = (InputView)element;
                var secret = input is Entry entry && entry.IsPassword;
                // The whole text is set in one step, so TextChanged is raised once rather than at
                // each key as on a phone, and Completed is never raised because no return key is
                // pressed.
                Field(input.Placeholder ?? (input as Lannetra.UI.Customs.LannetraEntry)?.Title ?? "field", secret ? new string('*', input.Text?.Length ?? 0) : input.Text, s => input.Text = s);
                return;
            case Picker picker:
                Field(picker.Title ?? "picker", picker.SelectedIndex < 0 ? null : picker.Items[picker.SelectedIndex], s => picker.SelectedIndex = picker.Items.IndexOf(picker.Items.First(i => i.Equals(s, StringComparison.OrdinalIgnoreCase))));
                return;
            case DatePicker date:
                Field((date as Lannetra.UI.Customs.LannetraDatePicker)?.Title ?? "date", date.Date.ToString("dd/MM/yyyy"), s => date.Date = DateTime.Parse(s));
                return;
            case Switch toggle:
                Print(Link($"switch {(toggle.IsToggled ? "on" : "off")}", () => toggle.IsToggled = !toggle.IsToggled));
                return;
            case CheckBox box:
                Print(Link($"checkbox {(box.IsChecked ? "on" : "off")}", () => box.IsChecked = !box.IsChecked));
                return;
            case ActivityIndicator spinner when spinner.IsRunning:
                Print("(working...)");
                return;
            case ListView list:
                var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                for (int i = 0; i < cells.Count; i++)
                {
                    var (index, cell) = (i, cells[i]);
                    int shownTargets = _targets.Count;
                    if (cell is ViewCell row)
                        Collect(row.View, () => list.NotifyRowTapped(index, cell));
                    _rows.AddRange(_targets.Skip(shownTargets).Select(t => (t.Name, (list, index))));
                }
                return;
            case TableView table:
                foreach (var section in table.Root)
                {
                    Print("-- " + section.Title);
                    foreach (var cell in section.OfType<ViewCell>())
                        Collect(cell.View, () => ((ITableViewController)table).Model.RowSelected(cell));
                }
                return;
            case ItemsView items:
                void Row(DataTemplate template, object item, bool selects)
                {
                    var row = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                    row.BindingContext = item;
                    row.Parent = items;
                    Action select = items is SelectableItemsView selectable && selectable.SelectionMode != SelectionMode.None && selects ? () => selectable.SelectedItem = item : (Action)null;
                    Collect(row, select ?? tap);
                }

                var shownItems = (items.ItemsSource ?? new object[0]).Cast<object>().ToList();
                if (shownItems.Count == 0 && items.EmptyView is View empty)
                    Collect(empty, tap);
                if (items is CarouselView carousel && shownItems.Count > 0)
                {
                    // A carousel shows one card at a time.
                    Print($"(card {carousel.Position + 1}/{shownItems.Count}: swipe left or right)");
                    shownItems = shownItems.Skip(carousel.Position).Take(1).ToList();
                }
                foreach (var item in shownItems)
                    if (items is GroupableItemsView groups && groups.IsGrouped)
                    {
                        // A group shows its header, then its own items.
                        if (groups.GroupHeaderTemplate != null)
                            Row(groups.GroupHeaderTemplate, item, false);
                        foreach (var child in (IEnumerable)item)
                            Row(items.ItemTemplate, child, true);
                    }
                    else
                        Row(items.ItemTemplate, item, true);
                return;
            case Image _:
            case FFImageLoading.Forms.CachedImage _:
                var image = ("image " + ImageName(element is Image picture ? picture.Source : ((FFImageLoading.Forms.CachedImage)element).Source)).Trim();
                if (tap != null)
                    Print(Link(image, tap));
                else if (image != "image")
                    Print($"({image})");
                return;
        }

        foreach (var child in ((IElementController)element)?.LogicalChildren ?? Enumerable.Empty<Element>())
            Collect(child, tap);
    }

    /// <summary>Sends the app's calls to its backends (both hosts the code names) to LANNETRA_API_URL.</summary>
    class BackendRoute : DelegatingHandler
    {
        static readonly string[] BackendHosts = { "api.trainingapp.example", "fitnessapi.example" };
        static int _inFlight;
        readonly Uri _target;

        public BackendRoute(Uri target) => _target = target;

        public static int InFlight => _inFlight;

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (BackendHosts.Contains(request.RequestUri.Host))
                request.RequestUri = new UriBuilder(request.RequestUri) { Scheme = _target.Scheme, Host = _target.Host, Port = _target.Port }.Uri;
            Interlocked.Increment(ref _inFlight);
            try
            {
                return await base.SendAsync(request, cancellationToken);
            }
            finally
            {
                Interlocked.Decrement(ref _inFlight);
            }
        }
    }
}
