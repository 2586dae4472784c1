// Stand-in for Xamarin.Firebase.Iid and Xamarin.Firebase.Messaging: the device's push token (made once per
// data folder and kept there) and the delivery of data messages to the app's FirebaseMessagingService.
// Instead of Google's servers the messages are collected from the backend stand-in's push outbox
// (GET {push address}push/{token}?wait=N, a JSON array of string-to-string objects) by PushReceiver.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Newtonsoft.Json;
using PhoneStandIn;

namespace Firebase.Iid
{
    public sealed class FirebaseInstanceId : Java.Lang.Object
    {
        private const string c_tokenFile = "firebase-token";
        private static readonly object s_lock = new object();

        private FirebaseInstanceId()
        {
        }

        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>
        /// The device's push token: made on first use and kept in the app's data folder, so it stays the same
        /// across starts and differs between devices. The app's messaging service is told of a new token.
        /// </summary>
        public string Token
        {
            get
            {
                var phone = AndroidPhone.Current;
                if (phone == null) return null;
                var path = Path.Combine(phone.DataFolder, c_tokenFile);
                bool created = false;
                string token;
                lock (s_lock)
                {
                    token = File.Exists(path) ? File.ReadAllText(path).Trim() : null;
                    if (string.IsNullOrEmpty(token))
                    {
                        token = "fcm-" + Guid.NewGuid().ToString("N");
                        File.WriteAllText(path, token);
                        created = true;
                    }
                }
                if (created)
                {
                    AndroidPhone.Record("push", "token made: " + token);
                    var service = phone.GetMessagingService();
                    Task.Run(() => service?.OnNewToken(token));
                }
                return token;
            }
        }

        /// <summary>
        /// The push service renews the device's token, as Firebase does now and then: the new token is kept in
        /// place of the old one and the app's messaging service is told of it.
        /// </summary>
        public string RenewToken()
        {
            var phone = AndroidPhone.Current ?? throw new InvalidOperationException("The phone is not running");
            lock (s_lock)
            {
                File.Delete(Path.Combine(phone.DataFolder, c_tokenFile));
            }
            return Token;
        }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        /// <summary>Intent action the app's messaging service is registered for.</summary>
        public const string MessagingEventAction = "com.google.firebase.MESSAGING_EVENT";

        /// <summary>A new push token; an app that sends it to its server overrides this.</summary>
        public virtual void OnNewToken(string token)
        {
            Android.Util.Log.Debug("FirebaseMessaging", "New token " + token);
        }

        /// <summary>A data message the app did not handle is only logged (no notification part to show).</summary>
        public virtual void OnMessageReceived(RemoteMessage message)
        {
            Android.Util.Log.Warn("FirebaseMessaging", $"Message {message.MessageId} not handled by {GetType().Name}");
        }
    }

    public sealed class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data)
        {
            Data = new Dictionary<string, string>(data);
            MessageId = Guid.NewGuid().ToString("N");
        }

        public IDictionary<string, string> Data { get; }

        public string MessageId { get; }
    }

    /// <summary>
    /// Collects the messages for the device's token from the push address (long polling) and hands each to
    /// the app's FirebaseMessagingService, like Google Play services do on a phone. While the phone is offline
    /// it waits for the network.
    /// </summary>
    public sealed class PushReceiver : IDisposable
    {
        private const int c_waitSeconds = 20;
        private static readonly TimeSpan s_retryDelay = TimeSpan.FromSeconds(2);

        private readonly Uri m_pushAddress;
        private readonly CancellationTokenSource m_stop = new CancellationTokenSource();
        private readonly HttpClient m_http;
        private Task m_loop;

        public PushReceiver(Uri pushAddress)
        {
            var text = pushAddress.ToString();
            m_pushAddress = new Uri(text.EndsWith("/") ? text : text + "/");
            m_http = new HttpClient { Timeout = TimeSpan.FromSeconds(c_waitSeconds + 10) };
        }

        /// <summary>Messages delivered so far.</summary>
        public int Delivered { get; private set; }

        public void Start()
        {
            if (m_loop == null) m_loop = Task.Run(() => Loop(m_stop.Token));
        }

        /// <summary>Fetches what is queued now (no waiting) and delivers it; returns the number of messages.</summary>
        public Task<int> PollOnce() => Poll(0, m_stop.Token);

        private async Task Loop(CancellationToken cancel)
        {
            while (!cancel.IsCancellationRequested)
            {
                try
                {
                    if (AndroidPhone.Current == null || !PhoneState.NetworkUp)
                    {
                        await Task.Delay(s_retryDelay, cancel);
                        continue;
                    }
                    await Poll(c_waitSeconds, cancel);
                }
                catch (OperationCanceledException) when (cancel.IsCancellationRequested)
                {
                    return;
                }
                catch (Exception e)
                {
                    Android.Util.Log.Warn("FirebaseMessaging", "Push collection failed: " + e.Message);
                    try
                    {
                        await Task.Delay(s_retryDelay, cancel);
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }
                }
            }
        }

        private async Task<int> Poll(int waitSeconds, CancellationToken cancel)
        {
            var phone = AndroidPhone.Current ?? throw new InvalidOperationException("The phone is not running");
            var token = Firebase.Iid.FirebaseInstanceId.Instance.Token;
            var url = new Uri(m_pushAddress, "push/" + Uri.EscapeDataString(token) + "?wait=" + waitSeconds);
            using (var response = await m_http.GetAsync(url, cancel))
            {
                response.EnsureSuccessStatusCode();
                var json = await response.Content.ReadAsStringAsync();
                var messages = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(json) ?? new List<Dictionary<string, string>>();
                foreach (var data in messages)
                {
                    Delivered++;
                    await phone.DeliverPush(new RemoteMessage(data));
                }
                return messages.Count;
            }
        }

        public void Dispose()
        {
            m_stop.Cancel();
            try
            {
                m_loop?.Wait(TimeSpan.FromSeconds(2));
            }
            catch (AggregateException)
            {
            }
            m_http.Dispose();
        }
    }
}
