// Stands in for the LANROLIA backend's configuration. Every value can be given on the command
// line (e.g. `--MinimumClientVersion 2.1.0`), as an environment variable or in appsettings.json.
namespace LANROLIA.Server
{
    internal class ServerSettings
    {
        /// <summary>
        /// Served by GET api/account/getMinimumClientVersion; the app warns when it is older.
        /// </summary>
        public string MinimumClientVersion { get; set; } = "1.0.0";

        /// <summary>
        /// Metres around the site within which first aiders take an alarm, used when the alarm
        /// itself names none.
        /// </summary>
        public double MaxSiteDistance { get; set; } = 3000;

        /// <summary>
        /// Lifetime of a bearer token issued by POST Token.
        /// </summary>
        public int TokenLifetimeHours { get; set; } = 14 * 24;

        /// <summary>
        /// Users, areas and defibrillators loaded at start; relative to the program's folder.
        /// </summary>
        public string SeedFile { get; set; } = "seed.json";
    }
}
