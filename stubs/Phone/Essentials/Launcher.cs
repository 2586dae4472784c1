// Stand-in for Xamarin.Essentials' Launcher: opening a URL is recorded as a "[phone] url" request in
// PhoneStandIn.PhoneState (the phone's browser or the app for that scheme would open it).
using System;
using System.Threading.Tasks;
using PhoneStandIn;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
            {
                throw new ArgumentNullException(nameof(uri));
            }
            return OpenAsync(new Uri(uri));
        }

        public static Task OpenAsync(Uri uri)
        {
            if (!TryOpen(uri))
            {
                throw new ArgumentException($"{uri} is no absolute URI the phone can open", nameof(uri));
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Opens the URI if the phone can; false when it is no absolute URI.
        /// </summary>
        public static Task<bool> TryOpenAsync(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }
            return Task.FromResult(TryOpen(uri));
        }

        private static bool TryOpen(Uri uri)
        {
            if (uri == null || !uri.IsAbsoluteUri || string.IsNullOrEmpty(uri.Scheme))
            {
                return false;
            }
            PhoneState.Request(PhoneRequest.Url, uri.AbsoluteUri);
            return true;
        }
    }
}
