// Stand-in for Xamarin.AndroidX.Core: NotificationCompat (builds Android.App.Notification) and
// PackageInfoCompat.
using Android.App;
using Android.Content;
using Android.Graphics;

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public const string CategoryAlarm = "alarm";
        public const string CategoryCall = "call";
        public const string CategoryMessage = "msg";

        public abstract class Style : Java.Lang.Object
        {
            internal abstract string Apply(string contentText);
        }

        public sealed class BigTextStyle : Style
        {
            private string m_bigText;

            public BigTextStyle BigText(string text)
            {
                m_bigText = text;
                return this;
            }

            /// <summary>The expanded notification shows the big text instead of the one-line text.</summary>
            internal override string Apply(string contentText) => m_bigText ?? contentText;
        }

        public sealed class Builder : Java.Lang.Object
        {
            private readonly Notification m_notification = new Notification();
            private Style m_style;

            public Builder(Context context, string channelId)
            {
                m_notification.ChannelId = channelId;
            }

            public Builder SetContentTitle(string title)
            {
                m_notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                m_notification.Text = text;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel) => SetFlag(NotificationFlags.AutoCancel, autoCancel);

            public Builder SetOngoing(bool ongoing) => SetFlag(NotificationFlags.OngoingEvent, ongoing);

            public Builder SetDefaults(int defaults)
            {
                m_notification.Defaults = defaults;
                return this;
            }

            public Builder SetSound(Android.Net.Uri sound)
            {
                m_notification.Sound = sound;
                return this;
            }

            public Builder SetCategory(string category)
            {
                m_notification.Category = category;
                return this;
            }

            public Builder SetStyle(Style style)
            {
                m_style = style;
                return this;
            }

            /// <summary>
            /// The colour and the large icon stay on this builder and never reach the built
            /// Notification, unlike AndroidX, which sets both on it.
            /// </summary>
            public Builder SetColor(int argb)
            {
                Color = argb;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                m_notification.SmallIcon = icon;
                return this;
            }

            public Builder SetLargeIcon(Bitmap icon)
            {
                LargeIcon = icon;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                m_notification.ContentIntent = intent;
                return this;
            }

            internal int Color { get; private set; }

            internal Bitmap LargeIcon { get; private set; }

            public Notification Build()
            {
                // Unlike AndroidX, where the big text only fills the expanded view and the content
                // text stays for the collapsed one, this stub overwrites Text with the big text
                // whenever a style is set.
                if (m_style != null) m_notification.Text = m_style.Apply(m_notification.Text);
                return m_notification;
            }

            private Builder SetFlag(NotificationFlags flag, bool on)
            {
                m_notification.Flags = on ? m_notification.Flags | flag : m_notification.Flags & ~flag;
                return this;
            }
        }
    }
}

namespace AndroidX.Core.Content.PM
{
    public static class PackageInfoCompat
    {
        public static long GetLongVersionCode(Android.Content.PM.PackageInfo info) => info.LongVersionCode;
    }
}
