// Stand-in for AndroidX.Core (NotificationCompat, ContextCompat) and Google.Android.Material's TextInputLayout: a
// built notification keeps what the status bar would show; permissions answer as the phone was set up.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Widget;

namespace AndroidX.Core.App
{
    public class NotificationCompat
    {
        public class Style : Java.Lang.Object
        {
            internal string Text;
        }

        public class BigTextStyle : Style
        {
            public BigTextStyle BigText(string cs)
            {
                Text = cs;
                return this;
            }
        }

        public class Action : Java.Lang.Object
        {
            public Action(int icon, string title, PendingIntent intent)
            {
                Icon = icon;
                Title = title;
                Intent = intent;
            }

            public int Icon { get; }
            public string Title { get; }
            public PendingIntent Intent { get; }
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();

            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            public Builder SetChannelId(string channelId) => Set(() => _notification.ChannelId = channelId);
            public Builder SetContentTitle(string title) => Set(() => _notification.Title = title);
            public Builder SetContentText(string text) => Set(() => _notification.Text = text);
            public Builder SetTicker(string tickerText) => Set(() => _notification.Ticker = tickerText);
            public Builder SetSmallIcon(int icon) => Set(() => _notification.SmallIcon = icon);
            public Builder SetLargeIcon(Bitmap icon) => Set(() => _notification.LargeIcon = icon);
            public Builder SetColor(int argb) => Set(() => _notification.Color = argb);
            public Builder SetSound(Android.Net.Uri sound) => Set(() => _notification.Sound = sound);
            public Builder SetVibrate(long[] pattern) => Set(() => _notification.Vibrate = pattern);
            public Builder SetContentIntent(PendingIntent intent) => Set(() => _notification.ContentIntent = intent);
            public Builder SetStyle(Style style) => Set(() => _notification.BigText = style?.Text);
            public Builder AddAction(Action action) => Set(() => _notification.Actions.Add((action.Icon, action.Title, action.Intent)));

            /// <summary>
            /// Build gives back the one Notification this builder fills, so Set calls after it
            /// change a notification already built; the AndroidX builder makes a new one each time.
            /// </summary>
            public Notification Build() => _notification;

            private Builder Set(System.Action set)
            {
                set();
                return this;
            }
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// A permission missing from AndroidSystem.DeniedPermissions counts as granted, even one
        /// the app never declares; Android denies those.
        /// </summary>
        public static Permission CheckSelfPermission(Context context, string permission) =>
            AndroidSystem.DeniedPermissions.Contains(permission) ? Permission.Denied : Permission.Granted;
    }
}

namespace Google.Android.Material.TextField
{
    /// <summary>A Material text field: the hint, placeholder and suffix it would show around its EditText.</summary>
    public class TextInputLayout : global::Android.Views.View
    {
        public TextInputLayout(Context context) : base(context)
        {
        }

        /// <summary>
        /// Always null in this stub; the Material class returns the EditText placed inside it.
        /// </summary>
        public virtual EditText EditText => null;

        public string Hint { get; set; }

        public string PlaceholderText { get; set; }

        public string SuffixText { get; set; }

        public ColorStateList DefaultHintTextColor { get; set; }
    }
}
