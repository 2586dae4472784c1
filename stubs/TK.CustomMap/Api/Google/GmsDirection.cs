// Stand-in for TK.CustomMap.Api.Google's GmsDirection: keeps the Directions API key the app gives; routes
// are worked out without a directions service here (see TKRoute).
using System;

namespace TK.CustomMap.Api.Google
{
    public static class GmsDirection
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
