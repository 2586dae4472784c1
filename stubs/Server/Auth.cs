// Stands in for the LANROLIA backend's bearer authentication (OWIN OAuth in a Web API server):
// routes behind RequireBearer answer 401 without a valid token, those behind RequireAdmin 403
// for a user who is not an administrator. Also the error answers all routes share.
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace LANROLIA.Server
{
    internal static class Auth
    {
        private const string c_userKey = "LANROLIA.Server.User";

        /// <summary>
        /// The user a RequireBearer filter let through.
        /// </summary>
        public static UserAccount CurrentUser(this HttpContext context)
        {
            return (UserAccount)context.Items[c_userKey];
        }

        public static TBuilder RequireBearer<TBuilder>(this TBuilder builder, ServerState state) where TBuilder : IEndpointConventionBuilder
        {
            return builder.AddEndpointFilter(async (invocation, next) =>
            {
                var user = state.Authenticate(invocation.HttpContext);
                if (user == null)
                {
                    invocation.HttpContext.Response.Headers.WWWAuthenticate = "Bearer";
                    return Answers.Error(StatusCodes.Status401Unauthorized, "Authorization has been denied for this request.");
                }
                invocation.HttpContext.Items[c_userKey] = user;
                return await next(invocation);
            });
        }

        /// <summary>
        /// Goes after RequireBearer.
        /// </summary>
        public static TBuilder RequireAdmin<TBuilder>(this TBuilder builder) where TBuilder : IEndpointConventionBuilder
        {
            return builder.AddEndpointFilter(async (invocation, next) =>
            {
                var user = invocation.HttpContext.CurrentUser();
                if (user == null || !user.IsAdmin)
                    return Answers.Error(StatusCodes.Status403Forbidden, "Only an administrator may do this.");
                return await next(invocation);
            });
        }
    }

    internal static class JsonDefaults
    {
        /// <summary>
        /// As the app's Newtonsoft.Json defaults: names as the C# properties, enums as integers.
        /// </summary>
        public static JsonSerializerOptions Options { get; } = Configure(new JsonSerializerOptions());

        public static JsonSerializerOptions Configure(JsonSerializerOptions options)
        {
            options.PropertyNamingPolicy = null;
            options.DictionaryKeyPolicy = null;
            options.PropertyNameCaseInsensitive = true;
            options.ReadCommentHandling = JsonCommentHandling.Skip;
            options.AllowTrailingCommas = true;
            // Readable output ("+49 ..." rather than "\u002B49 ..."); the answers are JSON only.
            options.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
            return options;
        }
    }

    internal static class Answers
    {
        /// <summary>
        /// An error with a Web API style body {"Message": ...}; the app only looks at the status.
        /// </summary>
        public static IResult Error(int statusCode, string message)
        {
            return Results.Json(new ErrorBody { Message = message }, JsonDefaults.Options, statusCode: statusCode);
        }

        public static IResult BadRequest(string message)
        {
            return Error(StatusCodes.Status400BadRequest, message);
        }

        public static IResult NotFound(string message)
        {
            return Error(StatusCodes.Status404NotFound, message);
        }

        public static IResult Forbidden(string message)
        {
            return Error(StatusCodes.Status403Forbidden, message);
        }

        /// <summary>
        /// A bare JSON value (a number for creating POSTs, a bool for the two DELETEs).
        /// </summary>
        public static IResult Value<T>(T value)
        {
            return Results.Json(value, JsonDefaults.Options);
        }

        private class ErrorBody
        {
            public string Message { get; set; }
        }
    }
}
