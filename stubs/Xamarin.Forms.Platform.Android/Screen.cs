// Stand-in for what Xamarin.Forms.Platform.Android's Platform and page renderers do on a phone, without drawing:
// shown pages get IsPlatformEnabled and OnAppearing/OnDisappearing as the navigation, tabbed and modal renderers
// send them, and DisplayAlert/ActionSheet/Prompt open dialogs that the program playing the phone (or a test) answers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class Screen
    {
        private static readonly HashSet<Page> _hooked = new HashSet<Page>();
        private static readonly Dictionary<MultiPage<Page>, Page> _shownTab = new Dictionary<MultiPage<Page>, Page>();
        private static Application _application;
        private static Page _mainPage;
        private static bool _listening;

        /// <summary>The phone's theme (light unless the program or a test switches it).</summary>
        public static OSAppTheme Theme { get; set; } = OSAppTheme.Light;

        /// <summary>Open dialogs, the last on top: AlertArguments, ActionSheetArguments or PromptArguments.</summary>
        public static List<object> Dialogs { get; } = new List<object>();

        /// <summary>True once the app asked to quit.</summary>
        public static bool Quit { get; set; }

        /// <summary>True while the activity is in the foreground: shown pages have appeared.</summary>
        public static bool Resumed { get; private set; }

        /// <summary>The page the user sees: the top modal page, else the main page, down through navigation and tabs.</summary>
        public static Page CurrentPage => Descend(_application?.NavigationProxy.ModalStack.LastOrDefault() ?? _application?.MainPage);

        internal static void Listen()
        {
            if (_listening)
                return;
            _listening = true;
            // Requests are only queued here for Answer to settle, whereas on Android, Forms opens
            // a native dialog for each of these signals.
            MessagingCenter.Subscribe<Page, AlertArguments>(Dialogs, Page.AlertSignalName, (page, args) => Dialogs.Add(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Dialogs, Page.ActionSheetSignalName, (page, args) => Dialogs.Add(args));
            MessagingCenter.Subscribe<Page, PromptArguments>(Dialogs, Page.PromptSignalName, (page, args) => Dialogs.Add(args));
        }

        /// <summary>The user taps <paramref name="button"/> of the top dialog (for a prompt: "OK" text or the cancel button).</summary>
        public static bool Answer(string button, string promptText = null)
        {
            var dialog = Dialogs.LastOrDefault();
            switch (dialog)
            {
                case AlertArguments alert when Same(button, alert.Accept) || Same(button, alert.Cancel):
                    Dialogs.Remove(dialog);
                    alert.SetResult(Same(button, alert.Accept) && alert.Accept != null);
                    return true;
                case ActionSheetArguments sheet when Same(button, sheet.Cancel) || Same(button, sheet.Destruction) || sheet.Buttons.Any(b => Same(button, b)):
                    Dialogs.Remove(dialog);
                    sheet.SetResult(new[] { sheet.Cancel, sheet.Destruction }.Concat(sheet.Buttons).First(b => Same(button, b)));
                    return true;
                case PromptArguments prompt when Same(button, prompt.Accept) || Same(button, prompt.Cancel):
                    Dialogs.Remove(dialog);
                    prompt.SetResult(Same(button, prompt.Accept) ? promptText ?? prompt.InitialValue ?? "" : null);
                    return true;
            }

            return false;
        }

        private static bool Same(string a, string b) => b != null && string.Equals(a?.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        /// <summary>The activity shows the app (LoadApplication).</summary>
        internal static void Show(Application application)
        {
            if (_application != null)
                _application.PropertyChanged -= OnApplicationPropertyChanged;
            _application = application;
            application.PropertyChanged += OnApplicationPropertyChanged;
            application.ModalPushed += (s, e) => Replace(e.Modal, Descend(Previous(e.Modal)));
            application.ModalPopped += (s, e) =>
            {
                if (Resumed) e.Modal.SendDisappearing();
                if (Resumed) CurrentPage?.SendAppearing();
            };
            _mainPage = application.MainPage;
            Enable(_mainPage);
        }

        private static Page Previous(Page modal)
        {
            var stack = _application.NavigationProxy.ModalStack;
            int index = stack.ToList().IndexOf(modal);
            return index > 0 ? stack[index - 1] : _application.MainPage;
        }

        internal static void SetResumed(bool resumed)
        {
            if (Resumed == resumed)
                return;
            Resumed = resumed;
            var top = _application?.NavigationProxy.ModalStack.LastOrDefault() ?? _application?.MainPage;
            if (resumed)
                top?.SendAppearing();
            else
                top?.SendDisappearing();
        }

        private static void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Application.MainPage))
                return;
            var old = _mainPage;
            _mainPage = _application.MainPage;
            if (Resumed) old?.SendDisappearing();
            Enable(_mainPage);
            if (Resumed) _mainPage?.SendAppearing();
        }

        private static void Replace(Page shown, Page hidden)
        {
            if (Resumed) hidden?.SendDisappearing();
            Enable(shown);
            if (Resumed && IsShown(shown)) shown.SendAppearing();
        }

        private static bool IsShown(Page page)
        {
            for (var p = CurrentPage; p != null; p = p.Parent as Page)
                if (p == page)
                    return true;
            return false;
        }

        private static Page Descend(Page page)
        {
            while (true)
                switch (page)
                {
                    case NavigationPage navigation when navigation.CurrentPage != null:
                        page = navigation.CurrentPage;
                        break;
                    case MultiPage<Page> tabs when tabs.CurrentPage != null:
                        page = tabs.CurrentPage;
                        break;
                    case FlyoutPage flyout when flyout.Detail != null:
                        page = flyout.Detail;
                        break;
                    default:
                        return page;
                }
        }

        /// <summary>A page gets a renderer: it is platform-enabled and its containers report their changes.</summary>
        private static void Enable(Page page)
        {
            if (page == null)
                return;
            page.IsPlatformEnabled = true;
            if (!_hooked.Add(page))
                return;

            switch (page)
            {
                case NavigationPage navigation:
                    foreach (var child in navigation.Navigation.NavigationStack)
                        Enable(child);
                    navigation.Pushed += (s, e) => Replace(e.Page, navigation.Navigation.NavigationStack.Reverse().Skip(1).FirstOrDefault());
                    navigation.Popped += (s, e) => Replace(navigation.CurrentPage, e.Page);
                    navigation.PoppedToRoot += (s, e) =>
                    {
                        foreach (var popped in ((PoppedToRootEventArgs)e).PoppedPages)
                            if (Resumed) popped.SendDisappearing();
                        Replace(navigation.CurrentPage, null);
                    };
                    break;
                case MultiPage<Page> tabs:
                    foreach (var child in tabs.Children)
                        Enable(child);
                    _shownTab[tabs] = tabs.CurrentPage;
                    tabs.PagesChanged += (s, e) =>
                    {
                        foreach (var child in tabs.Children)
                            Enable(child);
                    };
                    tabs.CurrentPageChanged += (s, e) =>
                    {
                        _shownTab.TryGetValue(tabs, out var old);
                        _shownTab[tabs] = tabs.CurrentPage;
                        Replace(tabs.CurrentPage, old);
                    };
                    break;
                case FlyoutPage flyout:
                    Enable(flyout.Flyout);
                    Enable(flyout.Detail);
                    flyout.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(FlyoutPage.Detail))
                            Replace(flyout.Detail, null);
                    };
                    break;
            }
        }
    }
}
