// Stand-in for a Xamarin.Forms platform's animation ticker: ticks about 60 times a second while animations
// run, as main-thread work from the thread pool; its timeouts are guarded by a lock because animations
// are also started and stopped off the main thread.
using System.Threading;
using Xamarin.Forms.Internals;

namespace PhoneStandIn
{
    internal class HeadlessTicker : Ticker
    {
        private const int c_tickMilliseconds = 16;

        private readonly object m_lock = new object();
        private Timer m_timer;

        public override int Insert(System.Func<long, bool> timeout)
        {
            lock (m_lock)
            {
                return base.Insert(timeout);
            }
        }

        public override void Remove(int handle)
        {
            lock (m_lock)
            {
                base.Remove(handle);
            }
        }

        protected override void EnableTimer()
        {
            lock (m_lock)
            {
                if (m_timer == null)
                {
                    m_timer = new Timer(_ => Tick(), null, c_tickMilliseconds, c_tickMilliseconds);
                }
            }
        }

        protected override void DisableTimer()
        {
            lock (m_lock)
            {
                m_timer?.Dispose();
                m_timer = null;
            }
        }

        private void Tick()
        {
            HeadlessSynchronizationContext.Run(() =>
            {
                lock (m_lock)
                {
                    if (m_timer != null)
                    {
                        SendSignals();
                    }
                }
            });
        }
    }
}
