// Stand-in for the synchronization context of a phone's main thread. There is no main thread of its own
// here: main-thread work runs on the calling thread, with this context set as current (Xamarin.Forms
// asks for one, e.g. when a modal page is closed with the Back key), and one piece at a time, as on a
// phone. While another thread runs main-thread work, work posted by the app's background work (a thread
// of the pool without a synchronization context: tasks, timers, replies) waits in a queue, and that thread
// runs it next, before it leaves the main thread; work from any other thread (a test's) waits for its
// turn and then runs at once.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace PhoneStandIn
{
    public sealed class HeadlessSynchronizationContext : SynchronizationContext
    {
        private static readonly HeadlessSynchronizationContext s_main = new HeadlessSynchronizationContext();

        /// <summary>
        /// Held by the thread running main-thread work.
        /// </summary>
        private static readonly object s_mainThread = new object();

        private static readonly ConcurrentQueue<Action> s_posted = new ConcurrentQueue<Action>();

        /// <summary>
        /// Whether the calling thread runs main-thread work now.
        /// </summary>
        public static bool IsMainThread => Monitor.IsEntered(s_mainThread);

        /// <summary>
        /// Runs main-thread work on the calling thread: now when no other thread runs main-thread work.
        /// Else the app's background work is queued, and the thread running main-thread work runs it
        /// next; other threads wait for their turn.
        /// </summary>
        public static void Run(Action action)
        {
            if (IsMainThread || !Thread.CurrentThread.IsThreadPoolThread || Current != null)
            {
                Invoke(action);
            }
            else
            {
                s_posted.Enqueue(action);
                RunPosted();
            }
        }

        /// <summary>
        /// Runs main-thread work on the calling thread and returns when it is done, waiting for the main
        /// thread when another thread runs main-thread work.
        /// </summary>
        public static void Invoke(Action action)
        {
            lock (s_mainThread)
            {
                RunAsMain(action);
            }
            RunPosted();
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Run(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            Invoke(() => d(state));
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        /// <summary>
        /// Runs the queued work while the main thread is free; posted work that another thread queues
        /// meanwhile is run too. Work in progress on the main thread is not interrupted by it.
        /// </summary>
        private static void RunPosted()
        {
            while (!IsMainThread && !s_posted.IsEmpty && Monitor.TryEnter(s_mainThread))
            {
                try
                {
                    while (s_posted.TryDequeue(out var action))
                    {
                        RunAsMain(action);
                    }
                }
                finally
                {
                    Monitor.Exit(s_mainThread);
                }
            }
        }

        private static void RunAsMain(Action action)
        {
            var previous = Current;
            SetSynchronizationContext(s_main);
            try
            {
                action();
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }
    }
}
