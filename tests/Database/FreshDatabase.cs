using System;
using System.IO;
using LANROLIA.MobileClient.Database;
using Xunit;

namespace LANROLIA.Tests.Database
{
    /// <summary>
    /// The database tests change HOME for a moment (see FreshDatabase), so they run alone, after
    /// the tests that run in parallel. They get their own backend stand-in.
    /// </summary>
    [CollectionDefinition("Database", DisableParallelization = true)]
    public class DatabaseCollection : ICollectionFixture<ServerFixture>
    {
    }

    internal static class FreshDatabase
    {
        /// <summary>
        /// DBFirstAider opens LocalApplicationData/FirstAider.db3, which on this machine lies
        /// under HOME: it is opened under a new temporary HOME, so each test gets an empty file.
        /// </summary>
        public static DBFirstAider Create()
        {
            var home = Path.Combine(Path.GetTempPath(), "lanrolia-db-" + Guid.NewGuid().ToString("N"));
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { if (Directory.Exists(home)) Directory.Delete(home, true); };
            var oldHome = Environment.GetEnvironmentVariable("HOME");
            var oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            try
            {
                Environment.SetEnvironmentVariable("HOME", home);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
                return new DBFirstAider();
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", oldHome);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
            }
        }
    }
}
