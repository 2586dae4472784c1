// Stand-in for Mono.Android's Android.Net (Uri, ConnectivityManager) and Android.Telephony
// (TelephonyManager, SmsManager): the phone's network as the device switches it, its call state and the
// SMS it sends.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using PhoneStandIn;

namespace Android.Net
{
    /// <summary>
    /// Imitates Android's URI parsing, connectivity, call state and SMS: the active network follows
    /// PhoneState, and calls and sent messages are recorded through AndroidPhone.Record.
    /// </summary>
    public abstract class Uri : Java.Lang.Object
    {
        public abstract string Scheme { get; }

        public abstract string SchemeSpecificPart { get; }

        public abstract string Path { get; }

        public abstract string LastPathSegment { get; }

        public static Uri Parse(string uriString) => new StringUri(uriString ?? throw new ArgumentNullException(nameof(uriString)));

        private sealed class StringUri : Uri
        {
            private readonly string m_text;

            public StringUri(string text)
            {
                m_text = text;
            }

            public override string Scheme
            {
                get
                {
                    var colon = m_text.IndexOf(':');
                    // Only a '/' ends the search for the scheme here, while Android also stops at
                    // '?' and '#'.
                    return colon > 0 && m_text.IndexOf('/') is var slash && (slash < 0 || colon < slash) ? m_text.Substring(0, colon) : null;
                }
            }

            public override string SchemeSpecificPart
            {
                get
                {
                    var scheme = Scheme;
                    // Unlike Android, any fragment after '#' stays in this part.
                    return System.Uri.UnescapeDataString(scheme == null ? m_text : m_text.Substring(scheme.Length + 1));
                }
            }

            public override string Path
            {
                get
                {
                    var rest = Scheme == null ? m_text : m_text.Substring(Scheme.Length + 1);
                    // Without an authority, the query and fragment stay in the path here, and no
                    // path is percent-decoded, unlike Android.
                    if (!rest.StartsWith("//")) return rest.StartsWith("/") ? rest : null;
                    var slash = rest.IndexOf('/', 2);
                    return slash < 0 ? string.Empty : rest.Substring(slash).Split('?', '#')[0];
                }
            }

            public override string LastPathSegment
            {
                get
                {
                    var path = Path;
                    if (string.IsNullOrEmpty(path)) return null;
                    var segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    return segments.Length == 0 ? null : segments[segments.Length - 1];
                }
            }

            public override string ToString() => m_text;

            public override bool Equals(object obj) => obj is StringUri other && other.m_text == m_text;

            public override int GetHashCode() => m_text.GetHashCode();
        }
    }

    public enum NetCapability
    {
        Mms = 0,
        Internet = 12,
        NotRestricted = 13,
        NotMetered = 11,
        NotRoaming = 18,
        Validated = 16,
    }

    public enum TransportType
    {
        Cellular = 0,
        Wifi = 1,
    }

    public sealed class Network : Java.Lang.Object
    {
        internal Network(int id)
        {
            NetId = id;
        }

        public int NetId { get; }

        public override string ToString() => NetId.ToString();
    }

    public sealed class NetworkCapabilities : Java.Lang.Object
    {
        private readonly HashSet<NetCapability> m_capabilities;
        private readonly TransportType m_transport;

        internal NetworkCapabilities(TransportType transport, IEnumerable<NetCapability> capabilities)
        {
            m_transport = transport;
            m_capabilities = new HashSet<NetCapability>(capabilities);
        }

        public bool HasCapability(NetCapability capability) => m_capabilities.Contains(capability);

        public bool HasTransport(TransportType transport) => m_transport == transport;
    }

    /// <summary>The phone's connection: the network the device is switched to (phone state), or none.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        private Network m_network;
        private string m_networkKind;

        internal ConnectivityManager()
        {
        }

        public static ConnectivityManager FromContext(Context context) => (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);

        /// <summary>The network in use, null while the phone is offline. A network that comes back is a new one.</summary>
        public Network ActiveNetwork
        {
            get
            {
                var kind = PhoneState.NetworkUp ? (PhoneState.OnWifi ? "wifi" : "cellular") : null;
                lock (this)
                {
                    if (kind == null) m_network = null;
                    else if (m_network == null || kind != m_networkKind) m_network = new Network((m_network?.NetId ?? 99) + 1);
                    m_networkKind = kind;
                    return m_network;
                }
            }
        }

        /// <summary>Capabilities of a network, null when it is gone (as on Android). The phone is at home (not roaming).</summary>
        public NetworkCapabilities GetNetworkCapabilities(Network network)
        {
            var current = ActiveNetwork;
            // Only the active network gets capabilities here, and always the same fixed set,
            // Validated included.
            if (network == null || current == null || network.NetId != current.NetId) return null;
            var wifi = m_networkKind == "wifi";
            var capabilities = new List<NetCapability> { NetCapability.Internet, NetCapability.NotRestricted, NetCapability.Validated, NetCapability.NotRoaming };
            if (wifi) capabilities.Add(NetCapability.NotMetered);
            return new NetworkCapabilities(wifi ? TransportType.Wifi : TransportType.Cellular, capabilities);
        }
    }
}

namespace Android.Telephony
{
    public enum CallState
    {
        Idle = 0,
        Ringing = 1,
        Offhook = 2,
    }

    /// <summary>The phone's line: idle, or off-hook while a call the app dialled is going on.</summary>
    public class TelephonyManager : Java.Lang.Object
    {
        private CallState m_state = CallState.Idle;
        private string m_number;

        internal TelephonyManager()
        {
        }

        public static TelephonyManager FromContext(Context context) => (TelephonyManager)context.GetSystemService(Context.TelephonyService);

        /// <summary>
        /// Never Ringing here: only calls dialled through this class change the state.
        /// </summary>
        public CallState CallState => m_state;

        /// <summary>The number of the call going on, null when idle.</summary>
        public string ActiveCallNumber => m_number;

        internal void Dial(string number)
        {
            if (m_state != CallState.Idle)
            {
                AndroidPhone.Record("call", $"{number} not dialled: line busy with {m_number}");
                return;
            }
            m_number = number;
            m_state = CallState.Offhook;
            AndroidPhone.Record("call", "dialled " + number);
        }

        /// <summary>The other side or the user hangs up.</summary>
        public bool HangUp()
        {
            if (m_state == CallState.Idle) return false;
            AndroidPhone.Record("call", "ended " + m_number);
            m_state = CallState.Idle;
            m_number = null;
            return true;
        }
    }

    public sealed class SmsManager : Java.Lang.Object
    {
        private const int c_singleLength = 160;
        private const int c_partLength = 153;

        private SmsManager()
        {
        }

        public static SmsManager Default { get; } = new SmsManager();

        /// <summary>Splits a text into SMS parts: 160 characters fit one message, longer texts go in parts of 153.</summary>
        public IList<string> DivideMessage(string text)
        {
            // Counts characters only, while Android uses 70 and 67 for texts that need UCS-2, so
            // the parts differ for such texts.
            text = text ?? string.Empty;
            var parts = new List<string>();
            if (text.Length <= c_singleLength)
            {
                parts.Add(text);
                return parts;
            }
            for (var i = 0; i < text.Length; i += c_partLength)
                parts.Add(text.Substring(i, Math.Min(c_partLength, text.Length - i)));
            return parts;
        }

        /// <summary>
        /// Unlike Android, an empty text is not rejected here, and the service centre and both
        /// intents are ignored.
        /// </summary>
        public void SendTextMessage(string destinationAddress, string scAddress, string text, PendingIntent sentIntent, PendingIntent deliveryIntent)
            => SendMultipartTextMessage(destinationAddress, scAddress, new List<string> { text }, null, null);

        /// <summary>Sends the parts as one message (over the cellular line, so also while mobile data is off).</summary>
        public void SendMultipartTextMessage(string destinationAddress, string scAddress, IList<string> parts, IList<PendingIntent> sentIntents, IList<PendingIntent> deliveryIntents)
        {
            if (string.IsNullOrWhiteSpace(destinationAddress)) throw new ArgumentException("Invalid destinationAddress");
            if (parts == null || parts.Count == 0) throw new ArgumentException("Invalid message body");
            AndroidPhone.Record("sms", $"sent to {destinationAddress}: {string.Concat(parts)}");
        }
    }
}
