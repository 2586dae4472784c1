using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LANROLIA.MobileClient.AppControl;
using LANROLIA.MobileClient.Droid;
using LANROLIA.MobileClient.ServerCommunication;
using LANROLIA.MobileClient.TelephonyManagement;
using LANROLIA.MobileClient.Views;
using MasterDetails.Controls;
using MasterDetails.Helpers;
using PhoneStandIn;
using Xamarin.Forms;
using Xunit;
using Config = LANROLIA.MobileClient.ConfigurationManager.ConfigurationManager;

namespace LANROLIA.Tests.Screens
{
    /// <summary>
    /// Plays the user on the headless phone: creates the App on the phone's Forms platform as the
    /// Android head does, and finds, taps, fills and slides the controls of the page on top.
    /// </summary>
    internal static class Screen
    {
        /// <summary>
        /// A new App in front on a fresh phone's screen, talking to the backend stand-in, with the
        /// data connection up and nobody logged in.
        /// </summary>
        public static App StartApp(ServerFixture server)
        {
            Forms.Init();
            PhoneState.Reset();
            AndroidPhone.Boot(typeof(MainActivity).Assembly);
            if (DependencyService.Get<IAppControlImpl>() == null)
                DependencyService.Register<IAppControlImpl, AppControlImpl>();
            if (DependencyService.Get<INotificationService>() == null)
                DependencyService.Register<INotificationService, ScreenTestToken>();

            var config = Config.Instance;
            config.ServerBaseAddress = server.BaseAddress;
            config.LoginAtStartup = false;
            ServerCommunicationManager.Instance.Startup();
            ServerCommunicationManager.Instance.Logout();
            // The app is in front (an alarm does not start the activity again). Set after the
            // logout, since coming to the front checks a logged-in user's connection.
            config.ApplicationIsInForeground = true;
            TelephonyControl.Instance.NetworkState.HasDataConnection = true;

            var app = new App();
            PhoneScreen.Attach(app);
            // The app selects its first menu entry again 10 ms after it is built (FixFirstMenuElement):
            // the user's first tap comes after that.
            Assert.True(SpinWait.SpinUntil(() => App.MenuPage.MenuList[0].IsSelected, TimeSpan.FromSeconds(5)));
            return app;
        }

        /// <summary>
        /// The page the user sees.
        /// </summary>
        public static Page Visible => PhoneScreen.VisiblePage;

        public static IEnumerable<Element> Descendants(Element root)
        {
            foreach (var child in ((IElementController)root).LogicalChildren.ToList())
            {
                yield return child;
                foreach (var inner in Descendants(child))
                    yield return inner;
            }
        }

        public static T Find<T>(Func<T, bool> condition = null) where T : Element
        {
            return Descendants(Visible).OfType<T>().Where(e => IsShown(e)).FirstOrDefault(e => condition == null || condition(e));
        }

        /// <summary>
        /// Whether a label (or link) with this text is shown on the visible page.
        /// </summary>
        public static bool Shows(string text) => Find<Label>(l => l.Text == text) != null;

        /// <summary>
        /// Taps the shown link, button or labelled control with this text (main-thread work, as the
        /// phone's touch events).
        /// </summary>
        public static void Tap(string text)
        {
            var element = Descendants(Visible).Where(IsShown).FirstOrDefault(e => TextOf(e) == text);
            Assert.True(element != null, $"Nothing shows '{text}' on {Visible?.GetType().Name}, only: " +
                string.Join(" | ", Descendants(Visible).Where(IsShown).Select(TextOf).Where(t => t != null)));
            HeadlessSynchronizationContext.Invoke(() =>
            {
                switch (element)
                {
                    case LinkLabel link:
                        link.OnTapped(null);
                        break;
                    case LANROLIA.MobileClient.Helpers.SelectableButton button:
                        button.TapCommand.Execute(null);
                        break;
                    case Button button:
                        ((IButtonController)button).SendClicked();
                        break;
                    default:
                        var view = (View)element;
                        foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                            tap.SendTapped(view);
                        break;
                }
            });
        }

        /// <summary>
        /// Types into the shown entry with this placeholder.
        /// </summary>
        public static void Type(string placeholder, string text)
        {
            var entry = Find<Entry>(e => e.Placeholder == placeholder);
            Assert.True(entry != null, $"No entry '{placeholder}' on {Visible?.GetType().Name}");
            HeadlessSynchronizationContext.Invoke(() => entry.Text = text);
        }

        /// <summary>
        /// Drags the slider's thumb to the right end and lets go.
        /// </summary>
        public static void SlideRight(SliderControl slider)
        {
            var listener = Descendants(slider).OfType<View>().First(v => v.GestureRecognizers.OfType<PanGestureRecognizer>().Any());
            var pan = listener.GestureRecognizers.OfType<PanGestureRecognizer>().First();
            HeadlessSynchronizationContext.Invoke(() =>
            {
                pan.SendPanStarted(listener, 1);
                pan.SendPan(listener, slider.Width, 0, 1);
                pan.SendPanCompleted(listener, 1);
            });
        }

        /// <summary>
        /// Answers the dialog that opens next (or is open) with that button.
        /// </summary>
        public static async Task AnswerDialog(string button)
        {
            var dialog = await PhoneState.WaitForDialogAsync(TimeSpan.FromSeconds(10));
            Assert.True(dialog.Answer(button), $"No button '{button}' in {dialog}");
        }

        /// <summary>
        /// Waits until the condition holds, checked as main-thread work, so never halfway through the
        /// app's.
        /// </summary>
        public static async Task WaitUntil(Func<bool> condition, string what)
        {
            bool Holds()
            {
                var holds = false;
                HeadlessSynchronizationContext.Invoke(() => holds = condition());
                return holds;
            }

            var deadline = DateTime.UtcNow.AddSeconds(15);
            while (!Holds())
            {
                Assert.True(DateTime.UtcNow < deadline, "Timed out waiting until " + what);
                await Task.Delay(50);
            }
        }

        private static string TextOf(Element element)
        {
            switch (element)
            {
                case Label label: return label.Text;
                case Button button: return button.Text;
                case LANROLIA.MobileClient.Helpers.SelectableButton button: return button.Text;
                default: return null;
            }
        }

        private static bool IsShown(Element element)
        {
            for (var e = element; e != null && !(e is Page); e = e.Parent)
            {
                if (e is VisualElement visual && !visual.IsVisible)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The push token the phone's Firebase service would give.
        /// </summary>
        public class ScreenTestToken : INotificationService
        {
            public string Token => "screens-test-device";
        }
    }
}
