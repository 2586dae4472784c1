// Stand-in for Microsoft.AppCenter.Crashes: once started, a crash (an exception nobody caught, or a
// faulted task nobody observed) is reported on the phone's error output.
using System;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes : AppCenterService
    {
        protected Crashes()
        {
        }

        internal override void OnStarted()
        {
            base.OnStarted();
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => Report("crash", e.ExceptionObject as Exception);
            TaskScheduler.UnobservedTaskException += (sender, e) => Report("unobserved task exception", e.Exception);
        }

        private static void Report(string what, Exception exception)
        {
            Console.Error.WriteLine($"[appcenter] {what} at {DateTime.Now:O}: {exception}");
        }
    }
}
