// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init(Context, Bundle) starting the headless platform
// (Forms.Init) on the phone's main thread, the effects an app exports, FormsAppCompatActivity
// (LoadApplication, the Forms application's start/sleep/resume following the activity, the Back key) and
// PlatformEffect.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using PhoneStandIn;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static partial class Forms
    {
        private static readonly HashSet<Assembly> s_effectAssemblies = new HashSet<Assembly>();

        /// <summary>The activity Forms was started with.</summary>
        public static global::Android.Content.Context Context { get; private set; }

        /// <summary>
        /// Starts Forms for an Android activity: the headless platform, with main-thread work and timers on the
        /// phone's main thread (Looper.MainLooper) as on Android, and the effects the activity's assembly exports.
        /// </summary>
        public static void Init(global::Android.Content.Context activity, Bundle bundle)
        {
            if (activity == null) throw new ArgumentNullException(nameof(activity));
            Init();
            lock (s_lock)
            {
                if (!(Device.PlatformServices is AndroidPlatformServices))
                    Device.PlatformServices = new AndroidPlatformServices(Device.PlatformServices, Looper.MainLooper);
                Context = activity;
                RegisterExportedEffects(activity.GetType().Assembly);
            }
        }

        /// <summary>[assembly: ExportEffect] of an assembly, under its [assembly: ResolutionGroupName].</summary>
        private static void RegisterExportedEffects(Assembly assembly)
        {
            if (!s_effectAssemblies.Add(assembly)) return;
            // The group's name is internal to the attribute: read it from the attribute's constructor argument.
            var group = assembly.GetCustomAttributesData().FirstOrDefault(a => a.AttributeType == typeof(ResolutionGroupNameAttribute));
            var effects = assembly.GetCustomAttributes<ExportEffectAttribute>().ToArray();
            if (group == null || effects.Length == 0) return;
            Registrar.RegisterEffects((string)group.ConstructorArguments[0].Value, effects);
        }
    }
}

namespace PhoneStandIn
{
    /// <summary>
    /// The headless platform's services, except that main-thread work and timer callbacks are posted to the
    /// phone's main thread, and the animation ticker ticks there.
    /// </summary>
    internal sealed class AndroidPlatformServices : IPlatformServices
    {
        private readonly IPlatformServices m_headless;
        private readonly Looper m_looper;

        public AndroidPlatformServices(IPlatformServices headless, Looper looper)
        {
            m_headless = headless;
            m_looper = looper;
        }

        public bool IsInvokeRequired => !m_looper.IsCurrentThread;

        public string RuntimePlatform => m_headless.RuntimePlatform;

        public OSAppTheme RequestedTheme => m_headless.RequestedTheme;

        /// <summary>Like a Handler on the main looper: always queued, also when called on the main thread.</summary>
        public void BeginInvokeOnMainThread(Action action) => m_looper.Post(action);

        public Ticker CreateTicker() => new LooperTicker(m_looper);

        public Assembly[] GetAssemblies() => m_headless.GetAssemblies();

        public string GetHash(string input) => m_headless.GetHash(input);

#pragma warning disable CS0618 // obsolete in Forms, still part of the interface
        public string GetMD5Hash(string input) => m_headless.GetMD5Hash(input);
#pragma warning restore CS0618

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => m_headless.GetNamedSize(size, targetElementType, useOldSizes);

        public Color GetNamedColor(string name) => m_headless.GetNamedColor(name);

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => m_headless.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => m_headless.GetUserStoreForApplication();

        public void OpenUriAction(Uri uri) => m_headless.OpenUriAction(uri);

        /// <summary>Calls back on the main thread every interval while the callback returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => m_looper.Post(() =>
            {
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else timer.Dispose();
            }));
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => m_headless.QuitApplication();

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            => m_headless.GetNativeSize(view, widthConstraint, heightConstraint);

        /// <summary>Animation frames (about 60 a second) on the main thread, as Android's Choreographer gives them.</summary>
        private sealed class LooperTicker : Ticker
        {
            private const int c_frameMilliseconds = 16;

            private readonly Looper m_looper;
            private Timer m_timer;
            private int m_framePending;

            public LooperTicker(Looper looper)
            {
                m_looper = looper;
            }

            protected override void EnableTimer()
            {
                lock (this)
                {
                    if (m_timer == null) m_timer = new Timer(_ => PostFrame(), null, c_frameMilliseconds, c_frameMilliseconds);
                }
            }

            protected override void DisableTimer()
            {
                lock (this)
                {
                    m_timer?.Dispose();
                    m_timer = null;
                }
            }

            private void PostFrame()
            {
                // One frame at a time: a busy main thread skips frames instead of queueing them.
                if (Interlocked.Exchange(ref m_framePending, 1) != 0) return;
                m_looper.Post(() =>
                {
                    Interlocked.Exchange(ref m_framePending, 0);
                    SendSignals();
                });
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>An effect of the Android platform: works on the native view of the element.</summary>
    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, global::Android.Views.View>
    {
    }

    /// <summary>
    /// The activity that hosts a Forms application: shows its pages on the phone's screen (PhoneScreen), tells it
    /// when it starts, goes to sleep and resumes, and gives it the Back key first.
    /// </summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application m_application;
        private bool m_startSent;
        private bool m_stopped;

        protected void LoadApplication(Application application)
        {
            m_application = application ?? throw new ArgumentNullException(nameof(application));
            global::Xamarin.Forms.Application.SetCurrentApplication(application);
            PhoneScreen.Attach(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (m_application == null) return;
            if (!m_startSent)
            {
                m_startSent = true;
                m_application.SendStart();
            }
            else if (m_stopped)
            {
                m_application.SendResume();
            }
            m_stopped = false;
        }

        protected override void OnStop()
        {
            base.OnStop();
            m_stopped = true;
            m_application?.SendSleep();
        }

        /// <summary>
        /// An open dialog closes, else the pages handle the key (back in a navigation, close the flyout or a modal
        /// page); when nothing does, the app goes to the background.
        /// </summary>
        public override void OnBackPressed()
        {
            if (m_application != null && PhoneScreen.PressBack()) return;
            MoveTaskToBack(true);
        }
    }
}
