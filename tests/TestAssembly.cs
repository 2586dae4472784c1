using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The phone stand-in's state, the app's singletons and the settings file are process-wide: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LANROLIA.Tests
{
    internal static class TestHome
    {
        /// The app keeps its settings and database under HOME: each test run starts with an empty one.
        [ModuleInitializer]
        internal static void UseFreshHome()
        {
            var home = Path.Combine(Path.GetTempPath(), "lanrolia-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
        }
    }
}
