// Stand-in for TK.CustomMap.Api.Google's GmsPlace: keeps the Places API key the app gives (there is no
// place search here that would use it).
using System;

namespace TK.CustomMap.Api.Google
{
    public static class GmsPlace
    {
        public static string ApiKey { get; private set; }

        public static void Init(string apiKey)
        {
            if (string.IsNullOrWhiteSpace(apiKey))
            {
                throw new ArgumentException("An API key is needed", nameof(apiKey));
            }
            ApiKey = apiKey;
        }
    }
}
