// Stands in for Firebase Cloud Messaging as the LANROLIA backend uses it: the data messages the
// server would send to a device's push token wait here, one queue per token, until the device's
// Firebase stand-in collects them (GET /push/{token}).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LANROLIA.Server
{
    internal class PushOutbox
    {
        private readonly object m_lock = new object();
        private readonly Dictionary<string, List<Dictionary<string, string>>> m_queues = new Dictionary<string, List<Dictionary<string, string>>>();
        private readonly Dictionary<string, TaskCompletionSource<bool>> m_waiters = new Dictionary<string, TaskCompletionSource<bool>>();

        public void Enqueue(string token, Dictionary<string, string> message)
        {
            TaskCompletionSource<bool> waiter;
            lock (m_lock)
            {
                if (!m_queues.TryGetValue(token, out var queue))
                {
                    queue = new List<Dictionary<string, string>>();
                    m_queues[token] = queue;
                }
                queue.Add(message);
                m_waiters.Remove(token, out waiter);
            }
            waiter?.TrySetResult(true);
        }

        /// <summary>
        /// Returns and removes every message queued for the token. When none is queued, waits up to
        /// maxWait for one to arrive (long polling), then returns what is there (maybe nothing).
        /// </summary>
        public async Task<List<Dictionary<string, string>>> TakeAsync(string token, TimeSpan maxWait, CancellationToken cancellationToken)
        {
            var deadline = DateTime.UtcNow + maxWait;
            while (true)
            {
                Task arrived;
                lock (m_lock)
                {
                    if (m_queues.Remove(token, out var queue) && queue.Count > 0)
                        return queue;

                    var remaining = deadline - DateTime.UtcNow;
                    if (remaining <= TimeSpan.Zero)
                        return new List<Dictionary<string, string>>();

                    if (!m_waiters.TryGetValue(token, out var waiter))
                    {
                        waiter = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                        m_waiters[token] = waiter;
                    }
                    arrived = waiter.Task;
                }

                var remainingWait = deadline - DateTime.UtcNow;
                if (remainingWait < TimeSpan.Zero)
                    remainingWait = TimeSpan.Zero;
                try
                {
                    await arrived.WaitAsync(remainingWait, cancellationToken);
                }
                catch (TimeoutException)
                {
                }
                catch (OperationCanceledException)
                {
                    return new List<Dictionary<string, string>>();
                }
            }
        }
    }
}
