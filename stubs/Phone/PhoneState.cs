// Stand-in: the phone itself. The outside packages of the phone (Acr.UserDialogs, Plugin.Geolocator,
// Plugin.ExternalMaps, Plugin.SimpleAudioPlayer, Xamarin.Essentials and the headless Xamarin.Forms platform)
// read here what the phone knows (GPS position, addresses, network, permission answers) and record here what
// the app asks of the phone (dialogs, toasts, a URL or map opened, a sound, a vibration ...), so that a device
// program or a test can play the phone's part.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using Xamarin.Essentials;

namespace PhoneStandIn
{
    /// <summary>
    /// What the phone knows and what the app asked of it. All members are thread-safe; events are raised
    /// outside the lock, on the thread that made the change.
    /// </summary>
    public static class PhoneState
    {
        /// <summary>
        /// An address is known for a position when it was given for a point at most this far away.
        /// </summary>
        public const double AddressRadiusMeters = 50.0;

        private const double c_earthRadiusMeters = 6371000.0;

        private static readonly object s_lock = new object();

        private static Position s_gpsPosition;
        private static readonly List<KeyValuePair<Position, Address>> s_addresses = new List<KeyValuePair<Position, Address>>();
        private static bool s_networkUp = true;
        private static bool s_onWifi = true;
        private static readonly List<PhoneDialog> s_dialogs = new List<PhoneDialog>();
        private static readonly Dictionary<string, PermissionStatus> s_permissions = new Dictionary<string, PermissionStatus>();
        private static readonly Dictionary<string, PermissionStatus> s_permissionAnswers = new Dictionary<string, PermissionStatus>();
        private static readonly List<string> s_toasts = new List<string>();
        private static readonly List<LoadingIndicator> s_loading = new List<LoadingIndicator>();
        private static readonly List<PhoneRequest> s_requests = new List<PhoneRequest>();

        #region GPS

        /// <summary>
        /// Raised when the GPS position is set or cleared.
        /// </summary>
        public static event Action GpsPositionChanged;

        /// <summary>
        /// A copy of the phone's GPS position, null while the phone has no fix.
        /// </summary>
        public static Position GpsPosition
        {
            get
            {
                lock (s_lock)
                {
                    return s_gpsPosition == null ? null : new Position(s_gpsPosition);
                }
            }
        }

        public static void SetGpsPosition(double latitude, double longitude, double accuracy = 10.0)
        {
            if (latitude < -90 || latitude > 90 || longitude < -180 || longitude > 180)
            {
                throw new ArgumentOutOfRangeException(nameof(latitude), $"{latitude}/{longitude} is no position on earth");
            }
            lock (s_lock)
            {
                s_gpsPosition = new Position(latitude, longitude) { Accuracy = accuracy };
            }
            GpsPositionChanged?.Invoke();
        }

        /// <summary>
        /// The phone loses its fix (GPS off, indoors): position requests wait until a position is set again.
        /// </summary>
        public static void ClearGpsPosition()
        {
            lock (s_lock)
            {
                s_gpsPosition = null;
            }
            GpsPositionChanged?.Invoke();
        }

        /// <summary>
        /// Tells the phone which addresses its geocoder finds for a position (replacing those given before
        /// for the same point).
        /// </summary>
        public static void SetAddresses(double latitude, double longitude, IEnumerable<Address> addresses)
        {
            lock (s_lock)
            {
                s_addresses.RemoveAll(a => a.Key.Latitude == latitude && a.Key.Longitude == longitude);
                foreach (var address in addresses ?? Enumerable.Empty<Address>())
                {
                    s_addresses.Add(new KeyValuePair<Position, Address>(new Position(latitude, longitude), address));
                }
            }
        }

        /// <summary>
        /// The addresses given for points within <see cref="AddressRadiusMeters"/> of the position, nearest
        /// first; empty when none was given.
        /// </summary>
        public static IReadOnlyList<Address> GetAddresses(double latitude, double longitude)
        {
            lock (s_lock)
            {
                return s_addresses
                    .Select(a => new { a.Value, Distance = DistanceMeters(latitude, longitude, a.Key.Latitude, a.Key.Longitude) })
                    .Where(a => a.Distance <= AddressRadiusMeters)
                    .OrderBy(a => a.Distance)
                    .Select(a => a.Value)
                    .ToList();
            }
        }

        private static double DistanceMeters(double lat1, double lon1, double lat2, double lon2)
        {
            var dLat = (lat2 - lat1) * Math.PI / 180.0;
            var dLon = (lon2 - lon1) * Math.PI / 180.0;
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Cos(lat1 * Math.PI / 180.0) * Math.Cos(lat2 * Math.PI / 180.0) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * c_earthRadiusMeters * Math.Asin(Math.Min(1.0, Math.Sqrt(a)));
        }

        #endregion

        #region Network

        /// <summary>
        /// Raised when the network goes up or down or changes between WiFi and cellular.
        /// </summary>
        public static event Action NetworkChanged;

        /// <summary>
        /// Whether the phone reaches the internet (true unless the phone says otherwise).
        /// </summary>
        public static bool NetworkUp
        {
            get { lock (s_lock) { return s_networkUp; } }
        }

        /// <summary>
        /// Whether the connection is WiFi (else cellular); only meaningful while the network is up.
        /// </summary>
        public static bool OnWifi
        {
            get { lock (s_lock) { return s_onWifi; } }
        }

        public static void SetNetwork(bool up, bool onWifi = true)
        {
            bool changed;
            lock (s_lock)
            {
                changed = s_networkUp != up || s_onWifi != onWifi;
                s_networkUp = up;
                s_onWifi = onWifi;
            }
            if (changed)
            {
                NetworkChanged?.Invoke();
            }
        }

        #endregion

        #region Dialogs

        /// <summary>
        /// Raised when a dialog opens and waits for the phone's answer.
        /// </summary>
        public static event Action<PhoneDialog> DialogShown;

        /// <summary>
        /// Raised when a dialog was answered or dismissed.
        /// </summary>
        public static event Action<PhoneDialog> DialogClosed;

        /// <summary>
        /// The dialogs waiting for an answer, oldest first (the last one is on top).
        /// </summary>
        public static IReadOnlyList<PhoneDialog> OpenDialogs
        {
            get { lock (s_lock) { return s_dialogs.ToList(); } }
        }

        /// <summary>
        /// The dialog on top, null when none is open.
        /// </summary>
        public static PhoneDialog TopDialog
        {
            get { lock (s_lock) { return s_dialogs.LastOrDefault(); } }
        }

        /// <summary>
        /// Opens a dialog on the phone. Await <see cref="PhoneDialog.Answered"/> for the button chosen.
        /// </summary>
        /// <param name="kind">What kind of dialog, e.g. "alert", "confirm", "action sheet".</param>
        /// <param name="buttons">The buttons in the order shown.</param>
        /// <param name="cancelButton">The button that Back chooses, null if Back chooses none.</param>
        public static PhoneDialog ShowDialog(string kind, string title, string message, IEnumerable<string> buttons, string cancelButton)
        {
            var dialog = new PhoneDialog(kind, title, message, buttons, cancelButton);
            lock (s_lock)
            {
                s_dialogs.Add(dialog);
            }
            DialogShown?.Invoke(dialog);
            return dialog;
        }

        /// <summary>
        /// Answers the dialog on top with the button of that text. False when no dialog is open or it has
        /// no such button.
        /// </summary>
        public static bool AnswerDialog(string button)
        {
            var dialog = TopDialog;
            return dialog != null && dialog.Answer(button);
        }

        /// <summary>
        /// Waits until a dialog is open and returns the one on top.
        /// </summary>
        /// <exception cref="TimeoutException">No dialog opened within the timeout.</exception>
        public static async Task<PhoneDialog> WaitForDialogAsync(TimeSpan timeout)
        {
            var shown = new TaskCompletionSource<PhoneDialog>(TaskCreationOptions.RunContinuationsAsynchronously);
            Action<PhoneDialog> handler = d => shown.TrySetResult(d);
            DialogShown += handler;
            try
            {
                var open = TopDialog;
                if (open != null)
                {
                    return open;
                }
                var finished = await Task.WhenAny(shown.Task, Task.Delay(timeout)).ConfigureAwait(false);
                if (finished != shown.Task)
                {
                    throw new TimeoutException($"No dialog opened within {timeout.TotalSeconds} s");
                }
                return TopDialog ?? shown.Task.Result;
            }
            finally
            {
                DialogShown -= handler;
            }
        }

        internal static void OnDialogClosed(PhoneDialog dialog)
        {
            lock (s_lock)
            {
                s_dialogs.Remove(dialog);
            }
            DialogClosed?.Invoke(dialog);
        }

        #endregion

        #region Permissions

        /// <summary>
        /// The status of a permission (named as the Xamarin.Essentials permission class, e.g. "Phone",
        /// "Sms", "LocationWhenInUse", "LocationAlways"); Unknown until it was requested or set.
        /// </summary>
        public static PermissionStatus GetPermission(string name)
        {
            lock (s_lock)
            {
                return s_permissions.TryGetValue(name, out var status) ? status : PermissionStatus.Unknown;
            }
        }

        /// <summary>
        /// Sets a permission's status directly, as the user does in the phone's settings.
        /// </summary>
        public static void SetPermission(string name, PermissionStatus status)
        {
            lock (s_lock)
            {
                s_permissions[name] = status;
            }
        }

        /// <summary>
        /// What the user answers when the app asks for this permission (Granted unless set otherwise).
        /// </summary>
        public static void SetPermissionAnswer(string name, PermissionStatus answer)
        {
            lock (s_lock)
            {
                s_permissionAnswers[name] = answer;
            }
        }

        /// <summary>
        /// The app asks for a permission: a granted one stays granted, otherwise the phone asks the user,
        /// whose answer (see <see cref="SetPermissionAnswer"/>) becomes the status.
        /// </summary>
        public static PermissionStatus RequestPermission(string name)
        {
            PermissionStatus status;
            bool asked = false;
            lock (s_lock)
            {
                if (!s_permissions.TryGetValue(name, out status) || status != PermissionStatus.Granted)
                {
                    status = s_permissionAnswers.TryGetValue(name, out var answer) ? answer : PermissionStatus.Granted;
                    s_permissions[name] = status;
                    asked = true;
                }
            }
            if (asked)
            {
                Request(PhoneRequest.Permission, $"{name} asked, answered {status}");
            }
            return status;
        }

        #endregion

        #region Toasts and loading indicator

        /// <summary>
        /// The toasts shown so far, oldest first.
        /// </summary>
        public static IReadOnlyList<string> Toasts
        {
            get { lock (s_lock) { return s_toasts.ToList(); } }
        }

        public static void ShowToast(string text, TimeSpan duration)
        {
            lock (s_lock)
            {
                s_toasts.Add(text);
            }
            Request(PhoneRequest.Toast, $"{text} ({duration.TotalSeconds:0.#} s)");
        }

        /// <summary>
        /// The text of the loading indicator on screen ("" for one without text), null when none is shown.
        /// </summary>
        public static string LoadingText
        {
            get { lock (s_lock) { return s_loading.LastOrDefault()?.Text; } }
        }

        /// <summary>
        /// Shows a loading indicator until the returned object is disposed.
        /// </summary>
        public static IDisposable ShowLoading(string text)
        {
            var indicator = new LoadingIndicator(text ?? string.Empty);
            lock (s_lock)
            {
                s_loading.Add(indicator);
            }
            Request(PhoneRequest.Loading, $"shown \"{indicator.Text}\"");
            return indicator;
        }

        private sealed class LoadingIndicator : IDisposable
        {
            private int m_disposed;

            public LoadingIndicator(string text)
            {
                Text = text;
            }

            public string Text { get; }

            public void Dispose()
            {
                if (Interlocked.Exchange(ref m_disposed, 1) != 0)
                {
                    return;
                }
                lock (s_lock)
                {
                    s_loading.Remove(this);
                }
                Request(PhoneRequest.Loading, $"hidden \"{Text}\"");
            }
        }

        #endregion

        #region What the app asked of the phone

        /// <summary>
        /// Raised for each thing the app asks of the phone.
        /// </summary>
        public static event Action<PhoneRequest> Requested;

        /// <summary>
        /// Everything the app asked of the phone so far, oldest first.
        /// </summary>
        public static IReadOnlyList<PhoneRequest> Requests
        {
            get { lock (s_lock) { return s_requests.ToList(); } }
        }

        /// <summary>
        /// Records that the app asked something of the phone (kinds: the constants of <see cref="PhoneRequest"/>
        /// or another short word).
        /// </summary>
        public static PhoneRequest Request(string kind, string detail)
        {
            var request = new PhoneRequest(kind, detail);
            lock (s_lock)
            {
                s_requests.Add(request);
            }
            Requested?.Invoke(request);
            return request;
        }

        #endregion

        /// <summary>
        /// Back to a fresh phone: no GPS fix, no addresses, network up on WiFi, open dialogs dismissed,
        /// permissions unknown and answered Granted, no toasts, no loading indicator, no requests.
        /// </summary>
        public static void Reset()
        {
            List<PhoneDialog> dialogs;
            lock (s_lock)
            {
                s_gpsPosition = null;
                s_addresses.Clear();
                s_networkUp = true;
                s_onWifi = true;
                dialogs = s_dialogs.ToList();
                s_permissions.Clear();
                s_permissionAnswers.Clear();
                s_toasts.Clear();
                s_loading.Clear();
            }
            foreach (var dialog in dialogs)
            {
                dialog.Dismiss();
            }
            lock (s_lock)
            {
                s_requests.Clear();
            }
        }
    }
}
