// Stand-in for Acr.UserDialogs: alerts, confirms, action sheets and prompts go through the top page's own
// DisplayAlert / DisplayActionSheet / DisplayPromptAsync; the loading text and the toasts are kept for the Device
// program to print.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        IDisposable Alert(AlertConfig config);
        IDisposable Confirm(ConfirmConfig config);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);
        IDisposable ActionSheet(ActionSheetConfig config);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
        Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null);
        Task<DatePromptResult> DatePromptAsync(DatePromptConfig config, CancellationToken? cancelToken = null);
        Task<TimePromptResult> TimePromptAsync(TimePromptConfig config, CancellationToken? cancelToken = null);
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
        IDisposable Toast(ToastConfig cfg);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogsImpl();

        /// <summary>The text of the loading dialog on screen; null when none is shown.</summary>
        public static string Loading { get; set; }

        /// <summary>Every toast shown, oldest first.</summary>
        public static List<string> Toasts { get; } = new List<string>();

        /// <summary>Android hands over its activity; the dialogs here use the Forms pages instead.</summary>
        public static void Init(object activity) { }
    }

    public class UserDialogsImpl : IUserDialogs
    {
        const string DefaultOk = "OK";
        const string DefaultCancel = "Annuler";
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Its Dispose does nothing. Alert, Confirm, ActionSheet and Toast each return one, so in
        /// this stub disposing never closes the dialog or toast, unlike Acr.UserDialogs, where
        /// disposing dismisses it.
        /// </summary>
        class NoOp : IDisposable { public void Dispose() { } }

        /// <summary>The page on top: the last modal page, else the main page, going down into navigation and tabs.</summary>
        static Page TopPage
        {
            get
            {
                var page = Application.Current?.MainPage;
                if (page == null)
                    return null;
                page = page.Navigation.ModalStack.LastOrDefault() ?? page;
                while (true)
                {
                    if (page is NavigationPage nav && nav.CurrentPage != null)
                        page = nav.CurrentPage;
                    else if (page is TabbedPage tabs && tabs.CurrentPage != null)
                        page = tabs.CurrentPage;
                    else
                        return page;
                }
            }
        }

        /// <summary>Shows on the main thread; with no page on screen the dialog is dismissed at once.</summary>
        static Task<T> Show<T>(Func<Page, Task<T>> show)
        {
            Task<T> run() => TopPage is Page page ? show(page) : Task.FromResult(default(T));
            return Device.IsInvokeRequired ? Device.InvokeOnMainThreadAsync(run) : run();
        }

        public IDisposable Alert(string message, string title = null, string okText = null)
            => Alert(new AlertConfig { Message = message, Title = title, OkText = okText });

        public IDisposable Alert(AlertConfig config)
        {
            Show(p => p.DisplayAlert(config.Title, config.Message, config.OkText ?? DefaultOk).ContinueWith(t => true));
            return new NoOp();
        }

        public IDisposable Confirm(ConfirmConfig config)
        {
            Device.BeginInvokeOnMainThread(async () => config.OnAction?.Invoke(await ConfirmAsync(config)));
            return new NoOp();
        }

        /// <summary>
        /// Each method here ignores its cancellation token, so a dialog stays open until it is
        /// answered; in Acr.UserDialogs, cancelling the token closes it.
        /// </summary>
        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
            => ConfirmAsync(new ConfirmConfig { Message = message, Title = title, OkText = okText, CancelText = cancelText });

        public Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
            => Show(p => p.DisplayAlert(config.Title, config.Message, config.OkText ?? DefaultOk, config.CancelText ?? DefaultCancel));

        public IDisposable ActionSheet(ActionSheetConfig config)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var answer = await ActionSheetAsync(config.Title, config.Cancel?.Text, null, null, config.Options.Select(o => o.Text).ToArray());
                var chosen = config.Options.FirstOrDefault(o => o.Text == answer) ?? config.Cancel;
                chosen?.Action?.Invoke();
            });
            return new NoOp();
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
            => Show(p => p.DisplayActionSheet(title, cancel, destructive, buttons));

        public async Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null)
        {
            // InputType, IsCancellable and AutoCorrectionConfig are ignored in this stub, so a
            // password prompt shows its text in the clear, unlike Acr.UserDialogs.
            var text = await Show(p => p.DisplayPromptAsync(config.Title, config.Message, config.OkText ?? DefaultOk, config.CancelText ?? DefaultCancel));
            return new PromptResult(text != null, text ?? string.Empty);
        }

        /// <summary>The date is typed as dd/MM/yyyy in a prompt holding the selected date; none later than MaximumDate.</summary>
        public async Task<DatePromptResult> DatePromptAsync(DatePromptConfig config, CancellationToken? cancelToken = null)
        {
            var initial = config.SelectedDate ?? DateTime.Today;
            var text = await Show(p => p.DisplayPromptAsync(config.Title, null, config.OkText ?? DefaultOk, config.CancelText ?? DefaultCancel,
                "jj/mm/aaaa", 10, Keyboard.Default, initial.ToString("dd/MM/yyyy", Inv)));
            if (!DateTime.TryParseExact(text, "dd/MM/yyyy", Inv, DateTimeStyles.None, out var date))
                return new DatePromptResult(false, initial);
            return new DatePromptResult(true, config.MaximumDate is DateTime max && date > max ? max.Date : date);
        }

        /// <summary>The time is typed as HH:mm in a prompt holding the selected time.</summary>
        public async Task<TimePromptResult> TimePromptAsync(TimePromptConfig config, CancellationToken? cancelToken = null)
        {
            var initial = config.SelectedTime ?? DateTime.Now.TimeOfDay;
            var text = await Show(p => p.DisplayPromptAsync(config.Title, null, config.OkText ?? DefaultOk, config.CancelText ?? DefaultCancel,
                "hh:mm", 5, Keyboard.Default, initial.ToString(@"hh\:mm", Inv)));
            return TimeSpan.TryParseExact(text ?? string.Empty, @"h\:mm", Inv, out var time) && time < TimeSpan.FromDays(1)
                ? new TimePromptResult(true, time)
                : new TimePromptResult(false, initial);
        }

        /// <summary>
        /// The mask type is ignored in this stub.
        /// </summary>
        public void ShowLoading(string title = null, MaskType? maskType = null) => UserDialogs.Loading = title ?? string.Empty;

        public void HideLoading() => UserDialogs.Loading = null;

        public IDisposable Toast(ToastConfig cfg)
        {
            lock (UserDialogs.Toasts)
                UserDialogs.Toasts.Add(cfg.Message);
            return new NoOp();
        }
    }
}
