// Stand-in for Android.App.AlertDialog (and its Builder) of Mono.Android: a shown dialog is recorded in Showing;
// the program that plays the phone taps its buttons through Press.
using System;
using Android.Content;

namespace Android.App
{
    public class AlertDialog : Java.Lang.Object
    {
        private EventHandler<DialogClickEventArgs> _positive;
        private EventHandler<DialogClickEventArgs> _negative;

        private AlertDialog()
        {
        }

        public static AlertDialog Showing { get; private set; }

        public string Title { get; private set; }
        public Android.Views.View View { get; private set; }
        public string PositiveText { get; private set; }
        public string NegativeText { get; private set; }

        public void Show() => Showing = this;

        public void Dismiss()
        {
            if (Showing == this)
                Showing = null;
        }

        /// <summary>The user taps a button: the dialog closes and the button's listener runs.</summary>
        public void Press(DialogButtonType which)
        {
            Dismiss();
            var handler = which == DialogButtonType.Positive ? _positive : _negative;
            handler?.Invoke(this, new DialogClickEventArgs((int)which));
        }

        public override string ToString() => $"{Title} {View} [{PositiveText}] [{NegativeText}]";

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog _dialog = new AlertDialog();

            /// <summary>
            /// The context is ignored here; Android's builder uses it for the dialog's theme and
            /// resources.
            /// </summary>
            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                _dialog.Title = title;
                return this;
            }

            public Builder SetView(Android.Views.View view)
            {
                _dialog.View = view;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.PositiveText = text;
                _dialog._positive = handler;
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.NegativeText = text;
                _dialog._negative = handler;
                return this;
            }

            /// <summary>
            /// Each call gives back the one dialog this builder fills, while Android's Builder.show
            /// creates a new dialog on every call.
            /// </summary>
            public AlertDialog Show()
            {
                _dialog.Show();
                return _dialog;
            }
        }
    }
}

namespace Android.Content
{
    public enum DialogButtonType
    {
        Negative = -2,
        Positive = -1,
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = (DialogButtonType)which;
        }

        public DialogButtonType Which { get; }
    }
}
