// Stand-in for the phone's display and touch screen: reads what the app shows (the page on top, its title and
// toolbar, the visible controls, list rows, the open dialog) as text lines, and finds what the user touches
// (a control, a row, a toolbar item) by its text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using LANROLIA.MobileClient.Helpers;
using MasterDetails.Controls;
using MasterDetails.Helpers;
using PhoneStandIn;
using TK.CustomMap;
using Xamarin.Forms;

namespace LANROLIA.PhoneDevice
{
    /// <summary>Something on the screen the user can act on.</summary>
    internal sealed class Target
    {
        public Target(string kind, string text, Element element, Action tap)
        {
            Kind = kind;
            Text = text ?? string.Empty;
            Element = element;
            Tap = tap;
        }

        /// <summary>button, link, row, toolbar, switch, entry, slide ...</summary>
        public string Kind { get; }

        public string Text { get; }

        public Element Element { get; }

        /// <summary>What a tap does; null when tapping does nothing (an entry is typed into instead).</summary>
        public Action Tap { get; }

        /// <summary>Numbered kinds (entries, switches, pickers) are also named by "kind N".</summary>
        public int Number { get; set; }
    }

    /// <summary>One reading of the screen: the lines to print and the targets on it.</summary>
    internal sealed class Screen
    {
        /// <summary>A picker with more choices shows only how many it has.</summary>
        private const int c_maxChoicesShown = 12;

        private readonly List<string> m_lines = new List<string>();
        private readonly List<Target> m_targets = new List<Target>();
        private readonly Dictionary<string, int> m_counters = new Dictionary<string, int>();

        public IReadOnlyList<string> Lines => m_lines;

        public IReadOnlyList<Target> Targets => m_targets;

        /// <summary>Reads the screen; call on the phone's main thread.</summary>
        public static Screen Read(AndroidPhone phone)
        {
            var screen = new Screen();
            screen.ReadAll(phone);
            return screen;
        }

        /// <summary>The target a command names: "3" or "entry 3" by number, else by text (exact, then the start, then a part).</summary>
        public Target Find(string name, Func<Target, bool> filter = null)
        {
            name = (name ?? string.Empty).Trim();
            var candidates = m_targets.Where(t => filter == null || filter(t)).ToList();
            var numbered = Regex.Match(name, @"^(?:(?<kind>[a-z]+)\s+)?(?<n>\d+)$");
            if (numbered.Success)
            {
                var number = int.Parse(numbered.Groups["n"].Value);
                var kind = numbered.Groups["kind"].Success ? numbered.Groups["kind"].Value : null;
                var byNumber = candidates.FirstOrDefault(t => t.Number == number && (kind == null || t.Kind == kind));
                if (byNumber != null) return byNumber;
            }
            return candidates.FirstOrDefault(t => string.Equals(t.Text.Trim(), name, StringComparison.OrdinalIgnoreCase))
                ?? candidates.FirstOrDefault(t => t.Text.TrimStart().StartsWith(name, StringComparison.OrdinalIgnoreCase))
                ?? candidates.FirstOrDefault(t => t.Text.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private void ReadAll(AndroidPhone phone)
        {
            if (phone.TopActivity == null)
            {
                m_lines.Add("== home screen (the app is in the background; 'open' brings it back) ==");
            }
            else
            {
                ReadPage();
            }

            var loading = PhoneState.LoadingText;
            if (loading != null) m_lines.Add($"(busy{(loading.Length > 0 ? ": " + loading : string.Empty)})");

            foreach (var dialog in PhoneState.OpenDialogs)
            {
                var text = string.Join(" - ", new[] { dialog.Title, dialog.Message }.Where(t => !string.IsNullOrWhiteSpace(t)));
                m_lines.Add($"<{dialog.Kind}> {text}  {string.Join(" ", dialog.Buttons.Select(b => "[" + b + "]"))}  ('answer <button>')");
            }

            foreach (var posted in phone.Notifications.Posted)
            {
                m_lines.Add($"(notification {posted.Key}) {posted.Value.Title}: {posted.Value.Text}");
            }
        }

        private void ReadPage()
        {
            var page = PhoneScreen.VisiblePage;
            if (page == null)
            {
                m_lines.Add("== (nothing shown) ==");
                return;
            }
            m_lines.Add($"== {TitleOf(page)} ==");

            var toolbar = new List<string>();
            for (Element e = page; e != null && !(e is Application); e = e.Parent)
            {
                if (!(e is Page owner)) continue;
                foreach (var item in owner.ToolbarItems)
                {
                    var text = !string.IsNullOrEmpty(item.Text) ? item.Text : FileOf(item.IconImageSource) ?? "(icon)";
                    toolbar.Add("[" + text + "]");
                    var target = item;
                    m_targets.Add(new Target("toolbar", text, item, () => ((IMenuItemController)target).Activate()));
                }
            }
            if (toolbar.Count > 0) m_lines.Add("toolbar: " + string.Join(" ", toolbar));

            Walk(page, 0);
        }

        private static string TitleOf(Page page)
        {
            for (Element e = page; e != null && !(e is Application); e = e.Parent)
            {
                if (e is Page p && !string.IsNullOrWhiteSpace(p.Title)) return p.Title;
            }
            return page.GetType().Name;
        }

        private void Walk(Element element, int depth)
        {
            if (element is VisualElement visual && !visual.IsVisible) return;

            switch (element)
            {
                case Page page when depth > 0:
                    // Pages inside the visible page (none in this app) are shown on their own.
                    return;
                case SelectableButton selectable:
                    var caption = string.IsNullOrWhiteSpace(selectable.Text)
                        ? FileOf(selectable.Selected ? selectable.SelectedImage : selectable.UnselectedImage) ?? "(icon)"
                        : selectable.Text;
                    AddTarget("button", caption + (selectable.ButtonMode == SelectableButton.EButtonMode.eSwitch && selectable.Selected ? " (selected)" : string.Empty),
                        selectable, selectable.IsEnabled ? () => TapGestures(selectable) : (Action)null, caption);
                    return;
                case SliderControl slide:
                    AddTarget("slide", $"{(slide.SliderIsLeft ? "[o    ]" : "[    o]")} {slide.TextRight}{(string.IsNullOrEmpty(slide.TextLeft) ? string.Empty : " / " + slide.TextLeft)}  ('slide right' / 'slide left')", slide, null);
                    return;
                case Button button:
                    var buttonCaption = string.IsNullOrWhiteSpace(button.Text) ? FileOf(button.ImageSource) ?? "(icon)" : button.Text;
                    AddTarget("button", buttonCaption + (button.IsEnabled ? string.Empty : " (disabled)"), button, button.IsEnabled ? button.SendClicked : (Action)null, buttonCaption);
                    return;
                case ImageButton imageButton:
                    AddTarget("button", FileOf(imageButton.Source) ?? "(image)", imageButton, imageButton.IsEnabled ? imageButton.SendClicked : (Action)null);
                    return;
                case Entry entry:
                    AddNumbered("entry", $"{entry.Placeholder}: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}", entry, entry.Placeholder);
                    return;
                case Editor editor:
                    AddNumbered("editor", $"{editor.Placeholder}: {editor.Text}", editor, editor.Placeholder);
                    return;
                case Switch toggle:
                    AddNumbered("switch", toggle.IsToggled ? "on" : "off", toggle, null, () => toggle.IsToggled = !toggle.IsToggled);
                    return;
                case CheckBox check:
                    AddNumbered("checkbox", check.IsChecked ? "checked" : "not checked", check, null, () => check.IsChecked = !check.IsChecked);
                    return;
                case Slider slider:
                    AddNumbered("slider", $"{slider.Value:0.##} ({slider.Minimum:0.##}..{slider.Maximum:0.##})", slider, null);
                    return;
                case Picker picker:
                    var choices = ChoicesOf(picker);
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < choices.Count ? choices[picker.SelectedIndex] : "(none)";
                    var offered = choices.Count <= c_maxChoicesShown ? "one of: " + string.Join(" | ", choices) : choices.Count + " choices";
                    AddNumbered("picker", $"{picker.Title}: {selected}  ({offered})", picker, picker.Title);
                    return;
                case Label label:
                    var text = label.FormattedText?.ToString() ?? label.Text;
                    if (string.IsNullOrWhiteSpace(text)) return;
                    if (HasTapGesture(label)) AddTarget("link", text, label, label.IsEnabled ? () => TapGestures(label) : (Action)null);
                    else m_lines.Add(text.Trim());
                    return;
                case ListView list:
                    ReadList(list);
                    return;
                case WebView web:
                    ReadWeb(web);
                    return;
                case TKCustomMap map:
                    ReadMap(map);
                    return;
                case View view when HasTapGesture(view):
                    var inner = string.Join(" ", TextsIn(view));
                    AddTarget("tap", string.IsNullOrWhiteSpace(inner) ? FileOf((view as Image)?.Source) ?? view.GetType().Name : inner, view, view.IsEnabled ? () => TapGestures(view) : (Action)null);
                    return;
                case Image image:
                    m_lines.Add("[image] " + (FileOf(image.Source) ?? "(picture)"));
                    return;
            }

            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                Walk(child, depth + 1);
            }
        }

        /// <summary>The texts a picker offers, in order.</summary>
        internal static IList<string> ChoicesOf(Picker picker)
        {
            if (picker.Items.Count > 0) return picker.Items;
            return (picker.ItemsSource as IEnumerable)?.Cast<object>().Select(o => o?.ToString() ?? string.Empty).ToList() ?? new List<string>();
        }

        private void AddTarget(string kind, string shown, Element element, Action tap, string name = null)
        {
            m_lines.Add($"[{kind}] {shown}");
            m_targets.Add(new Target(kind, name ?? shown, element, tap));
        }

        private void AddNumbered(string kind, string shown, Element element, string name, Action tap = null)
        {
            m_counters.TryGetValue(kind, out var n);
            m_counters[kind] = ++n;
            m_lines.Add($"[{kind} {n}] {shown}");
            m_targets.Add(new Target(kind, name ?? string.Empty, element, tap) { Number = n });
        }

        private void ReadList(ListView list)
        {
            var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (var g = 0; g < rows.Count; g++)
                {
                    var group = rows.GetGroup(g);
                    m_lines.Add("  " + string.Join(" ", TextsOfCell(group.HeaderContent)));
                    for (var i = 0; i < group.Count; i++)
                    {
                        var groupIndex = g;
                        var index = i;
                        var cell = group[i];
                        AddRow(cell, () => list.NotifyRowTapped(groupIndex, index, cell));
                    }
                }
                return;
            }
            for (var i = 0; i < rows.Count; i++)
            {
                var index = i;
                var cell = rows[i];
                AddRow(cell, () => list.NotifyRowTapped(index, cell));
            }
        }

        private void AddRow(Cell cell, Action tap)
        {
            var text = string.Join(" | ", TextsOfCell(cell));
            var selected = cell.Parent is ListView list && list.SelectedItem != null && Equals(list.SelectedItem, cell.BindingContext);
            m_lines.Add($"  {(selected ? ">" : "-")} {text}");
            m_targets.Add(new Target("row", text, cell, cell.IsEnabled ? tap : null));
        }

        private static IEnumerable<string> TextsOfCell(Cell cell)
        {
            switch (cell)
            {
                case null:
                    return Enumerable.Empty<string>();
                case TextCell textCell:
                    return new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrWhiteSpace(t));
                case SwitchCell switchCell:
                    return new[] { switchCell.Text + ": " + (switchCell.On ? "on" : "off") };
                case EntryCell entryCell:
                    return new[] { entryCell.Label + ": " + entryCell.Text };
                case ViewCell viewCell when viewCell.View != null:
                    return TextsIn(viewCell.View);
                default:
                    return Enumerable.Empty<string>();
            }
        }

        /// <summary>The visible texts inside an element, in order.</summary>
        private static IEnumerable<string> TextsIn(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible) yield break;
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText?.ToString() ?? label.Text;
                    if (!string.IsNullOrWhiteSpace(text)) yield return text.Trim();
                    yield break;
                case Button button:
                    if (!string.IsNullOrWhiteSpace(button.Text)) yield return button.Text;
                    yield break;
                case SelectableButton selectable:
                    if (!string.IsNullOrWhiteSpace(selectable.Text)) yield return selectable.Text;
                    yield break;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                foreach (var text in TextsIn(child)) yield return text;
            }
        }

        /// <summary>
        /// The map: its region, its pins (a pin and its callout are tapped by the pin's title) and its routes;
        /// a long press goes to the centre of the region.
        /// </summary>
        private void ReadMap(TKCustomMap map)
        {
            m_lines.Add($"[map] {map.MapRegion}  ('pin <title>', 'callout <title>', 'longpress')");
            m_targets.Add(new Target("longpress", string.Empty, map, () => map.LongPress(map.MapRegion.Center)));
            foreach (var pin in map.Pins?.ToList() ?? new List<TKCustomMapPin>())
            {
                var title = pin.Title ?? pin.ID;
                m_lines.Add($"  [pin] {pin}{(Equals(map.SelectedPin, pin) ? " (selected)" : string.Empty)}");
                m_targets.Add(new Target("pin", title, map, () => map.TapPin(pin)));
                m_targets.Add(new Target("callout", title, map, () =>
                {
                    if (!map.TapCallout(pin)) throw new InvalidOperationException($"the callout of '{title}' does not react");
                }));
            }
            foreach (var route in map.Routes?.ToList() ?? new List<TK.CustomMap.Overlays.TKRoute>())
            {
                m_lines.Add("  [route] " + route);
            }
        }

        private void ReadWeb(WebView web)
        {
            switch (web.Source)
            {
                case HtmlWebViewSource html:
                    foreach (var line in HtmlToLines(html.Html)) m_lines.Add("  " + line);
                    break;
                case UrlWebViewSource url:
                    m_lines.Add("[web] " + url.Url);
                    break;
            }
        }

        /// <summary>The text of an HTML page, one line per block (paragraph, heading, list item, line break).</summary>
        internal static IEnumerable<string> HtmlToLines(string html)
        {
            if (string.IsNullOrEmpty(html)) return Enumerable.Empty<string>();
            // A WebView on a device renders the page and runs its scripts. Here, script, style and
            // head blocks are only cut out and the tags stripped to text.
            var text = Regex.Replace(html, @"<(script|style|head)[^>]*>.*?</\1>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<(br|/p|/h[1-6]|/li|/div|/tr|/title)[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<li[^>]*>", "* ", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]+>", string.Empty);
            return WebUtility.HtmlDecode(text)
                .Split('\n')
                .Select(l => Regex.Replace(l, @"\s+", " ").Trim())
                .Where(l => l.Length > 0);
        }

        private static bool HasTapGesture(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        /// <summary>
        /// Every TapGestureRecognizer on the view fires once, whatever its NumberOfTapsRequired. On
        /// a device, Xamarin.Forms fires a recognizer on a single tap only when it requires one
        /// tap.
        /// </summary>
        private static void TapGestures(View view)
        {
            foreach (var gesture in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
            {
                gesture.SendTapped(view);
            }
        }

        /// <summary>The picture's file: a file's name, or the asset a stream was opened on.</summary>
        private static string FileOf(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case StreamImageSource stream when stream.Stream?.Invoke(CancellationToken.None).Result is FileStream asset:
                    return Path.GetFileName(asset.Name);
                default:
                    return null;
            }
        }

        /// <summary>
        /// A swipe over a slide control (its pan gesture: started, moved across the whole width, completed), to the
        /// right or to the left.
        /// </summary>
        public static bool Swipe(SliderControl slide, bool toRight)
        {
            var pan = FindPanGesture(slide);
            if (pan == null) return false;
            var target = pan.Item1;
            var gesture = pan.Item2;
            // The pan goes in four equal steps over at least the screen's width, ending with the
            // completed event. On a device, the platform reports the movement in as many updates
            // as the finger produces.
            var distance = Math.Max(slide.Width, PhoneScreen.Width) * (toRight ? 1 : -1);
            const int gestureId = 1;
            gesture.SendPanStarted(target, gestureId);
            for (var step = 1; step <= 4; step++)
            {
                gesture.SendPan(target, distance * step / 4, 0, gestureId);
            }
            gesture.SendPanCompleted(target, gestureId);
            return true;
        }

        private static Tuple<View, PanGestureRecognizer> FindPanGesture(Element element)
        {
            if (element is View view)
            {
                var pan = view.GestureRecognizers.OfType<PanGestureRecognizer>().FirstOrDefault();
                if (pan != null) return Tuple.Create(view, pan);
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                var found = FindPanGesture(child);
                if (found != null) return found;
            }
            return null;
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            foreach (var line in m_lines) builder.AppendLine(line);
            return builder.ToString();
        }
    }
}
