// Stand-in for Mono.Android's Android.Media (ringtones, audio attributes), Android.Graphics (colours,
// paint flags, bitmaps decoded from the app's drawables), Android.Provider (Settings actions) and the
// Android.Views / Android.Widget classes a platform effect works on.
using System;
using System.IO;
using Android.Content;
using Android.Content.Res;

namespace Android.Media
{
    /// <summary>
    /// Imitates a few Android media, graphics, settings and widget types: default ringtone URIs,
    /// audio attributes built with a builder, packed ARGB colours, and bitmaps whose size is read
    /// from a PNG header rather than decoded.
    /// </summary>
    public enum RingtoneType
    {
        Ringtone = 1,
        Notification = 2,
        Alarm = 4,
        All = 7,
    }

    public static class RingtoneManager
    {
        /// <summary>The phone's default sound of that kind (a settings URI, as on Android).</summary>
        public static Android.Net.Uri GetDefaultUri(RingtoneType type)
        {
            switch (type)
            {
                case RingtoneType.Alarm: return Android.Net.Uri.Parse("content://settings/system/alarm_alert");
                case RingtoneType.Notification: return Android.Net.Uri.Parse("content://settings/system/notification_sound");
                // Any type other than Alarm or Notification gives the ringtone URI here, including
                // a value with none of the three bits, for which Android returns null.
                default: return Android.Net.Uri.Parse("content://settings/system/ringtone");
            }
        }
    }

    public enum AudioContentType
    {
        Unknown = 0,
        Speech = 1,
        Music = 2,
        Movie = 3,
        Sonification = 4,
    }

    public enum AudioUsageKind
    {
        Unknown = 0,
        Media = 1,
        VoiceCommunication = 2,
        Alarm = 4,
        Notification = 5,
        NotificationRingtone = 6,
    }

    [Flags]
    public enum AudioFlags
    {
        None = 0,
        AudibilityEnforced = 1,
        HwAvSync = 16,
        LowLatency = 256,
    }

    public sealed class AudioAttributes : Java.Lang.Object
    {
        private AudioAttributes(AudioContentType contentType, AudioUsageKind usage, AudioFlags flags)
        {
            ContentType = contentType;
            Usage = usage;
            Flags = flags;
        }

        public AudioContentType ContentType { get; }
        public AudioUsageKind Usage { get; }
        public AudioFlags Flags { get; }

        public sealed class Builder : Java.Lang.Object
        {
            private AudioContentType m_contentType;
            private AudioUsageKind m_usage;
            private AudioFlags m_flags;

            public Builder SetContentType(AudioContentType contentType)
            {
                m_contentType = contentType;
                return this;
            }

            public Builder SetUsage(AudioUsageKind usage)
            {
                m_usage = usage;
                return this;
            }

            public Builder SetFlags(AudioFlags flags)
            {
                m_flags |= flags;
                return this;
            }

            public AudioAttributes Build() => new AudioAttributes(m_contentType, m_usage, m_flags);
        }
    }
}

namespace Android.Graphics
{
    /// <summary>An ARGB colour.</summary>
    public struct Color
    {
        private readonly int m_argb;

        public Color(int argb)
        {
            m_argb = argb;
        }

        public static Color Red => Argb(255, 255, 0, 0);
        public static Color White => Argb(255, 255, 255, 255);
        public static Color Black => Argb(255, 0, 0, 0);

        public byte A => (byte)(m_argb >> 24);
        public byte R => (byte)(m_argb >> 16);
        public byte G => (byte)(m_argb >> 8);
        public byte B => (byte)m_argb;

        public static Color Argb(int alpha, int red, int green, int blue)
            => new Color(((alpha & 0xff) << 24) | ((red & 0xff) << 16) | ((green & 0xff) << 8) | (blue & 0xff));

        public static Color Rgb(int red, int green, int blue) => Argb(255, red, green, blue);

        public static implicit operator int(Color color) => color.m_argb;

        public override string ToString() => $"#{(uint)m_argb:X8}";
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
        FilterBitmap = 2,
        Dither = 4,
        UnderlineText = 8,
        StrikeThruText = 16,
        FakeBoldText = 32,
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }

    public static class BitmapFactory
    {
        /// <summary>Decodes a PNG drawable of the app (its size from the header); null when it is no image, as on Android.</summary>
        public static Bitmap DecodeResource(Resources res, int id)
        {
            try
            {
                using (var stream = res.OpenRawResource(id))
                {
                    return DecodeStream(stream);
                }
            }
            catch (Resources.NotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Only the 24-byte PNG header is read, for width and height, so any non-PNG stream gives
        /// null here, unlike Android, which also decodes JPEG, WebP, GIF and other formats.
        /// </summary>
        public static Bitmap DecodeStream(Stream stream)
        {
            var header = new byte[24];
            var read = 0;
            while (read < header.Length)
            {
                var n = stream.Read(header, read, header.Length - read);
                if (n <= 0) break;
                read += n;
            }
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (read < header.Length) return null;
            for (var i = 0; i < signature.Length; i++)
                if (header[i] != signature[i]) return null;
            int BigEndian(int offset) => (header[offset] << 24) | (header[offset + 1] << 16) | (header[offset + 2] << 8) | header[offset + 3];
            return new Bitmap(BigEndian(16), BigEndian(20));
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionRequestIgnoreBatteryOptimizations = "android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS";
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
    }

    public class ViewGroup : View
    {
    }
}

namespace Android.Widget
{
    /// <summary>A text on the screen; the device shows underlined text as _text_.</summary>
    public class TextView : Android.Views.View
    {
        public string Text { get; set; }

        public Android.Graphics.PaintFlags PaintFlags { get; set; } = Android.Graphics.PaintFlags.AntiAlias;
    }
}
