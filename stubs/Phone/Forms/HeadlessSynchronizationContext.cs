// Stand-in for the synchronization context of a phone's main thread. There is no main thread of its own
// here: main-thread work runs at once on the calling thread, with this context set as current (Xamarin.Forms
// asks for one, e.g. when a modal page is closed with the Back key).
using System;
using System.Threading;

namespace PhoneStandIn
{
    public sealed class HeadlessSynchronizationContext : SynchronizationContext
    {
        private static readonly HeadlessSynchronizationContext s_main = new HeadlessSynchronizationContext();

        /// <summary>
        /// Runs main-thread work now, on the calling thread, with the main thread's context current.
        /// </summary>
        public static void Run(Action action)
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

        public override void Post(SendOrPostCallback d, object state)
        {
            Run(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            Run(() => d(state));
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }
}
