// Stands in for the LANROLIA backend server (an ASP.NET Web API with OAuth bearer tokens and
// Firebase push): an in-memory minimal-API program that serves every route the app's Generated
// proxy services call. It listens on 127.0.0.1 only:
//   dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
// Options (command line, environment or appsettings.json): --MinimumClientVersion 1.0.0,
// --MaxSiteDistance 3000 (metres), --TokenLifetimeHours 336, --SeedFile seed.json.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace LANROLIA.Server
{
    public static class Program
    {
        private const string c_defaultUrls = "http://127.0.0.1:5080";

        public static int Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory,
            });

            var urls = builder.Configuration["urls"];
            if (string.IsNullOrWhiteSpace(urls))
                urls = c_defaultUrls;
            foreach (var url in urls.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || uri.Host != "127.0.0.1")
                {
                    Console.Error.WriteLine($"The server listens on 127.0.0.1 only; not on '{url}'.");
                    return 2;
                }
            }
            builder.WebHost.UseUrls(urls);

            var settings = new ServerSettings();
            builder.Configuration.Bind(settings);
            if (!Version.TryParse(settings.MinimumClientVersion, out _))
            {
                Console.Error.WriteLine($"MinimumClientVersion '{settings.MinimumClientVersion}' is not a version such as 1.0.0.");
                return 2;
            }

            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(options => JsonDefaults.Configure(options.SerializerOptions));

            var state = new ServerState(settings);
            state.LoadSeed(Path.Combine(AppContext.BaseDirectory, settings.SeedFile));

            var app = builder.Build();

            // One line per request; the push collection is polled and left out.
            app.Use(async (context, next) =>
            {
                await next(context);
                if (!context.Request.Path.StartsWithSegments("/push"))
                    Console.WriteLine($"[http] {context.Request.Method} {context.Request.Path}{context.Request.QueryString} -> {context.Response.StatusCode}");
            });

            app.MapGet("/", () => Results.Text("LANROLIA server stand-in"));

            var open = app.MapGroup("api");
            var secured = app.MapGroup("api").RequireBearer(state);
            AccountRoutes.Map(app, open, secured, state);
            SubscriptionRoutes.Map(open, secured, state);
            AlarmRoutes.Map(open, secured, state);
            AreaRoutes.Map(open, secured, state);
            PushRoutes.Map(app, state);

            Console.WriteLine($"[server] LANROLIA server stand-in on {urls}, minimum client version {settings.MinimumClientVersion}");
            app.Run();
            return 0;
        }
    }
}
