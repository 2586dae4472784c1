// Stand-in for Mono.Android's Android.App: the application context, activities and services with their
// lifecycle (run by the phone, Android.Runtime.AndroidPhone), the manifest attributes the phone reads,
// AlarmManager keeping the app's scheduled broadcasts, pending intents, and notifications with their
// channels, shown on the phone's screen.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using PhoneStandIn;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        public Application()
            : base(null)
        {
        }

        internal void Attach(Context baseContext) => AttachBaseContext(baseContext);

        /// <summary>The application context of the running app (set by the phone when it boots the app).</summary>
        public static Context Context { get; internal set; }
    }

    public class Activity : ContextWrapper
    {
        private bool m_baseCalled;

        public Activity()
            : base(null)
        {
        }

        public Intent Intent { get; set; }

        public Application Application => AndroidPhone.Current?.Application;

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed { get; internal set; }

        /// <summary>Between OnResume and OnPause: the activity the user sees.</summary>
        public bool IsResumed { get; internal set; }

        /// <summary>Between OnStart and OnStop: the activity is visible.</summary>
        public bool IsStarted { get; internal set; }

        internal void Attach(Context baseContext, Intent intent)
        {
            AttachBaseContext(baseContext);
            Intent = intent;
        }

        protected virtual void OnCreate(Bundle savedInstanceState) => m_baseCalled = true;
        protected virtual void OnStart() => m_baseCalled = true;
        protected virtual void OnResume() => m_baseCalled = true;
        protected virtual void OnPause() => m_baseCalled = true;
        protected virtual void OnStop() => m_baseCalled = true;
        protected virtual void OnDestroy() => m_baseCalled = true;
        protected virtual void OnNewIntent(Intent intent) => m_baseCalled = true;

        public virtual void OnBackPressed() => Finish();

        /// <summary>Closes the activity; the phone pauses, stops and destroys it and shows the one below.</summary>
        public void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            AndroidPhone.Current?.OnActivityFinished(this);
        }

        public override void StartActivity(Intent intent) => AndroidPhone.Current.StartActivity(this, intent);

        /// <summary>Sends the app's task to the background (as the Home key does); the activity stays.</summary>
        public bool MoveTaskToBack(bool nonRoot)
        {
            // nonRoot is ignored and true is always returned, unlike Android, where a non-root
            // activity with nonRoot false leaves its task in place and the call returns false.
            AndroidPhone.Current.PressHome();
            return true;
        }

        public void RunOnUiThread(Action action) => AndroidPhone.Current.RunOnMainThread(action);

        // Lifecycle calls made by the phone; like Android it insists that the overrides call the base.
        internal void PerformCreate(Bundle state) => Perform(() => OnCreate(state), nameof(OnCreate));
        internal void PerformStart() => Perform(OnStart, nameof(OnStart));
        internal void PerformResume() => Perform(OnResume, nameof(OnResume));
        internal void PerformPause() => Perform(OnPause, nameof(OnPause));
        internal void PerformStop() => Perform(OnStop, nameof(OnStop));
        internal void PerformDestroy() => Perform(OnDestroy, nameof(OnDestroy));
        internal void PerformNewIntent(Intent intent) => Perform(() => OnNewIntent(intent), nameof(OnNewIntent));

        private void Perform(Action call, string name)
        {
            m_baseCalled = false;
            call();
            if (!m_baseCalled)
                throw new SuperNotCalledException($"Activity {GetType().Name} did not call through to super.{name}()");
        }
    }

    public class SuperNotCalledException : Exception
    {
        public SuperNotCalledException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Unlike Mono.Android's Service, this stub has no lifecycle callbacks such as OnCreate,
    /// OnStartCommand or OnBind to override.
    /// </summary>
    public class Service : ContextWrapper
    {
        public Service()
            : base(null)
        {
        }

        internal void Attach(Context baseContext) => AttachBaseContext(baseContext);
    }

    /// <summary>Manifest entry of an activity; the phone reads MainLauncher, NoHistory and LaunchMode.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
        public string Name { get; set; }
        public string Permission { get; set; }
    }

    /// <summary>Manifest intent filter of an activity, service or receiver; the phone delivers matching actions.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public int Priority { get; set; }
    }

    public enum AlarmType
    {
        RtcWakeup = 0,
        Rtc = 1,
        ElapsedRealtimeWakeup = 2,
        ElapsedRealtime = 3,
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        NoCreate = 0x20000000,
        CancelCurrent = 0x10000000,
        UpdateCurrent = 0x08000000,
        Immutable = 0x04000000,
        Mutable = 0x02000000,
    }

    /// <summary>
    /// An intent handed to the phone to be sent later (by an alarm, a notification tap). Like on Android, asking
    /// again for the same kind, request code and intent (filterEquals) gives the same pending intent.
    /// </summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        internal enum Kind { Activity, Broadcast, Service }

        private static readonly List<PendingIntent> s_active = new List<PendingIntent>();

        private PendingIntent(Kind kind, int requestCode, Intent intent, Intent[] intents)
        {
            PendingKind = kind;
            RequestCode = requestCode;
            Intent = intent;
            Intents = intents;
        }

        internal Kind PendingKind { get; }
        internal int RequestCode { get; }
        internal Intent Intent { get; private set; }
        internal Intent[] Intents { get; private set; }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => Get(Kind.Broadcast, requestCode, new[] { intent }, flags);

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => Get(Kind.Activity, requestCode, new[] { intent }, flags);

        /// <summary>
        /// Neither Immutable nor Mutable is required here, whereas Android 12 and later throw
        /// IllegalArgumentException when an app targeting them passes neither. OneShot is not kept
        /// in any state, so the pending intent can be sent any number of times.
        /// </summary>
        internal static PendingIntent Get(Kind kind, int requestCode, Intent[] intents, PendingIntentFlags flags)
        {
            var copies = intents.Select(i => new Intent(i)).ToArray();
            var last = copies[copies.Length - 1];
            lock (s_active)
            {
                var existing = s_active.FirstOrDefault(p => p.PendingKind == kind && p.RequestCode == requestCode && p.Intent.FilterEquals(last));
                if (existing != null && (flags & PendingIntentFlags.CancelCurrent) != 0)
                {
                    s_active.Remove(existing);
                    existing = null;
                }
                if (existing != null)
                {
                    // UpdateCurrent swaps in the whole new intents here, while Android keeps the
                    // stored intent and replaces only its extras.
                    if ((flags & PendingIntentFlags.UpdateCurrent) != 0)
                    {
                        existing.Intent = last;
                        existing.Intents = copies;
                    }
                    return existing;
                }
                if ((flags & PendingIntentFlags.NoCreate) != 0) return null;
                var created = new PendingIntent(kind, requestCode, last, copies);
                s_active.Add(created);
                return created;
            }
        }

        public void Cancel()
        {
            // Cancel only takes the object out of the lookup list, so Send on it still works here,
            // while Android throws CanceledException for a cancelled pending intent.
            lock (s_active) s_active.Remove(this);
        }

        /// <summary>Performs the operation: starts the activities or sends the broadcast.</summary>
        public void Send()
        {
            var phone = AndroidPhone.Current;
            switch (PendingKind)
            {
                case Kind.Activity:
                    foreach (var intent in Intents)
                    {
                        var copy = new Intent(intent);
                        copy.AddFlags(ActivityFlags.NewTask);
                        phone.StartActivity(phone.AppContext, copy);
                    }
                    break;
                case Kind.Broadcast:
                    phone.SendBroadcast(new Intent(Intent));
                    break;
                default:
                    throw new InvalidOperationException("Services are not started through pending intents here");
            }
        }

        public override string ToString() => $"PendingIntent {{ {PendingKind} {RequestCode} {Intent} }}";
    }

    /// <summary>Builds the back stack for an activity started from a notification.</summary>
    public sealed class TaskStackBuilder : Java.Lang.Object
    {
        private readonly List<Intent> m_intents = new List<Intent>();

        private TaskStackBuilder()
        {
        }

        public static TaskStackBuilder Create(Context context) => new TaskStackBuilder();

        public TaskStackBuilder AddNextIntent(Intent intent)
        {
            m_intents.Add(intent);
            return this;
        }

        public PendingIntent GetPendingIntent(int requestCode, PendingIntentFlags flags)
        {
            if (m_intents.Count == 0) throw new InvalidOperationException("No intents added to TaskStackBuilder; cannot getPendingIntent");
            return PendingIntent.Get(PendingIntent.Kind.Activity, requestCode, m_intents.ToArray(), flags);
        }
    }

    /// <summary>
    /// Keeps the alarms the app schedules (one per pending intent, a new Set replaces it). The phone fires an
    /// alarm when its time has come (AndroidPhone.FireDueAlarms) or when the device is told to.
    /// </summary>
    public class AlarmManager : Java.Lang.Object
    {
        private readonly Dictionary<PendingIntent, Alarm> m_alarms = new Dictionary<PendingIntent, Alarm>();

        internal AlarmManager()
        {
        }

        public class Alarm
        {
            internal Alarm(AlarmType type, long triggerAtMillis, PendingIntent operation)
            {
                Type = type;
                TriggerAtMillis = triggerAtMillis;
                Operation = operation;
            }

            public AlarmType Type { get; }
            public long TriggerAtMillis { get; }
            public PendingIntent Operation { get; }

            /// <summary>Milliseconds until it fires (negative: due).</summary>
            public long DueInMillis => TriggerAtMillis - (Type == AlarmType.ElapsedRealtime || Type == AlarmType.ElapsedRealtimeWakeup
                ? SystemClock.ElapsedRealtime()
                : DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());

            public string Target => Operation.Intent.Component?.Name ?? Operation.Intent.Action;
        }

        /// <summary>
        /// The trigger time is kept exactly as given, while Android treats Set as inexact from API
        /// 19 on and may deliver later. SetExactAndAllowWhileIdle likewise ignores idle rules here.
        /// </summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            if (operation == null) throw new ArgumentNullException(nameof(operation));
            lock (m_alarms) m_alarms[operation] = new Alarm(type, triggerAtMillis, operation);
        }

        public void SetExactAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation) => Set(type, triggerAtMillis, operation);

        public void Cancel(PendingIntent operation)
        {
            lock (m_alarms) m_alarms.Remove(operation);
        }

        /// <summary>The alarms set, soonest first.</summary>
        public IReadOnlyList<Alarm> Alarms
        {
            get
            {
                lock (m_alarms) return m_alarms.Values.OrderBy(a => a.DueInMillis).ToList();
            }
        }

        /// <summary>Removes and sends the alarms that are due (all of them when <paramref name="all"/>); returns how many.</summary>
        public int Fire(bool all)
        {
            List<Alarm> due;
            lock (m_alarms)
            {
                due = m_alarms.Values.Where(a => all || a.DueInMillis <= 0).OrderBy(a => a.DueInMillis).ToList();
                foreach (var alarm in due) m_alarms.Remove(alarm.Operation);
            }
            foreach (var alarm in due) alarm.Operation.Send();
            return due.Count;
        }
    }

    [Flags]
    public enum NotificationFlags
    {
        ShowLights = 1,
        OngoingEvent = 2,
        Insistent = 4,
        OnlyAlertOnce = 8,
        AutoCancel = 16,
        NoClear = 32,
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2,
        Lights = 4,
        All = -1,
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5,
    }

    public enum NotificationVisibility
    {
        Secret = -1,
        Private = 0,
        Public = 1,
    }

    public class Notification : Java.Lang.Object
    {
        public NotificationFlags Flags { get; set; }
        public string ChannelId { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public string Category { get; internal set; }
        public int SmallIcon { get; internal set; }
        public Android.Net.Uri Sound { get; internal set; }
        public int Defaults { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, Java.Lang.ICharSequence name, NotificationImportance importance)
        {
            Id = id;
            Name = name?.ToString();
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
        public int LightColor { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public bool LightsEnabled { get; private set; }
        public bool VibrationEnabled { get; private set; }
        public long[] VibrationPattern { get; private set; }
        /// <summary>
        /// A new channel has no sound here, unlike Android, where it plays the default notification
        /// sound until SetSound replaces it.
        /// </summary>
        public Android.Net.Uri Sound { get; private set; }
        public Android.Media.AudioAttributes AudioAttributes { get; private set; }

        public void EnableLights(bool lights) => LightsEnabled = lights;
        public void EnableVibration(bool vibration) => VibrationEnabled = vibration;

        public void SetVibrationPattern(long[] pattern)
        {
            VibrationPattern = pattern;
            VibrationEnabled = pattern != null && pattern.Length > 0;
        }

        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes)
        {
            Sound = sound;
            AudioAttributes = audioAttributes;
        }
    }

    /// <summary>The phone's notification shade: what is posted is shown on the device's screen.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        private readonly Dictionary<string, NotificationChannel> m_channels = new Dictionary<string, NotificationChannel>();
        private readonly Dictionary<string, NotificationChannel> m_deletedChannels = new Dictionary<string, NotificationChannel>();
        private readonly Dictionary<int, Notification> m_posted = new Dictionary<int, Notification>();

        internal NotificationManager()
        {
        }

        public static NotificationManager FromContext(Context context) => (NotificationManager)context.GetSystemService(Context.NotificationService);

        /// <summary>
        /// Android lets a repeated call update an existing channel's name and description and lower
        /// its importance, but this stub ignores the new channel entirely when the id exists.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (m_channels)
            {
                // As on Android, an existing channel keeps its settings, and a deleted one created
                // again with the same id gets its old settings back.
                if (!m_channels.ContainsKey(channel.Id)) m_channels[channel.Id] = m_deletedChannels.TryGetValue(channel.Id, out var old) ? old : channel;
            }
        }

        public void DeleteNotificationChannel(string channelId)
        {
            lock (m_channels)
            {
                if (m_channels.TryGetValue(channelId, out var deleted)) m_deletedChannels[channelId] = deleted;
                m_channels.Remove(channelId);
            }
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (m_channels) return m_channels.TryGetValue(channelId, out var c) ? c : null;
        }

        /// <summary>
        /// Posts the notification. From Android 8 on, one posted to a channel that does not exist is dropped
        /// (the phone says so); the channel decides sound and vibration.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            var channel = notification.ChannelId == null ? null : GetNotificationChannel(notification.ChannelId);
            if (channel == null && (int)Build.VERSION.SdkInt >= 26)
            {
                AndroidPhone.Record("notification", $"{id} not shown: no channel \"{notification.ChannelId}\"");
                return;
            }
            lock (m_posted) m_posted[id] = notification;
            AndroidPhone.Record("notification", $"{id}: {notification.Title} - {notification.Text}");
            // Channel importance plays no part here: sound and vibration are recorded even for a
            // Low or Min channel, where Android stays silent.
            var sound = channel != null ? channel.Sound : notification.Sound;
            if (sound != null)
                AndroidPhone.Record(PhoneRequest.Sound, $"{AndroidPhone.DescribeSound(sound)} for notification {id}{((notification.Flags & NotificationFlags.Insistent) != 0 ? ", repeating" : string.Empty)}");
            if (channel != null ? channel.VibrationEnabled : (notification.Defaults & (int)NotificationDefaults.Vibrate) != 0)
                AndroidPhone.Record(PhoneRequest.Vibration, "for notification " + id);
        }

        public void Cancel(int id)
        {
            bool removed;
            lock (m_posted) removed = m_posted.Remove(id);
            if (removed) AndroidPhone.Record("notification", $"{id} removed");
        }

        /// <summary>The notifications in the shade, by id.</summary>
        public IReadOnlyList<KeyValuePair<int, Notification>> Posted
        {
            get
            {
                lock (m_posted) return m_posted.OrderBy(p => p.Key).ToList();
            }
        }

        /// <summary>The user taps a notification: its content intent is sent, and an auto-cancel one goes away.</summary>
        public bool Tap(int id)
        {
            Notification notification;
            lock (m_posted)
            {
                if (!m_posted.TryGetValue(id, out notification)) return false;
                if ((notification.Flags & NotificationFlags.AutoCancel) != 0) m_posted.Remove(id);
            }
            notification.ContentIntent?.Send();
            return true;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024,
        UiMode = 512,
        SmallestScreenSize = 2048,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1,
    }
}
