// Stand-in for the Android system itself (what Mono.Android's classes talk to on a phone): it installs the
// app (reads the manifest attributes of the app assembly: [Activity], [Service], [BroadcastReceiver],
// [IntentFilter]), runs its activities with their lifecycle on the main thread (Android.OS.Looper), delivers
// broadcasts and push messages, serves the application context (package name, data folder, assets,
// resources, system services) and handles the intents meant for the phone's own apps (dialler, SMS,
// settings, browser). What the app asks of the phone is recorded in PhoneState as "[phone] ..." events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Net;
using Android.OS;
using Android.Telephony;
using Android.Util;
using Firebase.Messaging;

namespace PhoneStandIn
{
    public sealed class AndroidPhone
    {
        private static readonly object s_bootLock = new object();

        private readonly List<Activity> m_stack = new List<Activity>();
        private readonly Queue<Action> m_operations = new Queue<Action>();
        private readonly Dictionary<Type, Service> m_services = new Dictionary<Type, Service>();
        private bool m_operating;
        private PhoneContext m_context;

        private AndroidPhone(Assembly appAssembly)
        {
            AppAssembly = appAssembly;
            PackageName = appAssembly.GetName().Name.ToLowerInvariant();
            DataFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                PackageName);
            Directory.CreateDirectory(DataFolder);
            MainLooper = Looper.MainLooper;
        }

        /// <summary>The phone the app is installed on, null before <see cref="Boot"/>.</summary>
        public static AndroidPhone Current { get; private set; }

        /// <summary>
        /// Installs the app of that assembly on the phone (once per process) and makes its application context;
        /// the data folder is LocalApplicationData/&lt;package&gt; (from HOME), assets and resources lie beside the
        /// program (Assets/, res/).
        /// </summary>
        public static AndroidPhone Boot(Assembly appAssembly)
        {
            lock (s_bootLock)
            {
                if (Current != null)
                {
                    if (Current.AppAssembly != appAssembly) throw new InvalidOperationException("Another app is installed on this phone: " + Current.AppAssembly.GetName().Name);
                    return Current;
                }
                var phone = new AndroidPhone(appAssembly);
                Current = phone;
                phone.MainLooper.Invoke(() =>
                {
                    phone.m_context = new PhoneContext(phone);
                    var application = new Application();
                    application.Attach(phone.m_context);
                    phone.Application = application;
                    Application.Context = application;
                });
                return phone;
            }
        }

        /// <summary>Records what the app asked of the phone ("[phone] kind: detail").</summary>
        public static void Record(string kind, string detail) => PhoneState.Request(kind, detail);

        public Assembly AppAssembly { get; }

        public string PackageName { get; }

        /// <summary>The app's private folder (settings of the phone's services, logcat, push token).</summary>
        public string DataFolder { get; }

        public Looper MainLooper { get; }

        public Application Application { get; private set; }

        public Context AppContext => Application;

        public AlarmManager Alarms => m_context.Alarms;
        public PowerManager Power => m_context.Power;
        public NotificationManager Notifications => m_context.Notifications;
        public TelephonyManager Telephony => m_context.Telephony;
        public ConnectivityManager Connectivity => m_context.Connectivity;

        /// <summary>The activities of the app's task, bottom first.</summary>
        public IReadOnlyList<Activity> Activities => MainLooper.Invoke(() => m_stack.ToList());

        /// <summary>The activity the user sees (resumed), null while the app is in the background.</summary>
        public Activity TopActivity
        {
            get
            {
                lock (m_stack)
                {
                    var top = m_stack.LastOrDefault();
                    return top != null && top.IsResumed ? top : null;
                }
            }
        }

        public void RunOnMainThread(Action action)
        {
            if (MainLooper.IsCurrentThread) action();
            else MainLooper.Post(action);
        }

        /// <summary>The user taps the app's icon: the activity marked MainLauncher starts (or the task comes to the front).</summary>
        public void LaunchApp()
        {
            var launcher = FindComponents<ActivityAttribute>().Where(c => c.Attribute.MainLauncher).Select(c => c.Type).FirstOrDefault()
                ?? throw new InvalidOperationException("The app has no activity with MainLauncher = true");
            MainLooper.Invoke(() =>
            {
                lock (m_stack)
                {
                    if (m_stack.Count > 0)
                    {
                        Schedule(() => BringToFront());
                        return;
                    }
                }
                var intent = new Intent(AppContext, launcher).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).AddFlags(ActivityFlags.NewTask);
                StartActivity(AppContext, intent);
            });
        }

        /// <summary>Starts an activity of the app (explicit intent) or hands the intent to the phone's apps.</summary>
        public void StartActivity(Context from, Intent intent)
        {
            if (intent == null) throw new ArgumentNullException(nameof(intent));
            if (intent.Component != null)
            {
                if (!typeof(Activity).IsAssignableFrom(intent.Component) || intent.Component.GetCustomAttribute<ActivityAttribute>() == null)
                    throw new ActivityNotFoundException($"Unable to find explicit activity class {intent.Component.FullName}; have you declared this activity in your AndroidManifest.xml?");
                if (!(from is Activity) && (intent.Flags & ActivityFlags.NewTask) == 0)
                    throw new AndroidRuntimeException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");
            }
            var copy = new Intent(intent);
            if (copy.Component == null)
            {
                HandleSystemIntent(copy);
                return;
            }
            RunOnMainThread(() => Schedule(() => Launch(copy)));
        }

        /// <summary>Delivers a broadcast: an explicit one to its receiver, an implicit one to every receiver whose filter lists the action.</summary>
        public void SendBroadcast(Intent intent)
        {
            var copy = new Intent(intent);
            var receivers = copy.Component != null
                ? new List<Type> { copy.Component }
                : FindComponents<BroadcastReceiverAttribute>()
                    .Where(c => c.Type.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(copy.Action)))
                    .Select(c => c.Type)
                    .ToList();
            foreach (var type in receivers)
            {
                if (!typeof(BroadcastReceiver).IsAssignableFrom(type) || type.GetCustomAttribute<BroadcastReceiverAttribute>() == null)
                    throw new InvalidOperationException($"{type.FullName} is no receiver declared in the manifest");
                RunOnMainThread(() =>
                {
                    Android.Util.Log.Info("ActivityManager", $"Broadcast {copy} to {type.Name}");
                    var receiver = (BroadcastReceiver)Activator.CreateInstance(type);
                    receiver.OnReceive(AppContext, copy);
                });
            }
        }

        /// <summary>The phone has (re)started: BOOT_COMPLETED goes to the receivers registered for it. Returns how many.</summary>
        public int SendBootCompleted()
        {
            var count = FindComponents<BroadcastReceiverAttribute>()
                .Count(c => c.Type.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(Intent.ActionBootCompleted)));
            SendBroadcast(new Intent(Intent.ActionBootCompleted));
            return count;
        }

        /// <summary>The Back key: the activity on top handles it (by default it closes).</summary>
        public void PressBack()
        {
            MainLooper.Invoke(() =>
            {
                var top = TopActivity ?? throw new InvalidOperationException("The app is not in the foreground");
                top.OnBackPressed();
            });
        }

        /// <summary>The Home key: the app goes to the background (its activity is paused and stopped).</summary>
        public void PressHome()
        {
            MainLooper.Invoke(() => Schedule(() =>
            {
                var top = TopActivity;
                if (top == null) return;
                Pause(top);
                Stop(top);
            }));
        }

        /// <summary>The app is closed (swiped away from the recent apps): all its activities are destroyed, the process stays.</summary>
        public void CloseApp()
        {
            MainLooper.Invoke(() => Schedule(() =>
            {
                List<Activity> all;
                lock (m_stack) all = m_stack.ToList();
                foreach (var activity in Enumerable.Reverse(all)) Destroy(activity);
            }));
        }

        /// <summary>The app's messaging service (the service whose filter lists MESSAGING_EVENT), created once.</summary>
        public FirebaseMessagingService GetMessagingService()
        {
            var type = FindComponents<ServiceAttribute>()
                .Where(c => typeof(FirebaseMessagingService).IsAssignableFrom(c.Type)
                    && c.Type.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(FirebaseMessagingService.MessagingEventAction)))
                .Select(c => c.Type)
                .FirstOrDefault();
            if (type == null) return null;
            lock (m_services)
            {
                if (!m_services.TryGetValue(type, out var service))
                {
                    service = (Service)Activator.CreateInstance(type);
                    service.Attach(AppContext);
                    m_services[type] = service;
                }
                return (FirebaseMessagingService)service;
            }
        }

        /// <summary>A push message arrives: the app's messaging service gets it on a worker thread, as from Google Play services.</summary>
        public Task DeliverPush(RemoteMessage message)
        {
            Record("push", "message received (" + string.Join(", ", message.Data.Select(p => p.Key + "=" + p.Value)) + ")");
            var service = GetMessagingService() ?? throw new InvalidOperationException("The app has no messaging service");
            return Task.Run(() => service.OnMessageReceived(message));
        }

        /// <summary>Sends the alarms that are due (all of them with <paramref name="all"/>); returns how many.</summary>
        public int FireAlarms(bool all) => Alarms.Fire(all);

        /// <summary>What a sound URI plays, for the screen: a resource of the app by name, else the URI.</summary>
        public static string DescribeSound(Android.Net.Uri sound)
        {
            var phone = Current;
            if (phone != null && sound.Scheme == ContentResolver.SchemeAndroidResource && int.TryParse(sound.LastPathSegment, out var id))
            {
                try
                {
                    return phone.AppContext.Resources.GetResourceName(id);
                }
                catch (Resources.NotFoundException)
                {
                }
            }
            return sound.ToString();
        }

        internal void OnActivityFinished(Activity activity)
        {
            RunOnMainThread(() => Schedule(() => Destroy(activity)));
        }

        private IEnumerable<(Type Type, T Attribute)> FindComponents<T>() where T : Attribute
        {
            return AppAssembly.GetTypes()
                .Select(t => (Type: t, Attribute: t.GetCustomAttribute<T>()))
                .Where(c => c.Attribute != null && !c.Type.IsAbstract);
        }

        /// <summary>
        /// Runs a change of the activity stack on the main thread after the one in progress (like Android, an activity
        /// started from OnCreate starts after that OnCreate returned).
        /// </summary>
        private void Schedule(Action operation)
        {
            m_operations.Enqueue(operation);
            if (m_operating) return;
            m_operating = true;
            try
            {
                while (m_operations.Count > 0) m_operations.Dequeue()();
            }
            finally
            {
                m_operating = false;
                m_operations.Clear();
            }
        }

        private void Launch(Intent intent)
        {
            var type = intent.Component;
            var manifest = type.GetCustomAttribute<ActivityAttribute>();
            Activity top;
            lock (m_stack) top = m_stack.LastOrDefault();
            var singleTop = manifest.LaunchMode != LaunchMode.Multiple || (intent.Flags & ActivityFlags.SingleTop) != 0;
            if (top != null && top.GetType() == type && singleTop && !top.IsFinishing)
            {
                DeliverNewIntent(top, intent);
                return;
            }
            Activity existing;
            lock (m_stack) existing = m_stack.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
            if (existing != null && (manifest.LaunchMode == LaunchMode.SingleTask || manifest.LaunchMode == LaunchMode.SingleInstance || (intent.Flags & ActivityFlags.ClearTop) != 0))
            {
                List<Activity> above;
                lock (m_stack) above = m_stack.Skip(m_stack.IndexOf(existing) + 1).ToList();
                foreach (var activity in Enumerable.Reverse(above)) Destroy(activity);
                DeliverNewIntent(existing, intent);
                return;
            }

            if (top != null) Pause(top);
            Android.Util.Log.Info("ActivityManager", $"START {intent}");
            var created = (Activity)Activator.CreateInstance(type);
            created.Attach(AppContext, intent);
            lock (m_stack) m_stack.Add(created);
            try
            {
                created.PerformCreate(null);
                if (created.IsFinishing)
                {
                    Destroy(created);
                    return;
                }
                Start(created);
                Resume(created);
            }
            catch
            {
                // The app stopped: the activity that failed does not stay on the stack.
                created.IsResumed = false;
                lock (m_stack) m_stack.Remove(created);
                throw;
            }
            if (top != null && !top.IsFinishing)
            {
                Stop(top);
                if (top.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true) top.Finish();
            }
        }

        private void DeliverNewIntent(Activity activity, Intent intent)
        {
            var wasResumed = activity.IsResumed;
            if (wasResumed) Pause(activity);
            activity.PerformNewIntent(intent);
            Start(activity);
            Resume(activity);
        }

        private void BringToFront()
        {
            Activity top;
            lock (m_stack) top = m_stack.LastOrDefault();
            if (top == null || top.IsResumed) return;
            Start(top);
            Resume(top);
        }

        private void Pause(Activity activity)
        {
            if (!activity.IsResumed) return;
            activity.IsResumed = false;
            activity.PerformPause();
        }

        private void Stop(Activity activity)
        {
            if (!activity.IsStarted) return;
            activity.IsStarted = false;
            activity.PerformStop();
        }

        private void Start(Activity activity)
        {
            if (activity.IsStarted) return;
            activity.IsStarted = true;
            activity.PerformStart();
        }

        private void Resume(Activity activity)
        {
            activity.PerformResume();
            activity.IsResumed = true;
        }

        private void Destroy(Activity activity)
        {
            bool wasTop;
            lock (m_stack)
            {
                if (!m_stack.Contains(activity)) return;
                wasTop = m_stack.LastOrDefault() == activity;
            }
            var wasVisible = activity.IsResumed;
            Pause(activity);
            Stop(activity);
            activity.PerformDestroy();
            activity.IsDestroyed = true;
            Activity below;
            lock (m_stack)
            {
                m_stack.Remove(activity);
                below = m_stack.LastOrDefault();
            }
            if (wasTop && wasVisible && below != null) BringToFront();
        }

        /// <summary>Intents for the phone's own apps (no component): dialler, SMS app, settings, browser, maps.</summary>
        private void HandleSystemIntent(Intent intent)
        {
            var data = intent.Data;
            switch (intent.Action)
            {
                case Intent.ActionCall when data?.Scheme == "tel":
                    Telephony.Dial(data.SchemeSpecificPart);
                    return;
                case Intent.ActionDial when data?.Scheme == "tel":
                    Record("call", "dialler opened with " + data.SchemeSpecificPart);
                    return;
                case Intent.ActionSendto when data?.Scheme == "smsto" || data?.Scheme == "sms":
                    Record("sms", $"SMS app opened to {(string.IsNullOrEmpty(data.SchemeSpecificPart) ? "(nobody)" : data.SchemeSpecificPart)}: {intent.GetStringExtra("sms_body")}");
                    return;
                case Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations when data?.Scheme == "package":
                    // The system asks the user; the phone's user allows it.
                    Power.SetIgnoringBatteryOptimizations(data.SchemeSpecificPart, true);
                    Record(PhoneRequest.Permission, $"battery optimisation: {data.SchemeSpecificPart} may run in the background (allowed)");
                    return;
                case Intent.ActionView when data?.Scheme == "http" || data?.Scheme == "https":
                    Record(PhoneRequest.Url, data.ToString());
                    return;
                case Intent.ActionView when data?.Scheme == "geo":
                    Record(PhoneRequest.Map, data.ToString());
                    return;
            }
            throw new ActivityNotFoundException("No Activity found to handle " + intent);
        }

        /// <summary>The application's base context: the phone's services, the package's files.</summary>
        private sealed class PhoneContext : Context
        {
            private readonly AndroidPhone m_phone;
            private readonly AssetManager m_assets;
            private readonly Resources m_resources;
            private readonly ContentResolver m_resolver;
            private readonly PackageManager m_packageManager;

            public PhoneContext(AndroidPhone phone)
            {
                m_phone = phone;
                var programFolder = AppDomain.CurrentDomain.BaseDirectory;
                m_assets = new AssetManager(Path.Combine(programFolder, "Assets"));
                m_resources = new Resources(Path.Combine(programFolder, "res"), phone.AppAssembly);
                m_resolver = new ContentResolver(m_resources);
                m_packageManager = new PackageManager(phone);
                Alarms = new AlarmManager();
                Power = new PowerManager();
                Notifications = new NotificationManager();
                Telephony = new TelephonyManager();
                Connectivity = new ConnectivityManager();
            }

            public AlarmManager Alarms { get; }
            public PowerManager Power { get; }
            public NotificationManager Notifications { get; }
            public TelephonyManager Telephony { get; }
            public ConnectivityManager Connectivity { get; }

            public override string PackageName => m_phone.PackageName;
            public override AssetManager Assets => m_assets;
            public override PackageManager PackageManager => m_packageManager;
            public override Resources Resources => m_resources;
            public override ContentResolver ContentResolver => m_resolver;
            public override Context ApplicationContext => m_phone.Application;
            public override Java.IO.File FilesDir => new Java.IO.File(m_phone.DataFolder);

            public override Java.Lang.Object GetSystemService(string name)
            {
                switch (name)
                {
                    case AlarmService: return Alarms;
                    case PowerService: return Power;
                    case NotificationService: return Notifications;
                    case TelephonyService: return Telephony;
                    case ConnectivityService: return Connectivity;
                    default: return null;
                }
            }

            public override void StartActivity(Intent intent) => m_phone.StartActivity(this, intent);

            public override void SendBroadcast(Intent intent) => m_phone.SendBroadcast(intent);
        }
    }
}

namespace Android.Content
{
    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message)
            : base(message)
        {
        }
    }
}

namespace Android.Util
{
    public class AndroidRuntimeException : Exception
    {
        public AndroidRuntimeException(string message)
            : base(message)
        {
        }
    }
}
