// Stand-in for Mono.Android's Android.OS (Bundle, SystemClock, PowerManager with wake locks, Build, Process)
// and Android.Util (Log, the phone's log written to logcat.txt in the app's data folder).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PhoneStandIn;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        public void PutString(string key, string value) => m_values[key] = value;

        public string GetString(string key) => m_values.TryGetValue(key, out var v) ? v as string : null;

        public bool ContainsKey(string key) => m_values.ContainsKey(key);
    }

    public static class SystemClock
    {
        private static readonly Stopwatch s_sinceBoot = Stopwatch.StartNew();

        /// <summary>Milliseconds since the phone booted (here: since the program started).</summary>
        public static long ElapsedRealtime() => s_sinceBoot.ElapsedMilliseconds;

        public static long UptimeMillis() => s_sinceBoot.ElapsedMilliseconds;
    }

    [Flags]
    public enum WakeLockFlags
    {
        Partial = 1,
        ScreenDim = 6,
        ScreenBright = 10,
        Full = 26,
        AcquireCausesWakeup = 0x10000000,
        OnAfterRelease = 0x20000000,
    }

    public class PowerManager : Java.Lang.Object
    {
        private readonly HashSet<string> m_exemptFromOptimizations = new HashSet<string>();
        private int m_held;

        internal PowerManager()
        {
        }

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock(this, levelAndFlags, tag);

        /// <summary>Whether the user exempted the package from battery optimisation (Settings).</summary>
        public bool IsIgnoringBatteryOptimizations(string packageName)
        {
            lock (m_exemptFromOptimizations) return m_exemptFromOptimizations.Contains(packageName);
        }

        internal void SetIgnoringBatteryOptimizations(string packageName, bool exempt)
        {
            lock (m_exemptFromOptimizations)
            {
                if (exempt) m_exemptFromOptimizations.Add(packageName);
                else m_exemptFromOptimizations.Remove(packageName);
            }
        }

        /// <summary>Wake locks held at the moment.</summary>
        public int HeldWakeLocks => m_held;

        /// <summary>Whether the screen is on: a full wake lock that wakes the phone turns it on.</summary>
        public bool IsInteractive { get; internal set; } = true;

        public class WakeLock : Java.Lang.Object
        {
            private readonly PowerManager m_manager;
            private readonly WakeLockFlags m_flags;
            private readonly string m_tag;
            private int m_count;

            internal WakeLock(PowerManager manager, WakeLockFlags flags, string tag)
            {
                m_manager = manager;
                m_flags = flags;
                m_tag = tag;
            }

            public bool IsHeld => m_count > 0;

            public void Acquire()
            {
                if (System.Threading.Interlocked.Increment(ref m_count) != 1) return;
                System.Threading.Interlocked.Increment(ref m_manager.m_held);
                var wakes = (m_flags & WakeLockFlags.AcquireCausesWakeup) != 0 && (m_flags & WakeLockFlags.Full) == WakeLockFlags.Full;
                if (wakes) m_manager.IsInteractive = true;
                AndroidPhone.Record("wake lock", $"on: {m_tag} ({Describe()})");
            }

            /// <summary>Like Android, releasing a lock that is not held throws ("under-locked").</summary>
            public void Release()
            {
                var count = System.Threading.Interlocked.Decrement(ref m_count);
                if (count < 0)
                {
                    System.Threading.Interlocked.Increment(ref m_count);
                    throw new InvalidOperationException("WakeLock under-locked " + m_tag);
                }
                if (count > 0) return;
                System.Threading.Interlocked.Decrement(ref m_manager.m_held);
                AndroidPhone.Record("wake lock", $"off: {m_tag}");
            }

            private string Describe()
            {
                var level = (m_flags & WakeLockFlags.Full) == WakeLockFlags.Full ? "screen and CPU" : "CPU only";
                return (m_flags & WakeLockFlags.AcquireCausesWakeup) != 0 ? level + ", turns the screen on" : level;
            }
        }
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        Tiramisu = 33,
    }

    public static class Build
    {
        public static string Manufacturer => "LANROLIA";
        public static string Model => "Phone stand-in";

        public static class VERSION
        {
            /// <summary>The phone runs Android 10 (API 29).</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;

            public static string Release => "10";
        }
    }

    public static class Process
    {
        public static int MyPid() => System.Diagnostics.Process.GetCurrentProcess().Id;
    }
}

namespace Android.Util
{
    /// <summary>The phone's log (logcat): one line per entry in logcat.txt in the app's data folder.</summary>
    public static class Log
    {
        private static readonly object s_lock = new object();

        public static int Verbose(string tag, string msg) => Write('V', tag, msg);
        public static int Debug(string tag, string msg) => Write('D', tag, msg);
        public static int Info(string tag, string msg) => Write('I', tag, msg);
        public static int Warn(string tag, string msg) => Write('W', tag, msg);
        public static int Error(string tag, string msg) => Write('E', tag, msg);

        /// <summary>Formats like Java's String.format for the {n} holes; extra arguments are appended.</summary>
        public static int Error(string tag, string format, params object[] args) => Write('E', tag, Format(format, args));

        /// <summary>"What a terrible failure".</summary>
        public static int Wtf(string tag, string msg) => Write('F', tag, msg);

        /// <summary>The last lines of the log.</summary>
        public static IReadOnlyList<string> Tail(int lines)
        {
            var path = LogPath;
            if (path == null || !File.Exists(path)) return new string[0];
            string[] all;
            lock (s_lock) all = File.ReadAllLines(path);
            var start = Math.Max(0, all.Length - lines);
            return new ArraySegment<string>(all, start, all.Length - start);
        }

        private static string LogPath
        {
            get
            {
                var phone = AndroidPhone.Current;
                return phone == null ? null : Path.Combine(phone.DataFolder, "logcat.txt");
            }
        }

        private static string Format(string format, object[] args)
        {
            try
            {
                var text = string.Format(format, args);
                return text == format && args.Length > 0 ? format + " " + string.Join(" ", args) : text;
            }
            catch (FormatException)
            {
                return format + " " + string.Join(" ", args);
            }
        }

        private static int Write(char level, string tag, string msg)
        {
            var path = LogPath;
            var line = $"{DateTime.Now:MM-dd HH:mm:ss.fff} {System.Threading.Thread.CurrentThread.ManagedThreadId,5} {level} {tag}: {msg}";
            if (path == null) return 0;
            lock (s_lock)
            {
                File.AppendAllText(path, line + Environment.NewLine);
            }
            return line.Length;
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>
        /// Called by the app's Resource classes when first used: the phone (re)reads the app's resource ids
        /// from them, so resources added to those classes are found by id.
        /// </summary>
        public static void UpdateIdValues()
        {
            AndroidPhone.Current?.AppContext?.Resources.ReadIds(AndroidPhone.Current.AppAssembly);
        }
    }
}

namespace Android.OS
{
    /// <summary>
    /// The phone's main (UI) thread and its message queue. Work posted here runs one item after the other;
    /// awaits inside it come back to it (its SynchronizationContext), as on Android's main thread.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        private readonly System.Collections.Concurrent.BlockingCollection<Action> m_queue = new System.Collections.Concurrent.BlockingCollection<Action>();
        private readonly System.Threading.Thread m_thread;
        private readonly LooperContext m_context;
        private int m_busy;
        private long m_lastWorkTicks = DateTime.UtcNow.Ticks;

        private Looper(string name)
        {
            m_context = new LooperContext(this);
            m_thread = new System.Threading.Thread(Loop) { IsBackground = true, Name = name };
            m_thread.Start();
        }

        private static readonly Lazy<Looper> s_main = new Lazy<Looper>(() => new Looper("main"));

        public static Looper MainLooper => s_main.Value;

        /// <summary>Raised on the main thread when posted work throws (on Android the app would crash).</summary>
        public static event Action<Exception> UncaughtException;

        public bool IsCurrentThread => System.Threading.Thread.CurrentThread == m_thread;

        public System.Threading.SynchronizationContext SynchronizationContext => m_context;

        public void Post(Action action)
        {
            System.Threading.Interlocked.Exchange(ref m_lastWorkTicks, DateTime.UtcNow.Ticks);
            m_queue.Add(action);
        }

        /// <summary>Runs the action on the main thread and waits for it; exceptions reach the caller.</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsCurrentThread) return func();
            var done = new System.Threading.Tasks.TaskCompletionSource<T>(System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try
                {
                    done.SetResult(func());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action) => Invoke(() =>
        {
            action();
            return true;
        });

        /// <summary>
        /// Waits until the main thread has had nothing to do for <paramref name="quiet"/> (at most <paramref name="max"/>);
        /// false when it was still busy at the end.
        /// </summary>
        public bool WaitForIdle(TimeSpan quiet, TimeSpan max)
        {
            var deadline = DateTime.UtcNow + max;
            while (DateTime.UtcNow < deadline)
            {
                var idleSince = new DateTime(System.Threading.Interlocked.Read(ref m_lastWorkTicks), DateTimeKind.Utc);
                if (m_queue.Count == 0 && System.Threading.Volatile.Read(ref m_busy) == 0 && DateTime.UtcNow - idleSince >= quiet) return true;
                System.Threading.Thread.Sleep(20);
            }
            return false;
        }

        private void Loop()
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(m_context);
            foreach (var action in m_queue.GetConsumingEnumerable())
            {
                System.Threading.Volatile.Write(ref m_busy, 1);
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Android.Util.Log.Error("AndroidRuntime", "FATAL EXCEPTION: main " + e);
                    UncaughtException?.Invoke(e);
                }
                finally
                {
                    System.Threading.Interlocked.Exchange(ref m_lastWorkTicks, DateTime.UtcNow.Ticks);
                    System.Threading.Volatile.Write(ref m_busy, 0);
                }
            }
        }

        private sealed class LooperContext : System.Threading.SynchronizationContext
        {
            private readonly Looper m_looper;

            public LooperContext(Looper looper)
            {
                m_looper = looper;
            }

            public override void Post(System.Threading.SendOrPostCallback d, object state) => m_looper.Post(() => d(state));

            public override void Send(System.Threading.SendOrPostCallback d, object state) => m_looper.Invoke(() => d(state));

            public override System.Threading.SynchronizationContext CreateCopy() => this;
        }
    }
}
