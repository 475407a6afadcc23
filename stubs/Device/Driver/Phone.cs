// Stand-in for a person using the Android phone: reads the screen as text and taps, types, picks and goes back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace LanreDex.Headless
{
    /// <summary>
    /// Drives the headless device. Every command runs on the main loop, then waits until the loop is
    /// idle; commands: show, tap, type, pick, back, answer, wait, quit.
    /// </summary>
    public sealed class Phone
    {
        private sealed class Target
        {
            public Element Element;
            public string Name;
            public string Text;
        }

        private static readonly BindablePropertyKey IsFocusedKey = (BindablePropertyKey)typeof(VisualElement)
            .GetField("IsFocusedPropertyKey", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).GetValue(null);

        private readonly List<Target> targets = new List<Target>();
        private readonly Dictionary<Element, string> names = new Dictionary<Element, string>(ReferenceEqualityComparer.Instance);
        private readonly Dictionary<Element, Action> extraTaps = new Dictionary<Element, Action>(ReferenceEqualityComparer.Instance);
        private readonly Dictionary<ItemsView, Dictionary<object, View>> realized = new Dictionary<ItemsView, Dictionary<object, View>>();
        private DateTime lastScreen = DateTime.MinValue;

        private Phone()
        {
        }

        /// <summary>How long a command may keep the device busy before the screen is shown anyway.</summary>
        public int IdleTimeoutMs { get; set; } = 10000;

        /// <summary>False when the last command left the device busy past IdleTimeoutMs.</summary>
        public bool LastWasIdle { get; private set; } = true;

        public Activity Activity => DeviceScreen.Activity;

        /// <summary>Launches the activity as Android would (its OnCreate on the main loop) and waits until idle.</summary>
        public static Phone Start(Func<Activity> makeActivity)
        {
            System.Net.Http.HttpClient.DefaultProxy = Network;
            var phone = new Phone();
            DeviceScreen.Launch(makeActivity);
            phone.LastWasIdle = DeviceScreen.WaitIdle(phone.IdleTimeoutMs);
            return phone;
        }

        /// <summary>Runs one command line and returns the screen afterwards (with "error: ..." first when it failed).</summary>
        public string Execute(string line)
        {
            var words = Split(line);
            if (words.Count == 0)
            {
                return Screen();
            }
            string error = null;
            try
            {
                string Arg(int i) => i < words.Count ? words[i] : throw new ArgumentException("usage: " + Usage);
                switch (words[0].ToLowerInvariant())
                {
                    case "show":
                        return Screen();
                    case "tap":
                        Tap(string.Join(" ", words.Skip(1)));
                        break;
                    case "type":
                        Type(Arg(1), string.Join(" ", words.Skip(2)));
                        break;
                    case "pick":
                        Pick(Arg(1), string.Join(" ", words.Skip(2)));
                        break;
                    case "back":
                        Back();
                        break;
                    case "answer":
                        Answer(string.Join(" ", words.Skip(1)));
                        break;
                    case "wait":
                        Wait(double.Parse(Arg(1), CultureInfo.InvariantCulture));
                        break;
                    case "gps":
                        Gps(string.Join(" ", words.Skip(1)));
                        break;
                    case "net":
                        Net(Arg(1));
                        break;
                    case "scan":
                        Scan(string.Join(" ", words.Skip(1)));
                        break;
                    case "scroll":
                        Scroll(Arg(1));
                        break;
                    case "quit":
                        Quit();
                        return "quit";
                    default:
                        throw new ArgumentException("usage: " + Usage);
                }
            }
            catch (Exception ex)
            {
                error = "error: " + (ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex).Message;
            }
            var screen = Screen();
            return error == null ? screen : error + Environment.NewLine + screen;
        }

        /// <summary>The commands; "type input TEXT" fills a pending prompt, whose accept button returns it.</summary>
        public const string Usage = "show | tap NAME-or-TEXT | type NAME TEXT | pick NAME VALUE | back | answer BUTTON | wait SECONDS | gps LAT LON (or off) | net on|off | scan TEXT | scroll NAME | quit";

        /// <summary>Taps the named or labelled view: a button, gesture, list row, toolbar item, tab or dialog button.</summary>
        public void Tap(string target)
        {
            var dialog = DeviceScreen.Dialogs.LastOrDefault();
            if (dialog != null)
            {
                dialog.Answer(target);
            }
            else
            {
                DeviceScreen.Run(() => TapElement(Find(target, null)));
            }
            Settle();
        }

        /// <summary>Types into an Entry, Editor or SearchBar (found by name, placeholder or text), then completes it; or into a prompt.</summary>
        public void Type(string name, string text)
        {
            var dialog = DeviceScreen.Dialogs.LastOrDefault();
            if (dialog != null && dialog.IsPrompt)
            {
                dialog.Input = text;
                return;
            }
            DeviceScreen.Run(() =>
            {
                var input = (InputView)Find(name, e => e is InputView);
                SetFocus(input, true);
                // The whole text is set in one assignment, so TextChanged fires once with the full
                // text. Typing on a real keyboard changes the text one character at a time, firing
                // it for each step.
                input.Text = text;
                (input as Entry)?.SendCompleted();
                (input as ISearchBarController)?.OnSearchButtonPressed();
                SetFocus(input, false);
            });
            Settle();
        }

        /// <summary>Picks a value: Picker item, DatePicker date, TimePicker time, Switch/CheckBox on or off, Slider/Stepper value, RadioButton.</summary>
        public void Pick(string name, string value)
        {
            DeviceScreen.Run(() =>
            {
                var element = Find(name, e => e is Picker || e is DatePicker || e is TimePicker || e is Switch || e is CheckBox || e is Slider || e is Stepper || e is RadioButton);
                var culture = CultureInfo.CurrentCulture;
                switch (element)
                {
                    case Picker picker:
                        var items = picker.Items.ToList();
                        int index = items.FindIndex(i => string.Equals(i, value, StringComparison.OrdinalIgnoreCase));
                        if (index < 0 && !int.TryParse(value, out index))
                        {
                            throw new ArgumentException($"no item \"{value}\"; items: {string.Join(" | ", items)}");
                        }
                        // The index is set directly, so the item list the Android picker opens is
                        // never shown. A value that matches no item but parses as a number is used
                        // as the index as it is.
                        picker.SelectedIndex = index;
                        break;
                    case DatePicker datePicker:
                        datePicker.Date = DateTime.TryParse(value, culture, DateTimeStyles.None, out var date) ? date : DateTime.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case TimePicker timePicker:
                        timePicker.Time = TimeSpan.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case Switch toggle:
                        toggle.IsToggled = ParseOnOff(value);
                        break;
                    case CheckBox check:
                        check.IsChecked = ParseOnOff(value);
                        break;
                    case Slider slider:
                        slider.Value = double.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case Stepper stepper:
                        stepper.Value = double.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case RadioButton radio:
                        radio.IsChecked = string.IsNullOrEmpty(value) || ParseOnOff(value);
                        break;
                }
            });
            Settle();
        }

        /// <summary>The back key: closes a dialog, else the activity handles it (popup, modal page, page, then finish).</summary>
        public void Back()
        {
            var dialog = DeviceScreen.Dialogs.LastOrDefault();
            if (dialog != null)
            {
                dialog.Dismiss();
            }
            else
            {
                DeviceScreen.Run(() => DeviceScreen.Activity.OnBackPressed());
            }
            Settle();
        }

        /// <summary>Taps a button of the top dialog showing it.</summary>
        public void Answer(string button)
        {
            var dialog = DeviceScreen.Dialogs.Reverse().FirstOrDefault(d => d.Buttons.Any(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase)));
            if (dialog == null)
            {
                throw new ArgumentException($"no dialog shows \"{button}\"");
            }
            dialog.Answer(button);
            Settle();
        }

        /// <summary>Lets the device run for a while, then waits until it is idle.</summary>
        public void Wait(double seconds)
        {
            Thread.Sleep(TimeSpan.FromSeconds(seconds));
            Settle();
        }

        /// <summary>Sets the position the geolocator stand-in reports, or "off" for none.</summary>
        public void Gps(string value)
        {
            var geolocator = System.Type.GetType("Plugin.Geolocator.CrossGeolocator, Plugin.Geolocator", true).GetProperty("Current").GetValue(null);
            var parts = value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            object position = value.Trim() == "off" ? null : Activator.CreateInstance(System.Type.GetType("Plugin.Geolocator.Abstractions.Position, Plugin.Geolocator", true),
                double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
            DeviceScreen.Run(() => geolocator.GetType().GetProperty("CurrentPosition").SetValue(geolocator, position));
            Settle();
        }

        /// <summary>Switches the phone's network on or off: both connectivity stand-ins report it, and no request leaves the phone while it is off.</summary>
        public void Net(string value)
        {
            bool on = ParseOnOff(value);
            DeviceScreen.Run(() => SetNetwork(on));
            Settle();
        }

        /// <summary>The phone's network on or off, as Net sets it; a new phone starts with it on.</summary>
        public static void SetNetwork(bool on)
        {
            Network.IsOn = on;
            var connectivity = System.Type.GetType("Plugin.Connectivity.CrossConnectivity, Plugin.Connectivity", true).GetProperty("Current").GetValue(null);
            var access = System.Type.GetType("Xamarin.Essentials.NetworkAccess, Xamarin.Essentials", true);
            connectivity.GetType().GetProperty("IsConnected").SetValue(connectivity, on);
            System.Type.GetType("Xamarin.Essentials.Connectivity, Xamarin.Essentials", true).GetProperty("NetworkAccess").SetValue(null, Enum.Parse(access, on ? "Internet" : "None"));
        }

        /// <summary>The phone's network, as every HTTP request of the process sees it: while it is off, requests go to a closed local port and fail.</summary>
        public static readonly NetworkSwitch Network = new NetworkSwitch();

        public sealed class NetworkSwitch : System.Net.IWebProxy
        {
            public bool IsOn { get; set; } = true;
            public System.Net.ICredentials Credentials { get; set; }
            /// <summary>
            /// While the switch is off, every request is sent to this local port and fails as a
            /// refused connection. A phone with no network fails differently, with no route or a
            /// name lookup that cannot be resolved.
            /// </summary>
            public Uri GetProxy(Uri destination) => new Uri("http://127.0.0.1:9");
            public bool IsBypassed(Uri host) => IsOn;
        }

        /// <summary>Scrolls the named ScrollView to its end (its Scrolled event fires).</summary>
        public void Scroll(string name)
        {
            DeviceScreen.Run(() =>
            {
                var scroll = (ScrollView)Find(name, e => e is ScrollView);
                ((IScrollViewController)scroll).SetScrolledPosition(0, Math.Max(0, scroll.ContentSize.Height - scroll.Height));
            });
            Settle();
        }

        /// <summary>The camera sees a QR code holding the text: the scanner view on screen reads it.</summary>
        public void Scan(string text)
        {
            DeviceScreen.Run(() =>
            {
                Render();
                var scanner = targets.Select(t => t.Element).FirstOrDefault(e => e.GetType().GetMethod("Scan", new[] { typeof(string) }) != null)
                    ?? throw new InvalidOperationException("no scanner on screen");
                if (!(bool)scanner.GetType().GetMethod("Scan", new[] { typeof(string) }).Invoke(scanner, new object[] { text }))
                {
                    throw new InvalidOperationException("the scanner is not scanning");
                }
            });
            Settle();
        }

        /// <summary>The app goes to the background (OnSleep), then the device program ends.</summary>
        public void Quit()
        {
            DeviceScreen.Run(() => Xamarin.Forms.Application.Current?.SendSleep());
            DeviceScreen.WaitIdle(IdleTimeoutMs);
            DeviceScreen.End("quit");
        }

        public bool Settle()
        {
            LastWasIdle = DeviceScreen.WaitIdle(IdleTimeoutMs);
            return LastWasIdle;
        }

        /// <summary>Finds a view on the current screen by x:Name, text, placeholder, then part of its text.</summary>
        public Element Find(string key, Func<Element, bool> filter)
        {
            if (!DeviceScreen.IsMainThread)
            {
                return DeviceScreen.Invoke(() => Find(key, filter));
            }
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("usage: " + Usage);
            }
            Render();
            var candidates = targets.Where(t => filter == null || filter(t.Element)).ToList();
            var found = candidates.FirstOrDefault(t => t.Name == key)
                ?? candidates.FirstOrDefault(t => string.Equals(t.Name, key, StringComparison.OrdinalIgnoreCase))
                ?? candidates.FirstOrDefault(t => t.Text == key)
                ?? candidates.FirstOrDefault(t => string.Equals(t.Text, key, StringComparison.OrdinalIgnoreCase))
                ?? candidates.FirstOrDefault(t => string.Equals(Placeholder(t.Element), key, StringComparison.OrdinalIgnoreCase))
                ?? candidates.FirstOrDefault(t => t.Text != null && t.Text.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0);
            if (found == null)
            {
                throw new ArgumentException($"nothing on screen matches \"{key}\"");
            }
            return found.Element;
        }

        /// <summary>The current screen as text: dialogs and toasts, then the top popup or the pages on screen.</summary>
        public string Screen()
        {
            return DeviceScreen.Invoke(Render);
        }

        private string Render()
        {
            targets.Clear();
            names.Clear();
            extraTaps.Clear();
            var text = new StringBuilder();
            if (!LastWasIdle)
            {
                text.AppendLine("(still busy)");
            }
            if (DeviceScreen.Ended)
            {
                text.AppendLine("(app ended)");
            }
            foreach (var dialog in DeviceScreen.Dialogs.Reverse())
            {
                text.AppendLine($"[{dialog.Kind}] {OneLine(dialog.Title)}");
                if (!string.IsNullOrEmpty(dialog.Message))
                {
                    text.AppendLine("  " + OneLine(dialog.Message));
                }
                if (dialog.IsPrompt)
                {
                    text.AppendLine($"  input \"{OneLine(dialog.Input)}\"");
                }
                text.AppendLine("  " + string.Join(" ", dialog.Buttons.Select(b => "[" + b + "]")));
            }
            foreach (var toast in DeviceScreen.Toasts.Where(t => !t.Cancelled && (t.IsVisible || t.Shown > lastScreen)))
            {
                text.AppendLine($"[toast] {OneLine(toast.Text)} ({(toast.IsLong ? "Long" : "Short")})");
            }
            lastScreen = DateTime.UtcNow;
            var popup = DeviceScreen.Popups().LastOrDefault();
            var pages = popup != null ? new[] { popup } : DeviceScreen.PageChain();
            if (popup != null)
            {
                text.AppendLine("(popup over " + string.Join(" > ", DeviceScreen.PageChain().Select(p => p.GetType().Name)) + ")");
            }
            foreach (var page in pages)
            {
                RenderPage(page, text);
            }
            return text.ToString();
        }

        private void RenderPage(Page page, StringBuilder text)
        {
            CollectNames(page);
            var header = new StringBuilder("== " + page.GetType().Name);
            if (!string.IsNullOrEmpty(page.Title))
            {
                header.Append($" \"{OneLine(page.Title)}\"");
            }
            foreach (var item in page.ToolbarItems)
            {
                header.Append($" [{item.Text}]");
                AddTarget(item, null, item.Text);
                extraTaps[item] = () => ((IMenuItemController)item).Activate();
            }
            if (page is TabbedPage tabbed)
            {
                foreach (var tab in tabbed.Children)
                {
                    header.Append(tab == tabbed.CurrentPage ? $" *{tab.Title}*" : $" [{tab.Title}]");
                    AddTarget(tab, null, tab.Title);
                    extraTaps[tab] = () => tabbed.CurrentPage = tab;
                }
            }
            if (page.BackgroundColor != Color.Default)
            {
                header.Append(" BackgroundColor " + page.BackgroundColor.ToHex());
            }
            text.AppendLine(header.ToString());
            if (page is ContentPage content)
            {
                Walk(content.Content, 1, text);
            }
        }

        private void Walk(Element element, int depth, StringBuilder text)
        {
            if (element == null || (element is VisualElement visual && !visual.IsVisible))
            {
                return;
            }
            CollectNames(element);
            names.TryGetValue(element, out var name);
            name = name ?? element.StyleId ?? element.AutomationId;
            var value = TextOf(element, out var extra);
            var view = element as View;
            bool tappable = view != null && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            bool control = element is Button || element is ImageButton || element is InputView || element is Picker || element is DatePicker
                || element is TimePicker || element is Switch || element is CheckBox || element is Slider || element is Stepper || element is RadioButton;
            // A view with its own Clicked event (an animation) taps like a tappable view.
            tappable = tappable || (view != null && !control && Clicked(view) != null);
            if (name != null || value != null || control || tappable)
            {
                var line = new StringBuilder(new string(' ', depth * 2) + element.GetType().Name);
                if (name != null)
                {
                    line.Append("#" + name);
                }
                if (value != null)
                {
                    line.Append($" \"{OneLine(value)}\"");
                }
                line.Append(extra);
                string handler = tappable && name == null ? TapHandler(view) : null;
                if (tappable)
                {
                    line.Append(handler == null ? " [tap]" : $" [tap {handler}]");
                }
                if (element is VisualElement ve && !ve.IsEnabled)
                {
                    line.Append(" (disabled)");
                }
                text.AppendLine(line.ToString());
                AddTarget(element, name ?? handler, value);
                depth++;
            }
            if (element is Label label && label.FormattedText != null)
            {
                foreach (var span in label.FormattedText.Spans.Where(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any()))
                {
                    text.AppendLine($"{new string(' ', depth * 2)}Span \"{OneLine(span.Text)}\" [tap]");
                    AddTarget(span, null, span.Text);
                    extraTaps[span] = () => SendTaps(span.GestureRecognizers, label);
                }
            }
            switch (element)
            {
                case ListView list:
                    RenderListView(list, depth, text);
                    break;
                case ItemsView items:
                    RenderItemsView(items, depth, text);
                    break;
                case TableView table:
                    foreach (var section in table.Root)
                    {
                        text.AppendLine($"{new string(' ', depth * 2)}-- {section.Title}");
                        foreach (var cell in section)
                        {
                            RenderRow(cell, depth, text, () => typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(cell, null));
                        }
                    }
                    break;
                default:
                    if (element.GetType().GetProperty("Pins")?.GetValue(element) is IEnumerable pins)
                    {
                        RenderPins(element, pins, depth, text);
                    }
                    foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                    {
                        Walk(child, depth, text);
                    }
                    break;
            }
        }

        private void RenderListView(ListView list, int depth, StringBuilder text)
        {
            Walk(list.Header as View, depth, text);
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < cells.Count; g++)
                {
                    var group = cells.GetGroup(g);
                    int groupIndex = g;
                    RenderRow(group.HeaderContent, depth, text, null);
                    // Only the first 50 rows of each group are shown and can be tapped here. A
                    // real list reaches later rows by scrolling, and no command here scrolls a
                    // ListView.
                    for (int i = 0; i < group.Count && i < 50; i++)
                    {
                        var cell = group[i];
                        int index = i;
                        RenderRow(cell, depth + 1, text, () => list.NotifyRowTapped(groupIndex, index, cell));
                    }
                }
            }
            else
            {
                // As with groups, rows after the 50th are neither shown nor tappable. On a device
                // they are reached by scrolling.
                for (int i = 0; i < cells.Count && i < 50; i++)
                {
                    var cell = cells[i];
                    int index = i;
                    RenderRow(cell, depth, text, () => list.NotifyRowTapped(index, cell));
                }
            }
            Walk(list.Footer as View, depth, text);
        }

        /// <summary>A map's visible pins: what each stands for and its status (the colour of its ring); a tap clicks the pin.</summary>
        private void RenderPins(Element map, IEnumerable pins, int depth, StringBuilder text)
        {
            object Get(object o, string property) => o?.GetType().GetProperty(property)?.GetValue(o);
            foreach (var pin in pins.Cast<BindableObject>().Where(p => !Equals(Get(p, "IsVisible"), false)).ToList())
            {
                var context = pin.BindingContext;
                string value = Get(pin, "Label") as string is string label && label != "" ? label : Get(context, "Name") as string ?? context?.GetType().Name;
                var status = Get(context, "StationStatusView");
                text.AppendLine($"{new string(' ', depth * 2)}- pin \"{OneLine(value)}\"{(status == null ? "" : $" ({status})")}");
                var target = new Label();
                AddTarget(target, null, value);
                extraTaps[target] = () => map.GetType().GetMethod("SendPinClicked").Invoke(map, new object[] { pin });
            }
        }

        private void RenderRow(Cell cell, int depth, StringBuilder text, Action tap)
        {
            if (cell == null)
            {
                return;
            }
            var value = TextOf(cell, out var extra);
            text.AppendLine($"{new string(' ', depth * 2)}- {cell.GetType().Name}{(value == null ? "" : $" \"{OneLine(value)}\"")}{extra}");
            AddTarget(cell, null, value);
            if (tap != null)
            {
                extraTaps[cell] = tap;
            }
            if (cell is ViewCell viewCell)
            {
                Walk(viewCell.View, depth + 1, text);
            }
        }

        /// <summary>CollectionView and CarouselView: each item's template is made once and kept as a logical child.</summary>
        private void RenderItemsView(ItemsView items, int depth, StringBuilder text)
        {
            // Only the first 50 items get a view, a line and a tap. A real CollectionView or
            // CarouselView reaches the rest by scrolling.
            var source = items.ItemsSource?.Cast<object>().Take(50).ToList() ?? new List<object>();
            if (source.Count == 0)
            {
                if (items.EmptyView is View emptyView)
                {
                    Walk(emptyView, depth, text);
                }
                else if (items.EmptyView != null)
                {
                    text.AppendLine($"{new string(' ', depth * 2)}\"{OneLine(items.EmptyView.ToString())}\"");
                }
            }
            if (!realized.TryGetValue(items, out var views))
            {
                realized[items] = views = new Dictionary<object, View>();
            }
            foreach (var stale in views.Keys.Where(k => !source.Contains(k)).ToList())
            {
                items.RemoveLogicalChild(views[stale]);
                views.Remove(stale);
            }
            if (items is CarouselView shown && source.Count > 0 && !source.Contains(shown.CurrentItem))
            {
                // As the Android renderer does once the items are laid out: the item at Position becomes the current one.
                shown.CurrentItem = source[Math.Min(Math.Max(shown.Position, 0), source.Count - 1)];
            }
            foreach (var item in source)
            {
                if (!views.TryGetValue(item, out var view))
                {
                    var template = items.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : items.ItemTemplate;
                    view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                    view.BindingContext = item;
                    items.AddLogicalChild(view);
                    views[item] = view;
                }
                text.AppendLine($"{new string(' ', depth * 2)}- item {source.IndexOf(item)}{(items is CarouselView c && Equals(c.CurrentItem, item) ? " (current)" : "")}");
                AddTarget(view, null, "item " + source.IndexOf(item));
                extraTaps[view] = () => Select(items, item);
                Walk(view, depth + 1, text);
            }
        }

        private static void Select(ItemsView items, object item)
        {
            if (items is SelectableItemsView selectable)
            {
                if (selectable.SelectionMode == SelectionMode.Single)
                {
                    selectable.SelectedItem = item;
                }
                else if (selectable.SelectionMode == SelectionMode.Multiple)
                {
                    if (!selectable.SelectedItems.Remove(item))
                    {
                        selectable.SelectedItems.Add(item);
                    }
                }
            }
            else if (items is CarouselView carousel)
            {
                carousel.CurrentItem = item;
            }
        }

        private void TapElement(Element element)
        {
            for (var x = element; x != null; x = x.Parent)
            {
                if (x is VisualElement visual && (!visual.IsEnabled || visual.InputTransparent && x == element))
                {
                    // A tap on a disabled view, or directly on an input-transparent one, is
                    // reported as an error. On a real phone a disabled view ignores the tap
                    // silently, and an input-transparent view passes it to whatever lies beneath.
                    throw new InvalidOperationException($"{x.GetType().Name} is disabled");
                }
                switch (x)
                {
                    case IButtonController button:
                        // Pressed, Released and Clicked are sent one straight after another. A
                        // press is never held, so a long press cannot be made this way.
                        button.SendPressed();
                        button.SendReleased();
                        button.SendClicked();
                        return;
                    case Switch toggle:
                        toggle.IsToggled = !toggle.IsToggled;
                        return;
                    case CheckBox check:
                        check.IsChecked = !check.IsChecked;
                        return;
                    case RadioButton radio:
                        radio.IsChecked = true;
                        return;
                    case InputView input:
                        SetFocus(input, true);
                        return;
                    // A tap on the RefreshView itself stands in for the pull gesture; a real
                    // device starts a refresh only when the user drags the content down. A tap on
                    // a child falls through to the checks below.
                    case RefreshView refresh when x == element:
                        // Pull to refresh.
                        refresh.IsRefreshing = true;
                        return;
                }
                var clicked = x.GetType().GetMethod("SendClicked", System.Type.EmptyTypes);
                if (clicked != null)
                {
                    clicked.Invoke(x, null);
                    return;
                }
                if (x is View view && SendTaps(view.GestureRecognizers, view))
                {
                    return;
                }
                if (extraTaps.TryGetValue(x, out var tap))
                {
                    tap();
                    return;
                }
                if (x is Page)
                {
                    break;
                }
            }
            throw new InvalidOperationException($"{element.GetType().Name} does not react to a tap");
        }

        /// <summary>The method a view's tap runs, so an unnamed tappable view can be told apart and tapped by it.</summary>
        private static string TapHandler(View view)
        {
            var field = typeof(TapGestureRecognizer).GetField("Tapped", BindingFlags.Instance | BindingFlags.NonPublic);
            var method = view.GestureRecognizers.OfType<TapGestureRecognizer>()
                .Select(tap => (field?.GetValue(tap) as Delegate)?.GetInvocationList()[0].Method.Name)
                .FirstOrDefault(m => m != null);
            method = method ?? Clicked(view)?.GetInvocationList()[0].Method.Name;
            return method == null || method.StartsWith("<") ? null : method;
        }

        private static Delegate Clicked(View view) =>
            view.GetType().GetField("Clicked", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(view) as Delegate;

        private static bool SendTaps(IEnumerable<IGestureRecognizer> recognizers, View sender)
        {
            // Recognizers that need two or more taps are never fired here. A real device fires
            // them on that many quick taps.
            var taps = recognizers.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired <= 1).ToList();
            foreach (var tap in taps)
            {
                tap.SendTapped(sender);
            }
            return taps.Count > 0;
        }

        private static void SetFocus(VisualElement element, bool focused)
        {
            ((IElementController)element).SetValueFromRenderer(IsFocusedKey, focused);
        }

        private static bool ParseOnOff(string value)
        {
            switch (value.Trim().ToLowerInvariant())
            {
                case "on":
                case "true":
                case "yes":
                case "1":
                    return true;
                case "off":
                case "false":
                case "no":
                case "0":
                    return false;
                default:
                    throw new ArgumentException($"\"{value}\" is not on or off");
            }
        }

        private void AddTarget(Element element, string name, string text)
        {
            targets.Add(new Target { Element = element, Name = name, Text = text });
        }

        /// <summary>x:Name fields: elements held in fields of the page or of a custom view.</summary>
        private void CollectNames(Element owner)
        {
            for (var type = owner.GetType(); type != null && type.Assembly != typeof(Element).Assembly; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Element).IsAssignableFrom(field.FieldType) && !field.Name.Contains('<')
                        && field.GetValue(owner) is Element value && value != owner && !names.ContainsKey(value))
                    {
                        names[value] = field.Name;
                    }
                }
            }
        }

        /// <summary>What the element shows: its text or value; extra gets placeholders and states.</summary>
        private static string TextOf(Element element, out string extra)
        {
            extra = string.Empty;
            switch (element)
            {
                case Label label:
                    return label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                case Button button:
                    // A renderer's rounded background shows its corner radius.
                    var background = Platform.GetRenderer(button)?.Control.Background as Android.Graphics.Drawables.StateListDrawable;
                    extra = background?.States.LastOrDefault().Value is Android.Graphics.Drawables.GradientDrawable normal ? $" (corner radius {normal.CornerRadius.ToString(CultureInfo.InvariantCulture)})" : "";
                    return button.Text;
                case Entry entry:
                    extra = string.IsNullOrEmpty(entry.Placeholder) ? "" : $" placeholder \"{entry.Placeholder}\"";
                    return entry.IsPassword && entry.Text != null ? new string('•', entry.Text.Length) : entry.Text ?? "";
                case Editor editor:
                    extra = string.IsNullOrEmpty(editor.Placeholder) ? "" : $" placeholder \"{editor.Placeholder}\"";
                    return editor.Text ?? "";
                case SearchBar search:
                    extra = string.IsNullOrEmpty(search.Placeholder) ? "" : $" placeholder \"{search.Placeholder}\"";
                    return search.Text ?? "";
                case Picker picker:
                    extra = (string.IsNullOrEmpty(picker.Title) ? "" : $" title \"{picker.Title}\"") + $" items [{string.Join(" | ", picker.Items.Take(20))}]";
                    return picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "";
                case DatePicker date:
                    return date.Date.ToString(string.IsNullOrEmpty(date.Format) ? "d" : date.Format);
                case TimePicker time:
                    return DateTime.Today.Add(time.Time).ToString(string.IsNullOrEmpty(time.Format) ? "t" : time.Format);
                case Switch toggle:
                    return toggle.IsToggled ? "on" : "off";
                case CheckBox check:
                    return check.IsChecked ? "on" : "off";
                case RadioButton radio:
                    extra = radio.IsChecked ? " (checked)" : "";
                    return radio.Content?.ToString();
                case Slider slider:
                    return slider.Value.ToString(CultureInfo.InvariantCulture);
                case Stepper stepper:
                    return stepper.Value.ToString(CultureInfo.InvariantCulture);
                case ProgressBar progress:
                    return progress.Progress.ToString(CultureInfo.InvariantCulture);
                case ActivityIndicator indicator:
                    return indicator.IsRunning ? "running" : null;
                case Image image:
                    extra = image.Source is FileImageSource file ? $" ({file.File})" : "";
                    return null;
                case ImageButton imageButton:
                    extra = imageButton.Source is FileImageSource buttonFile ? $" ({buttonFile.File})" : "";
                    return null;
                case TextCell textCell:
                    return string.IsNullOrEmpty(textCell.Detail) ? textCell.Text : textCell.Text + " / " + textCell.Detail;
                case SwitchCell switchCell:
                    return switchCell.Text + (switchCell.On ? " on" : " off");
                case EntryCell entryCell:
                    return entryCell.Label + ": " + entryCell.Text;
                case Layout _:
                case Page _:
                    return null;
            }
            var property = element.GetType().GetProperty("Text", BindingFlags.Public | BindingFlags.Instance);
            return property != null && property.PropertyType == typeof(string) ? (string)property.GetValue(element) : null;
        }

        private static string Placeholder(Element element)
        {
            return (element as Entry)?.Placeholder ?? (element as Editor)?.Placeholder ?? (element as SearchBar)?.Placeholder;
        }

        private static string OneLine(string text)
        {
            return (text ?? string.Empty).Replace("\r", "").Replace("\n", "\\n");
        }

        /// <summary>Splits a command line into words; "double quotes" keep spaces.</summary>
        private static List<string> Split(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in (line ?? string.Empty).Trim())
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    any = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any)
                    {
                        words.Add(word.ToString());
                    }
                    word.Clear();
                    any = false;
                }
                else
                {
                    word.Append(c);
                    any = true;
                }
            }
            if (any)
            {
                words.Add(word.ToString());
            }
            return words;
        }
    }
}
