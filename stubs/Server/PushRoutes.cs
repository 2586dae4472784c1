// Stands in for Firebase Cloud Messaging's delivery to a device: a device's Firebase stand-in
// collects the data messages queued for its push token here. Not part of the LANROLIA API.
using System;
using System.Threading;
using Microsoft.AspNetCore.Builder;

namespace LANROLIA.Server
{
    internal static class PushRoutes
    {
        private const int c_maxWaitSeconds = 60;

        public static void Map(WebApplication app, ServerState state)
        {
            // Answers a JSON array of the messages (each an object of string values) and removes
            // them. With wait=N it holds the request up to N seconds until a message arrives. The
            // token is escaped in the path (ASP.NET leaves an escaped '/' escaped there).
            app.MapGet("push/{**token}", async (string token, int? wait, CancellationToken cancellationToken) =>
            {
                token = Uri.UnescapeDataString(token ?? string.Empty);
                var maxWait = TimeSpan.FromSeconds(Math.Clamp(wait ?? 0, 0, c_maxWaitSeconds));
                var messages = await state.Outbox.TakeAsync(token, maxWait, cancellationToken);
                return Answers.Value(messages);
            });
        }
    }
}
