// Stand-in for the Android phone in the user's hand: boots the phone (stubs/Phone) with the app, starts it
// from its launcher activity, lets the phone's clock fire the alarms the app scheduled, collects push
// messages, and carries out the user's commands (one a line), printing the screen after each and what the
// app asks of the phone as "[phone] ..." lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Firebase.Iid;
using Firebase.Messaging;
using MasterDetails.Controls;
using PhoneStandIn;
using Plugin.Geolocator.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LANROLIA.PhoneDevice
{
    internal sealed class PhoneDevice : IDisposable
    {
        private static readonly TimeSpan s_quiet = TimeSpan.FromMilliseconds(400);
        private static readonly TimeSpan s_maxSettle = TimeSpan.FromSeconds(8);

        private static readonly string[] s_help =
        {
            "Commands (one a line; the screen is printed after each):",
            "  tap <text>                 tap a button, link, row, toolbar item or menu entry by its text (or 'switch 2')",
            "  type <field> = <text>      type into an entry ('entry 1' or its placeholder); choose in a picker",
            "  answer <button>            answer the open dialog",
            "  slide right | slide left   swipe the slide control",
            "  menu                       open the flyout menu",
            "  pin <title>                tap a pin on the map",
            "  callout <title>            tap the callout of a pin",
            "  longpress                  long-press the map at its centre",
            "  back | home | open         the Back key, the Home key, the app's icon",
            "  gps <lat> <lon> [address]  set the GPS position (address: street no, postcode city, country)",
            "  gps off                    the phone loses its GPS fix",
            "  network on|off|wifi|cellular",
            "  periodic | boot            fire the app's scheduled broadcasts now / send BOOT_COMPLETED",
            "  notification <id>          tap a notification",
            "  token                      the push service renews the device's push token",
            "  hangup                     end the phone call",
            "  permission <name> <status> set a permission (Phone, Sms, LocationWhenInUse, LocationAlways; Granted/Denied)",
            "  wait <seconds> | screen    let time pass / print the screen again",
            "  log [lines]                the phone's log (logcat)",
            "  help | quit",
        };

        private readonly TextWriter m_out;
        private readonly Uri m_pushAddress;
        private readonly object m_writeLock = new object();
        private string m_lastEvent;
        private int m_eventRepeats;
        private int m_executing;
        private int m_screenChanged;
        private AndroidPhone m_phone;
        private PushReceiver m_push;
        private Timer m_clock;

        public PhoneDevice(Uri pushAddress, TextWriter output)
        {
            m_pushAddress = pushAddress;
            m_out = output;
        }

        /// <summary>Boots the phone with the app and starts it as the launcher would.</summary>
        public void Start(Assembly app)
        {
            PhoneState.Requested += request => WriteEvent(request.ToString());
            PhoneScreen.Changed += () => Interlocked.Exchange(ref m_screenChanged, 1);
            Android.OS.Looper.UncaughtException += e => Write("[phone] app: crashed: " + e.GetBaseException().Message + " (see 'log')");

            m_phone = AndroidPhone.Boot(app);
            Write($"# phone started: app {m_phone.PackageName}, data in {m_phone.DataFolder}, push from {m_pushAddress?.ToString() ?? "(none)"}");
            try
            {
                m_phone.LaunchApp();
            }
            catch (Exception e)
            {
                // On a phone the app would stop with "App has stopped"; here the device stays for the log.
                Write("[phone] app: crashed while starting: " + e.GetBaseException().Message + " (see 'log')");
                // On a real phone the Android runtime writes this FATAL EXCEPTION line under the
                // AndroidRuntime tag itself and then ends the process. Here the line is logged by
                // this code, and the process goes on running.
                Android.Util.Log.Error("AndroidRuntime", "FATAL EXCEPTION: main " + e);
            }

            // The phone's clock: alarms the app set go off when due; a screen the app changed by itself is shown.
            m_clock = new Timer(_ => OnClockTick(), null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
            if (m_pushAddress != null)
            {
                m_push = new PushReceiver(m_pushAddress);
                m_push.Start();
            }
            PrintScreen();
        }

        /// <summary>Carries out one command; false when the user quits.</summary>
        public bool Execute(string line)
        {
            Interlocked.Exchange(ref m_executing, 1);
            try
            {
                return DoExecute(line);
            }
            finally
            {
                Interlocked.Exchange(ref m_executing, 0);
            }
        }

        private bool DoExecute(string line)
        {
            line = line.Trim();
            var space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
            try
            {
                switch (verb)
                {
                    case "":
                    case "screen":
                        break;
                    case "quit":
                    case "exit":
                        return false;
                    case "help":
                        foreach (var help in s_help) Write(help);
                        return true;
                    case "tap":
                        OnMain(() => Tap(rest));
                        break;
                    case "type":
                        OnMain(() => Type(rest));
                        break;
                    case "answer":
                        if (!PhoneState.AnswerDialog(rest))
                        {
                            var dialog = PhoneState.TopDialog;
                            if (dialog == null) Write("# no dialog is open");
                            else if (!(int.TryParse(rest, out var n) && dialog.Answer(n - 1))) Write($"# the dialog has no button '{rest}'");
                        }
                        break;
                    case "slide":
                        OnMain(() => Slide(rest));
                        break;
                    case "menu":
                        OnMain(OpenMenu);
                        break;
                    case "pin":
                    case "callout":
                    case "longpress":
                        OnMain(() => TapMap(verb, rest));
                        break;
                    case "back":
                        if (m_phone.TopActivity == null) Write("# the app is in the background");
                        else m_phone.PressBack();
                        break;
                    case "home":
                        m_phone.PressHome();
                        break;
                    case "open":
                        m_phone.LaunchApp();
                        break;
                    case "gps":
                        SetGps(rest);
                        break;
                    case "network":
                        SetNetwork(rest);
                        break;
                    case "periodic":
                        Write($"# {m_phone.FireAlarms(true)} scheduled broadcast(s) sent");
                        break;
                    case "boot":
                        Write($"# BOOT_COMPLETED sent to {m_phone.SendBootCompleted()} receiver(s)");
                        break;
                    case "notification":
                        if (!int.TryParse(rest, out var id) || !OnMain(() => m_phone.Notifications.Tap(id)))
                            Write("# no such notification");
                        break;
                    case "token":
                        FirebaseInstanceId.Instance.RenewToken();
                        break;
                    case "hangup":
                        if (!m_phone.Telephony.HangUp()) Write("# no call to end");
                        break;
                    case "permission":
                        SetPermission(rest);
                        break;
                    case "wait":
                        Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest.Length == 0 ? "1" : rest, CultureInfo.InvariantCulture)));
                        break;
                    case "log":
                        foreach (var logLine in Android.Util.Log.Tail(rest.Length == 0 ? 20 : int.Parse(rest))) Write(logLine);
                        return true;
                    default:
                        Write($"# unknown command '{verb}' ('help' lists them)");
                        return true;
                }
            }
            catch (Exception e) when (!(e is OutOfMemoryException))
            {
                Write("# " + e.GetBaseException().Message);
            }
            PrintScreen();
            return true;
        }

        public void PrintScreen()
        {
            m_phone.MainLooper.WaitForIdle(s_quiet, s_maxSettle);
            Interlocked.Exchange(ref m_screenChanged, 0);
            var screen = OnMain(() => Screen.Read(m_phone));
            lock (m_writeLock)
            {
                FlushRepeatsLocked();
                foreach (var line in screen.Lines) m_out.WriteLine(line);
                m_out.WriteLine();
                m_out.Flush();
            }
        }

        public void Write(string line)
        {
            lock (m_writeLock)
            {
                FlushRepeatsLocked();
                m_out.WriteLine(line);
                m_out.Flush();
            }
        }

        /// <summary>An event line; the same line again and again (a vibration every second) is counted, not repeated.</summary>
        private void WriteEvent(string line)
        {
            lock (m_writeLock)
            {
                if (line == m_lastEvent)
                {
                    m_eventRepeats++;
                    return;
                }
                FlushRepeatsLocked();
                m_out.WriteLine(line);
                m_out.Flush();
                m_lastEvent = line;
            }
        }

        private void FlushRepeatsLocked()
        {
            if (m_eventRepeats > 0) m_out.WriteLine($"{m_lastEvent} (repeated {m_eventRepeats} more time{(m_eventRepeats == 1 ? string.Empty : "s")})");
            m_eventRepeats = 0;
            m_lastEvent = null;
        }

        private void OnClockTick()
        {
            FireDueAlarms();
            // A page the app put up by itself (an alarm, help not needed any more) is shown without a command.
            if (Volatile.Read(ref m_screenChanged) == 1 && Volatile.Read(ref m_executing) == 0)
            {
                Interlocked.Exchange(ref m_executing, 1);
                try
                {
                    PrintScreen();
                }
                catch (Exception e)
                {
                    Write("# " + e.GetBaseException().Message);
                }
                finally
                {
                    Interlocked.Exchange(ref m_executing, 0);
                }
            }
        }

        private T OnMain<T>(Func<T> func) => m_phone.MainLooper.Invoke(func);

        private void OnMain(Action action) => m_phone.MainLooper.Invoke(action);

        private Screen ReadScreen()
        {
            if (m_phone.TopActivity == null) throw new InvalidOperationException("the app is in the background ('open' brings it back)");
            return Screen.Read(m_phone);
        }

        private void Tap(string name)
        {
            var screen = ReadScreen();
            var target = screen.Find(name, t => t.Tap != null) ?? screen.Find(name);
            if (target == null) throw new InvalidOperationException($"nothing called '{name}' on the screen");
            if (target.Tap == null) throw new InvalidOperationException($"'{target.Text}' cannot be tapped now");
            target.Tap();
        }

        private void Type(string command)
        {
            string field;
            string text;
            var equals = command.IndexOf('=');
            if (equals >= 0)
            {
                field = command.Substring(0, equals).Trim();
                text = command.Substring(equals + 1).Trim();
            }
            else
            {
                var space = command.IndexOf(' ');
                field = space < 0 ? command : command.Substring(0, space);
                text = space < 0 ? string.Empty : command.Substring(space + 1).Trim();
            }
            if (int.TryParse(field, out _))
            {
                // A bare number is an entry's ("entry 2"); pickers and sliders are named with their kind.
                field = "entry " + field;
            }
            var screen = ReadScreen();
            var target = screen.Find(field, t => t.Element is InputView || t.Element is Picker || t.Element is Slider);
            switch (target?.Element)
            {
                case null:
                    throw new InvalidOperationException($"no field '{field}' on the screen");
                case Entry entry:
                    // Typing on a phone changes the text once per keystroke, and the Return key
                    // raises Completed. Here the whole text arrives in one assignment, so
                    // TextChanged is raised once and Completed is never raised.
                    entry.Text = text;
                    break;
                case Editor editor:
                    editor.Text = text;
                    break;
                case Picker picker:
                    var choices = Screen.ChoicesOf(picker);
                    var index = choices.ToList().FindIndex(c => string.Equals(c, text, StringComparison.OrdinalIgnoreCase));
                    if (index < 0) index = choices.ToList().FindIndex(c => c.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
                    if (index < 0) throw new InvalidOperationException($"'{text}' is not one of: {string.Join(" | ", choices)}");
                    picker.SelectedIndex = index;
                    break;
                case Slider slider:
                    slider.Value = double.Parse(text, CultureInfo.InvariantCulture);
                    break;
            }
        }

        private void Slide(string direction)
        {
            var words = direction.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            var toRight = words.Length == 0 || words[0].Equals("right", StringComparison.OrdinalIgnoreCase);
            if (!toRight && !words[0].Equals("left", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("slide right or slide left");
            var screen = ReadScreen();
            var slides = screen.Targets.Where(t => t.Element is SliderControl).ToList();
            var target = words.Length > 1 ? screen.Find(words[1], t => t.Element is SliderControl) : slides.FirstOrDefault();
            if (target == null) throw new InvalidOperationException("no slide control on the screen");
            if (!Screen.Swipe((SliderControl)target.Element, toRight)) throw new InvalidOperationException("the slide control does not take swipes yet");
        }

        /// <summary>Taps a pin or its callout, named by the pin's title, or long-presses the map.</summary>
        private void TapMap(string kind, string title)
        {
            var screen = ReadScreen();
            var target = kind == "longpress" ? screen.Targets.FirstOrDefault(t => t.Kind == kind) : screen.Find(title, t => t.Kind == kind);
            if (target == null) throw new InvalidOperationException(kind == "longpress" ? "no map on the screen" : $"no pin '{title}' on the map");
            target.Tap();
        }

        private void OpenMenu()
        {
            ReadScreen();
            var flyout = PhoneScreen.TopPage as FlyoutPage ?? throw new InvalidOperationException("this screen has no menu");
            flyout.IsPresented = true;
        }

        private void SetGps(string arguments)
        {
            if (arguments.Equals("off", StringComparison.OrdinalIgnoreCase))
            {
                PhoneState.ClearGpsPosition();
                Write("# GPS: no fix");
                return;
            }
            var words = arguments.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2
                || !double.TryParse(words[0].TrimEnd(','), NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                || !double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
            {
                throw new InvalidOperationException("gps <latitude> <longitude> [street no, postcode city, country]");
            }
            PhoneState.SetGpsPosition(latitude, longitude);
            if (words.Length == 3)
            {
                PhoneState.SetAddresses(latitude, longitude, new[] { ParseAddress(words[2]) });
            }
            Write($"# GPS: {latitude.ToString(CultureInfo.InvariantCulture)} {longitude.ToString(CultureInfo.InvariantCulture)}{(words.Length == 3 ? " (" + words[2] + ")" : string.Empty)}");
        }

        /// <summary>"Street 12, 1010 City, Country": the parts a geocoder gives.</summary>
        internal static Address ParseAddress(string text)
        {
            var parts = text.Split(',').Select(p => p.Trim()).ToList();
            var address = new Address();
            if (parts.Count > 0)
            {
                var words = parts[0].Split(' ');
                if (words.Length > 1 && words.Last().Any(char.IsDigit))
                {
                    address.Thoroughfare = string.Join(" ", words.Take(words.Length - 1));
                    address.SubThoroughfare = words.Last();
                }
                else
                {
                    address.Thoroughfare = parts[0];
                }
            }
            if (parts.Count > 1)
            {
                var words = parts[1].Split(new[] { ' ' }, 2);
                if (words.Length > 1 && words[0].Any(char.IsDigit))
                {
                    address.PostalCode = words[0];
                    address.Locality = words[1];
                }
                else
                {
                    address.Locality = parts[1];
                }
            }
            if (parts.Count > 2)
            {
                address.CountryName = parts[parts.Count - 1];
            }
            return address;
        }

        private void SetNetwork(string state)
        {
            switch (state.ToLowerInvariant())
            {
                case "on":
                    PhoneState.SetNetwork(true, PhoneState.OnWifi);
                    break;
                case "off":
                    PhoneState.SetNetwork(false, PhoneState.OnWifi);
                    break;
                case "wifi":
                    PhoneState.SetNetwork(true, true);
                    break;
                case "cellular":
                    PhoneState.SetNetwork(true, false);
                    break;
                default:
                    throw new InvalidOperationException("network on|off|wifi|cellular");
            }
            Write("# network: " + (PhoneState.NetworkUp ? (PhoneState.OnWifi ? "WiFi" : "cellular") : "off"));
        }

        private void SetPermission(string arguments)
        {
            var words = arguments.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length != 2 || !Enum.TryParse<PermissionStatus>(words[1], true, out var status))
                throw new InvalidOperationException("permission <name> Granted|Denied");
            PhoneState.SetPermission(words[0], status);
            PhoneState.SetPermissionAnswer(words[0], status);
            Write($"# permission {words[0]}: {status}");
        }

        private void FireDueAlarms()
        {
            try
            {
                m_phone.FireAlarms(false);
            }
            catch (Exception e)
            {
                Write("[phone] alarm: " + e.GetBaseException().Message);
            }
        }

        public void Dispose()
        {
            m_clock?.Dispose();
            m_push?.Dispose();
        }
    }
}
