// Stand-in for Xamarin.Essentials' VersionTracking: the version of the running app is that of the app's
// assembly (the assembly of Xamarin.Forms' Application.Current, else the program's own).
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        /// <summary>
        /// Major.Minor.Build of the app assembly.
        /// </summary>
        public static string CurrentVersion
        {
            get
            {
                var version = AppVersion();
                return $"{version.Major}.{version.Minor}.{System.Math.Max(0, version.Build)}";
            }
        }

        /// <summary>
        /// The revision of the app assembly's version.
        /// </summary>
        public static string CurrentBuild => System.Math.Max(0, AppVersion().Revision).ToString();

        private static System.Version AppVersion()
        {
            var assembly = Xamarin.Forms.Application.Current?.GetType().Assembly ?? Assembly.GetEntryAssembly();
            return assembly?.GetName().Version ?? new System.Version(0, 0, 0, 0);
        }
    }
}
