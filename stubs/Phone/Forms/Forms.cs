// Stand-in for the Xamarin.Forms platform start (Xamarin.Forms.Forms.Init of a platform assembly, here a
// headless one): sets Device.PlatformServices to the headless platform, registers the system resources
// and puts the pages' alerts and action sheets on the phone (PhoneStandIn.PhoneState) as dialogs.
// Pages are shown with PhoneStandIn.PhoneScreen.
using System.Linq;
using PhoneStandIn;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static partial class Forms
    {
        public const string AlertKind = "alert";
        public const string ActionSheetKind = "action sheet";

        private static readonly object s_lock = new object();

        // MessagingCenter holds its subscribers weakly; this one lives as long as the process.
        private static readonly object s_messageSubscriber = new object();

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Starts the headless platform once; later calls do nothing.
        /// </summary>
        public static void Init()
        {
            lock (s_lock)
            {
                if (IsInitialized)
                {
                    return;
                }
                Device.PlatformServices = new HeadlessPlatformServices();
                Device.Info = new HeadlessDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResourcesProvider>();
                MessagingCenter.Subscribe<Page, AlertArguments>(s_messageSubscriber, Page.AlertSignalName, OnAlert);
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(s_messageSubscriber, Page.ActionSheetSignalName, OnActionSheet);
                IsInitialized = true;
            }
        }

        private static void OnAlert(Page page, AlertArguments arguments)
        {
            var buttons = new[] { arguments.Accept, arguments.Cancel };
            var dialog = PhoneState.ShowDialog(AlertKind, arguments.Title, arguments.Message, buttons, arguments.Cancel);
            dialog.Answered.ContinueWith(
                t => arguments.SetResult(t.Result != null && arguments.Accept != null && t.Result == arguments.Accept),
                System.Threading.Tasks.TaskContinuationOptions.ExecuteSynchronously);
        }

        private static void OnActionSheet(Page page, ActionSheetArguments arguments)
        {
            var buttons = new[] { arguments.Destruction }
                .Concat(arguments.Buttons ?? Enumerable.Empty<string>())
                .Concat(new[] { arguments.Cancel });
            var dialog = PhoneState.ShowDialog(ActionSheetKind, arguments.Title, null, buttons, arguments.Cancel);
            dialog.Answered.ContinueWith(t => arguments.SetResult(t.Result), System.Threading.Tasks.TaskContinuationOptions.ExecuteSynchronously);
        }
    }
}
