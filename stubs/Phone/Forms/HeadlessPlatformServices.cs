// Stand-in for the platform services a Xamarin.Forms platform provides (IPlatformServices), for a phone
// without a screen: main-thread work runs on the calling thread, one piece at a time (see
// HeadlessSynchronizationContext), timers and the animation ticker call back as main-thread work from the
// thread pool, sizes of text are estimated from the font size.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PhoneStandIn;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneStandIn
{
    /// <summary>
    /// Serves Xamarin.Forms on a phone with no screen: main-thread work and timer callbacks go
    /// through HeadlessSynchronizationContext, opening URLs and quitting are recorded as PhoneState
    /// requests, and control sizes are estimated from font sizes rather than measured.
    /// </summary>
    public class HeadlessPlatformServices : IPlatformServices
    {
        /// <summary>
        /// Width of a character relative to the font size, for estimating the width of text.
        /// </summary>
        private const double c_charWidthFactor = 0.55;

        /// <summary>
        /// Height of a line relative to the font size.
        /// </summary>
        private const double c_lineHeightFactor = 1.3;

        /// <summary>
        /// Height of a touch target (button, entry, picker) in dp.
        /// </summary>
        private const double c_touchHeight = 48.0;

        private static readonly Lazy<HttpClient> s_httpClient = new Lazy<HttpClient>(() => new HttpClient());

        public bool IsInvokeRequired => !HeadlessSynchronizationContext.IsMainThread;

        /// <summary>
        /// The platform is always Android and the theme always light here, while the real platform
        /// follows the device's night mode.
        /// </summary>
        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            HeadlessSynchronizationContext.Run(action);
        }

        public Ticker CreateTicker()
        {
            return new HeadlessTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input ?? string.Empty));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Font sizes in dp.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Title:
                    return 24;
                case NamedSize.Subtitle:
                    return 16;
                default:
                    return typeof(Button).IsAssignableFrom(targetElementType) ? 14 : 16;
            }
        }

        /// <summary>
        /// The colour of that name among Xamarin.Forms' named colours, Color.Default when there is none.
        /// </summary>
        public Color GetNamedColor(string name)
        {
            // Android's platform looks names up among Android system colours; here they are
            // Xamarin.Forms' static Color fields, matched ignoring case.
            var field = typeof(Color).GetField(name ?? string.Empty, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            return field != null && field.FieldType == typeof(Color) ? (Color)field.GetValue(null) : Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await s_httpClient.Value.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new HeadlessIsolatedStorage();
        }

        public void OpenUriAction(Uri uri)
        {
            // Recorded, not opened in a browser as on Android.
            PhoneState.Request(PhoneRequest.Url, uri.AbsoluteUri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => HeadlessSynchronizationContext.Run(() =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    timer.Dispose();
                }
            }));
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication()
        {
            // Recorded as a request, rather than finishing the activity as on Android.
            PhoneState.Request(PhoneRequest.App, "quit");
        }

        /// <summary>
        /// The size a control needs on this phone: text is measured from its font size (wrapped to the
        /// width available), touch targets are at least 48 dp high.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Sizes are estimated here instead of measured from native views: about 0.55 × font
            // size per character and 1.3 × font size per line, so a one-line label at size 10 asks
            // for 13 dp of height, and touch controls get at least 48.
            Size size;
            switch (view)
            {
                case Label label:
                    size = MeasureText(label.FormattedText?.ToString() ?? label.Text, label.FontSize, widthConstraint, label.Padding);
                    break;
                case Button button:
                    size = MeasureText(button.Text, button.FontSize, widthConstraint, new Thickness(16, 0));
                    size = new Size(size.Width, Math.Max(size.Height, c_touchHeight));
                    break;
                case Entry entry:
                    size = MeasureText(string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text, entry.FontSize, widthConstraint, new Thickness(8, 0));
                    size = new Size(size.Width, Math.Max(size.Height, c_touchHeight));
                    break;
                case Editor editor:
                    size = MeasureText(editor.Text, editor.FontSize, widthConstraint, new Thickness(8));
                    size = new Size(size.Width, Math.Max(size.Height, c_touchHeight));
                    break;
                case Picker picker:
                    size = MeasureText(picker.SelectedItem?.ToString() ?? picker.Title, picker.FontSize, widthConstraint, new Thickness(8, 0));
                    size = new Size(size.Width, Math.Max(size.Height, c_touchHeight));
                    break;
                case Switch _:
                    size = new Size(52, 32);
                    break;
                case CheckBox _:
                    size = new Size(32, 32);
                    break;
                case Slider _:
                    size = new Size(Fill(widthConstraint, 200), 40);
                    break;
                case ActivityIndicator _:
                    size = new Size(48, 48);
                    break;
                case ProgressBar _:
                    size = new Size(Fill(widthConstraint, 200), 4);
                    break;
                case Image image:
                    size = image.Source == null ? Size.Zero : new Size(48, 48);
                    break;
                case ImageButton imageButton:
                    size = imageButton.Source == null ? new Size(c_touchHeight, c_touchHeight) : new Size(48, 48);
                    break;
                case ListView listView:
                    var rows = listView.ItemsSource?.Cast<object>().Count() ?? 0;
                    size = new Size(Fill(widthConstraint, 0), rows * (listView.RowHeight > 0 ? listView.RowHeight : c_touchHeight));
                    break;
                default:
                    // Views drawn by the platform alone (web view, map ...) take the space they are given.
                    size = new Size(Fill(widthConstraint, 0), Fill(heightConstraint, 0));
                    break;
            }
            return new SizeRequest(size, new Size(Math.Min(size.Width, 40), Math.Min(size.Height, 40)));
        }

        private static double Fill(double constraint, double fallback)
        {
            return double.IsInfinity(constraint) || double.IsNaN(constraint) ? fallback : constraint;
        }

        private static Size MeasureText(string text, double fontSize, double widthConstraint, Thickness padding)
        {
            if (fontSize <= 0)
            {
                fontSize = 14;
            }
            var lines = (text ?? string.Empty).Replace("\r\n", "\n").Split('\n');
            var charWidth = fontSize * c_charWidthFactor;
            var available = double.IsInfinity(widthConstraint) ? double.PositiveInfinity : Math.Max(charWidth, widthConstraint - padding.HorizontalThickness);
            double width = 0;
            var lineCount = 0;
            foreach (var line in lines)
            {
                var lineWidth = line.Length * charWidth;
                var wrapped = Math.Max(1, (int)Math.Ceiling(lineWidth / available));
                lineCount += wrapped;
                width = Math.Max(width, Math.Min(lineWidth, available));
            }
            return new Size(Math.Ceiling(width + padding.HorizontalThickness), Math.Ceiling(lineCount * fontSize * c_lineHeightFactor + padding.VerticalThickness));
        }
    }
}
