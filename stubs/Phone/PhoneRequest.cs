// Stand-in: one thing the app asked of the phone (a URL or map opened, a toast, a sound, a vibration,
// a permission ...), as the device program prints it in a "[phone] ..." line.
using System;

namespace PhoneStandIn
{
    public sealed class PhoneRequest
    {
        public const string Url = "url";
        public const string Map = "map";
        public const string Toast = "toast";
        public const string Loading = "loading";
        public const string Sound = "sound";
        public const string Vibration = "vibration";
        public const string Permission = "permission";
        public const string App = "app";

        public PhoneRequest(string kind, string detail)
        {
            Kind = kind;
            Detail = detail;
            Time = DateTime.Now;
        }

        public string Kind { get; }

        public string Detail { get; }

        public DateTime Time { get; }

        public override string ToString()
        {
            return $"[phone] {Kind}: {Detail}";
        }
    }
}
