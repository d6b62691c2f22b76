// Part of the host that stands in for the Android head (MainActivity) and the platform's
// renderers: what the phone shows, read from the element tree. The page title(s), the tabs,
// the toolbar, then one line per visible thing (text, buttons, fields, lists, ...), then an
// open dialog and the device's state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Input;
using Xamarin.Forms;

namespace CylaRen.Host.Platform
{
    public sealed class Screen
    {
        private const int MaxIndent = 4;
        private const int MaxLine = 110;
        private const int MaxRows = 40;

        private readonly List<string> header = new List<string>();
        private readonly List<string> footer = new List<string>();

        /// <summary>Reads the screen of app, whose top is the modal on top or the main page.</summary>
        public Screen(HeadlessApp app)
        {
            var chain = app.VisiblePages();
            Pages = chain;
            Page = chain.LastOrDefault();
            Root = new ScreenNode(null, null);
            if (Page == null)
            {
                header.Add("== (no page) ==");
                Nodes = new List<ScreenNode>();
                return;
            }

            ReadHeader(app, chain);
            foreach (var page in chain)
            {
                foreach (var item in page.ToolbarItems)
                {
                    var node = new ScreenNode(item, "[" + item.Text + "]")
                    {
                        Text = item.Text,
                        Tap = () => ((IMenuItemController)item).Activate()
                    };
                    Add(Root, node);
                }
            }

            if (Root.Children.Count > 0)
            {
                header.Add("toolbar: " + string.Join(" ", Root.Children.Select(n => n.Line)));
            }

            Content = Walk(app, Page);
            if (Content != null)
            {
                Add(Root, Content);
            }

            Nodes = new List<ScreenNode>();
            Flatten(Root, Nodes);
            string label = null;
            foreach (var node in Nodes)
            {
                node.LabelBefore = label;
                if (node.Tap == null && node.Enter == null && node.Choose == null && !string.IsNullOrWhiteSpace(node.Line))
                {
                    label = node.Text ?? node.Line;
                }
            }

            if (app.OpenDialog != null)
            {
                footer.AddRange(app.OpenDialog.Lines());
                if (app.Dialogs.Count > 1)
                {
                    footer.Add("(" + (app.Dialogs.Count - 1) + " more waiting)");
                }
            }

            foreach (var status in HeadlessPlatform.StatusLines)
            {
                footer.AddRange(status());
            }
        }

        /// <summary>The pages shown, outermost first (navigation page, tabbed page, content page).</summary>
        public IList<Page> Pages { get; }

        /// <summary>The innermost page shown, whose content is on screen.</summary>
        public Page Page { get; }

        /// <summary>Toolbar items, then the page's content.</summary>
        public ScreenNode Root { get; }

        public ScreenNode Content { get; }

        /// <summary>Everything on the screen, in screen order.</summary>
        public List<ScreenNode> Nodes { get; }

        public override string ToString()
        {
            var lines = new List<string>(header);
            if (Content != null)
            {
                Render(Content, -1, lines);
            }

            lines.AddRange(footer);
            var text = new StringBuilder();
            foreach (var line in lines)
            {
                text.Append(line.Length > MaxLine ? line.Substring(0, MaxLine - 3) + "..." : line).Append('\n');
            }

            return text.ToString();
        }

        /// <summary>Things that can be tapped whose text contains text, in screen order.</summary>
        public List<ScreenNode> Tappable(string text)
        {
            return Nodes.Where(n => n.Tap != null && TapMatches(n, text)).ToList();
        }

        // A node's own text matches; a container (no text of its own) matches on its content
        // unless something tappable inside it matches, which then takes the touch.
        private static bool TapMatches(ScreenNode node, string text)
        {
            string own = node.Text ?? node.Line;
            if (!string.IsNullOrEmpty(own))
            {
                return Dialog.Contains(own, text);
            }

            if (!Dialog.Contains(node.AllText(), text))
            {
                return false;
            }

            var inside = new List<ScreenNode>();
            foreach (var child in node.Children)
            {
                Flatten(child, inside);
            }

            return !inside.Any(n => n.Tap != null && TapMatches(n, text));
        }

        private void ReadHeader(HeadlessApp app, IList<Page> chain)
        {
            var nav = chain.OfType<NavigationPage>().LastOrDefault();
            Page top = nav != null ? nav.CurrentPage : Page;
            bool canGoBack = app.ModalPages().Count > 0 || (nav != null && nav.Navigation.NavigationStack.Count > 1);
            var names = chain.Where(p => !(p is NavigationPage)).Select(p => p.GetType().Name);
            string modal = app.ModalPages().Count > 0 ? "modal: " : string.Empty;
            string title = string.IsNullOrWhiteSpace(top?.Title) ? "(untitled)" : top.Title;
            string busy = chain.Any(p => p.IsBusy) ? "  (page busy)" : string.Empty;
            header.Add("== " + (canGoBack ? "< " : string.Empty) + title + " ==  (" + modal + string.Join(" > ", names) + ")" + busy);
            foreach (var tabs in chain.OfType<MultiPage<Page>>())
            {
                header.Add("tabs: " + string.Join(" | ", tabs.Children.Select(t => t == tabs.CurrentPage ? "*" + t.Title + "*" : t.Title)));
            }
        }

        private static void Add(ScreenNode parent, ScreenNode child)
        {
            child.Parent = parent;
            parent.Children.Add(child);
        }

        private static void Flatten(ScreenNode node, List<ScreenNode> into)
        {
            if (node.Element != null || node.Line != null)
            {
                into.Add(node);
            }

            foreach (var child in node.Children)
            {
                Flatten(child, into);
            }
        }

        // Indents one step under a line of its own, and one under a container holding two or
        // more things (the outermost such container doesn't indent: depth starts at -1).
        private static void Render(ScreenNode node, int depth, List<string> lines)
        {
            if (node.Line == null)
            {
                int childDepth = node.Children.Count > 1 ? depth + 1 : depth;
                foreach (var child in node.Children)
                {
                    Render(child, childDepth, lines);
                }

                return;
            }

            string indent = new string(' ', 2 * Math.Max(0, Math.Min(depth, MaxIndent)));
            var inner = new List<string>();
            foreach (var child in node.Children)
            {
                Render(child, depth + 1, inner);
            }

            // A marker ("[tap]", "-") takes its first inner line on the same line.
            if (node.Text == string.Empty && inner.Count > 0)
            {
                lines.Add(indent + node.Line + " " + inner[0].TrimStart());
                lines.AddRange(inner.Skip(1));
            }
            else
            {
                lines.Add(indent + node.Line);
                lines.AddRange(inner);
            }
        }

        private static ScreenNode Walk(HeadlessApp app, Element element)
        {
            var visual = element as VisualElement;
            if (visual != null)
            {
                // Marks every element it reads as having a platform, which in Xamarin.Forms the
                // renderer does when it attaches to a view; here reading the screen stands in for
                // that.
                visual.IsPlatformEnabled = true;
                if (!visual.IsVisible)
                {
                    return null;
                }
            }

            ScreenNode node = null;
            foreach (var describe in HeadlessPlatform.Describers)
            {
                node = describe(element);
                if (node != null)
                {
                    break;
                }
            }

            node = node ?? Describe(app, element);
            AddTapGesture(node, element as View);
            if (node.WalkChildren)
            {
                foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                {
                    var childNode = Walk(app, child);
                    if (childNode != null)
                    {
                        Add(node, childNode);
                    }
                }
            }

            if (node.Line == null && node.Children.Count == 0)
            {
                return null;
            }

            return node;
        }

        // A TapGestureRecognizer makes a view tappable: its line goes in brackets, and a view
        // with no line of its own (a card, a row) shows as "[tap]" before its content.
        private static void AddTapGesture(ScreenNode node, View view)
        {
            if (node.Tap != null || view == null)
            {
                return;
            }

            var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (tap == null)
            {
                return;
            }

            node.Tap = () => tap.SendTapped(view);
            if (node.Line == null)
            {
                node.Line = "[tap]";
                node.Text = string.Empty;
            }
            else if (!node.Line.StartsWith("[", StringComparison.Ordinal))
            {
                node.Text = node.Text ?? node.Line;
                node.Line = "[" + node.Line + "]";
            }
        }

        private static ScreenNode Describe(HeadlessApp app, Element element)
        {
            switch (element)
            {
                case Label label:
                    {
                        string labelText = LabelText(label);
                        return new ScreenNode(label, string.IsNullOrWhiteSpace(labelText) ? null : OneLine(labelText));
                    }

                case Button button:
                    return Clickable(button, string.IsNullOrEmpty(button.Text) ? IconName(button.ImageSource) : button.Text, button.SendClicked);

                case ImageButton imageButton:
                    return Clickable(imageButton, IconName(imageButton.Source), imageButton.SendClicked);

                case InputView input:
                    return Input(input);

                case Picker picker:
                    return Choice(picker, picker.Title, picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : null,
                        picker.Items.ToList(), i => picker.SelectedIndex = i);

                case DatePicker date:
                    // A date picker shows its date but gets no Tap, Choose or Enter, so its date
                    // can't be changed from here, unlike Android, where a tap opens a date dialog;
                    // the time picker below is the same.
                    return new ScreenNode(date, "(date): " + date.Date.ToString("yyyy-MM-dd"));

                case TimePicker time:
                    return new ScreenNode(time, "(time): " + time.Time.ToString(@"hh\:mm"));

                case Switch toggle:
                    return Choice(toggle, null, "switch: " + (toggle.IsToggled ? "on" : "off"), new[] { "on", "off" }, i => toggle.IsToggled = i == 0);

                case CheckBox check:
                    {
                        var node = Choice(check, null, check.IsChecked ? "[x]" : "[ ]", new[] { "checked", "unchecked" }, i => check.IsChecked = i == 0);
                        node.Line = check.IsChecked ? "[x]" : "[ ]";
                        node.Text = string.Empty;
                        node.Tap = () => check.IsChecked = !check.IsChecked;
                        return node;
                    }

                case Image image:
                    if (!image.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && image.Parent is View frame && frame.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                    {
                        // A photo that is all of a tappable frame (a round trainer photo) shows its
                        // name, so that 'tap' finds the frame by it.
                        return new ScreenNode(image, image.Source is StreamImageSource stream && ResourceName(stream.Stream?.Target) is string file ? "img: " + file : IconName(image.Source));
                    }

                    return new ScreenNode(image, image.GestureRecognizers.OfType<TapGestureRecognizer>().Any() ? "[" + IconName(image.Source) + "]" : null);

                case WebView web:
                    // A web view shows only its source (a URL, or the length of its HTML) and none
                    // of the page itself, which the device would load and show.
                    return new ScreenNode(web, "web: " + WebSource(web.Source)) { WalkChildren = false };

                case ActivityIndicator spinner:
                    return new ScreenNode(spinner, spinner.IsRunning ? "(spinning)" : null);

                case ProgressBar progress:
                    return new ScreenNode(progress, "progress: " + Math.Round(progress.Progress * 100) + "%");

                case ListView list:
                    return ListRows(app, list);

                case ItemsView items:
                    return ItemRows(app, items);
            }

            var clicked = element.GetType().GetEvent("Clicked");
            var text = TextProperty(element);
            if (clicked != null && text != null)
            {
                // A chip or toggle button that says it is selected shows starred.
                string label = text.GetValue(element) as string;
                if (string.IsNullOrEmpty(label))
                {
                    label = IconName(element.GetType().GetProperty("ImageSource", typeof(ImageSource))?.GetValue(element) as ImageSource);
                }

                var node = Clickable((VisualElement)element, label, () => Click(element));
                var selected = element.GetType().GetProperty("IsSelected", typeof(bool));
                if (selected != null && (bool)selected.GetValue(element))
                {
                    node.Line = "[*" + node.Line.Substring(1, node.Line.IndexOf(']') - 1) + "*]" + node.Line.Substring(node.Line.IndexOf(']') + 1);
                }

                return node;
            }

            return new ScreenNode(element, null);
        }

        private static ScreenNode Clickable(VisualElement view, string text, Action click)
        {
            return new ScreenNode(view, "[" + OneLine(text) + "]" + (view.IsEnabled ? string.Empty : " (disabled)"))
            {
                Text = text,
                WalkChildren = false,
                Tap = () =>
                {
                    // A tap on a disabled button throws here, whereas on the device a tap on it
                    // does nothing and raises no event.
                    if (!view.IsEnabled)
                    {
                        throw new InvalidOperationException("[" + text + "] is disabled.");
                    }

                    click();
                }
            };
        }

        private static ScreenNode Input(InputView input)
        {
            string shown = input.Text;
            if (input is Entry entry && entry.IsPassword && !string.IsNullOrEmpty(shown))
            {
                shown = new string('*', shown.Length);
            }

            string field = string.IsNullOrEmpty(input.Placeholder) ? (input is Editor ? "editor" : "entry") : input.Placeholder;
            return new ScreenNode(input, "(" + field + "): " + (string.IsNullOrEmpty(shown) ? "_" : OneLine(shown)))
            {
                Field = input.Placeholder,
                WalkChildren = false,
                Enter = text =>
                {
                    // Typing into a disabled or read-only field throws here, while on the device
                    // such a field takes no input and nothing is raised.
                    if (!input.IsEnabled || input.IsReadOnly)
                    {
                        throw new InvalidOperationException("(" + field + ") takes no typing.");
                    }

                    // The whole text is set in one change, so TextChanged comes once and not once
                    // per keystroke as on the device. Completed (or the search button) follows at
                    // once, as if the user pressed return.
                    input.Text = text;
                    if (input is Entry typedEntry)
                    {
                        ((IEntryController)typedEntry).SendCompleted();
                    }
                    else if (input is Editor editor)
                    {
                        ((IEditorController)editor).SendCompleted();
                    }
                    else if (input is SearchBar search)
                    {
                        ((ISearchBarController)search).OnSearchButtonPressed();
                    }
                }
            };
        }

        /// <summary>A node for a picker-like view: "(title): selected {a | b | c}".</summary>
        public static ScreenNode Choice(Element element, string title, string selected, IList<string> items, Action<int> choose)
        {
            string list = string.Join(" | ", items.Take(8)) + (items.Count > 8 ? " | +" + (items.Count - 8) : string.Empty);
            string line = (title == null ? string.Empty : "(" + title + "): ") + (selected ?? "_") + (items.Count > 2 || title != null ? "  {" + list + "}" : string.Empty);
            return new ScreenNode(element, line)
            {
                Field = title,
                Choices = items,
                Choose = choose,
                WalkChildren = false
            };
        }

        private static ScreenNode ListRows(HeadlessApp app, ListView list)
        {
            var node = new ScreenNode(list, null) { WalkChildren = false };
            if (list.IsGroupingEnabled)
            {
                // A grouped ListView is not read: none of its rows or group headers show here and
                // none can be tapped, though Android shows them.
                node.Line = "(grouped list: not read)";
                return node;
            }

            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            // Only the first MaxRows (40) cells become rows, followed by a count of the rest; on
            // the device the list scrolls to every row.
            for (int i = 0; i < cells.Count && i < MaxRows; i++)
            {
                int index = i;
                Cell cell = cells[i];
                ScreenNode row;
                if (cell is ViewCell viewCell)
                {
                    row = new ScreenNode(cell, "-") { Text = string.Empty };
                    var content = viewCell.View == null ? null : Walk(app, viewCell.View);
                    if (content != null)
                    {
                        Add(row, content);
                    }
                }
                else if (cell is TextCell textCell)
                {
                    string detail = string.IsNullOrEmpty(textCell.Detail) ? string.Empty : " (" + textCell.Detail + ")";
                    row = new ScreenNode(cell, "- " + textCell.Text + detail) { Text = textCell.Text + detail };
                }
                else
                {
                    row = new ScreenNode(cell, "- " + cell.GetType().Name);
                }

                row.Tap = () => ((IListViewController)list).NotifyRowTapped(index, cell);
                Add(node, row);
            }

            if (cells.Count > MaxRows)
            {
                Add(node, new ScreenNode(list, "(+" + (cells.Count - MaxRows) + " rows)"));
            }

            return node;
        }

        // CollectionView and CarouselView make no item views without a renderer: the host makes
        // them from ItemTemplate, once per item, as the renderer would.
        private static ScreenNode ItemRows(HeadlessApp app, ItemsView items)
        {
            var node = new ScreenNode(items, null) { WalkChildren = false };
            if (items.ItemsSource == null)
            {
                return node;
            }

            int count = 0;
            foreach (var item in items.ItemsSource)
            {
                // Items past MaxRows (40) are dropped without a count, while a CollectionView or
                // CarouselView on the device can scroll to all of them.
                if (count++ >= MaxRows)
                {
                    break;
                }

                View view = app == null ? null : app.ItemView(items, item);
                var row = new ScreenNode(items, "-") { Text = string.Empty };
                var content = view == null ? new ScreenNode(items, item?.ToString()) : Walk(app, view);
                if (content != null)
                {
                    Add(row, content);
                }

                if (items is SelectableItemsView selectable && selectable.SelectionMode != SelectionMode.None)
                {
                    object chosen = item;
                    // A tap sets SelectedItem in Multiple mode too, where the device instead adds
                    // the item to SelectedItems.
                    row.Tap = () => selectable.SelectedItem = chosen;
                }

                Add(node, row);
            }

            return node;
        }

        private static PropertyInfo TextProperty(Element element)
        {
            return element.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => p.Name == "Text" && p.PropertyType == typeof(string) && p.GetIndexParameters().Length == 0);
        }

        /// <summary>Taps a view that has a Clicked event: its SendClicked(), else Clicked and Command.</summary>
        public static void Click(Element element)
        {
            var type = element.GetType();
            var send = type.GetMethod("SendClicked", BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (send != null)
            {
                send.Invoke(element, null);
                return;
            }

            for (var t = type; t != null; t = t.BaseType)
            {
                var field = t.GetField("Clicked", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    var handler = field.GetValue(element) as Delegate;
                    if (handler != null)
                    {
                        var argsType = handler.GetType().GetMethod("Invoke").GetParameters()[1].ParameterType;
                        object args = argsType == typeof(EventArgs) ? EventArgs.Empty : Activator.CreateInstance(argsType);
                        handler.DynamicInvoke(element, args);
                    }

                    break;
                }
            }

            var command = type.GetProperty("Command")?.GetValue(element) as ICommand;
            var parameter = type.GetProperty("CommandParameter")?.GetValue(element);
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }

        public static string LabelText(Label label)
        {
            if (label.FormattedText != null && label.FormattedText.Spans.Count > 0)
            {
                return string.Concat(label.FormattedText.Spans.Select(s => s.Text));
            }

            return label.Text;
        }

        /// <summary>What an icon shows as: "img: file.png", "img" when it has no name, "button" with no image.</summary>
        public static string IconName(ImageSource source)
        {
            switch (source)
            {
                case null:
                    return "button";
                case FileImageSource file:
                    return "img: " + file.File;
                case UriImageSource uri:
                    return uri.Uri == null ? "img" : "img: " + Path.GetFileName(uri.Uri.AbsolutePath);
                case FontImageSource font:
                    return "img: glyph " + font.Glyph;
                default:
                    return "img";
            }
        }

        // The file name of an embedded image: ImageSource.FromResource keeps the resource name
        // only in the closures behind its stream ("CylaRen.Images.anna.png" shows "anna.png").
        private static string ResourceName(object closure, int depth = 0)
        {
            if (closure == null || depth > 3)
            {
                return null;
            }

            foreach (var field in closure.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var value = field.GetValue(closure);
                if (value is string name)
                {
                    var parts = name.Split('.');
                    return parts.Length < 2 ? name : parts[parts.Length - 2] + "." + parts[parts.Length - 1];
                }

                string inner = value is Delegate call ? ResourceName(call.Target, depth + 1) : null;
                if (inner != null)
                {
                    return inner;
                }
            }

            return null;
        }

        private static string WebSource(WebViewSource source)
        {
            switch (source)
            {
                case UrlWebViewSource url:
                    return url.Url;
                case HtmlWebViewSource html:
                    return "(html, " + (html.Html ?? string.Empty).Length + " chars)";
                default:
                    return "(none)";
            }
        }

        public static string OneLine(string text)
        {
            return text.Replace("\r", string.Empty).Replace("\n", " / ").Trim();
        }
    }
}
