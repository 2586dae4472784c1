// Stand-in for Microsoft.AppCenter (AppCenter.Start): starts the given services on this phone once; the
// app secret for Android is taken from the "platform=secret;" list. Nothing is sent anywhere: there is
// no App Center here, crash reports go to the phone's error output (see Crashes).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private const string c_platform = "android";

        private static readonly object s_lock = new object();
        private static readonly Dictionary<Type, AppCenterService> s_services = new Dictionary<Type, AppCenterService>();

        /// <summary>
        /// The app secret for this phone's platform, null before Start.
        /// </summary>
        public static string AppSecret { get; private set; }

        /// <summary>
        /// Starts each service not started yet; a service started before stays as it is.
        /// </summary>
        /// <param name="appSecret">One secret, or a list "android=...;ios=...;uwp=...;".</param>
        public static void Start(string appSecret, params Type[] services)
        {
            if (string.IsNullOrWhiteSpace(appSecret))
            {
                throw new ArgumentException("An app secret is needed", nameof(appSecret));
            }
            var toStart = new List<AppCenterService>();
            lock (s_lock)
            {
                AppSecret = PickSecret(appSecret);
                foreach (var type in services ?? new Type[0])
                {
                    if (type == null || !typeof(AppCenterService).IsAssignableFrom(type))
                    {
                        throw new ArgumentException($"{type} is no App Center service", nameof(services));
                    }
                    if (s_services.ContainsKey(type))
                    {
                        continue;
                    }
                    var service = (AppCenterService)Activator.CreateInstance(type, true);
                    s_services.Add(type, service);
                    toStart.Add(service);
                }
            }
            foreach (var service in toStart)
            {
                service.OnStarted();
            }
        }

        private static string PickSecret(string appSecret)
        {
            if (!appSecret.Contains("="))
            {
                return appSecret.Trim();
            }
            var entry = appSecret.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(e => e.Split(new[] { '=' }, 2))
                .FirstOrDefault(e => e.Length == 2 && string.Equals(e[0].Trim(), c_platform, StringComparison.OrdinalIgnoreCase));
            if (entry == null)
            {
                throw new ArgumentException($"The app secret list has no {c_platform} entry", nameof(appSecret));
            }
            return entry[1].Trim();
        }
    }

    /// <summary>
    /// A service App Center can start.
    /// </summary>
    public abstract class AppCenterService
    {
        /// <summary>
        /// When the service was started.
        /// </summary>
        public DateTime StartedAt { get; private set; }

        internal virtual void OnStarted()
        {
            StartedAt = DateTime.Now;
        }
    }
}
