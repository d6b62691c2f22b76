// Part of the host that stands in for the Android head (MainActivity) and the platform's
// renderers: one running app. It does the renderers' duties (dialogs, appearing and
// disappearing, IsPlatformEnabled, scroll completion, layout) and takes the user's touches:
// Tap, Type, Pick, Tab, Back, Answer, each followed by letting the app's work settle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CylaRen.Host.Platform
{
    public sealed class HeadlessApp : IDisposable
    {
        /// <summary>How long the work after a touch may take before the screen is shown anyway.</summary>
        public const int TouchTimeoutMs = 5000;

        /// <summary>How long 'wait' lets background work run.</summary>
        public const int WaitTimeoutMs = 30000;

        /// <summary>
        /// Every page here is laid out to this fixed 360 by 640 rectangle, whereas on a real
        /// Android device the renderers lay pages out to the device's actual screen size, which
        /// changes with the device and with rotation.
        /// </summary>
        private static readonly Rectangle ScreenBounds = new Rectangle(0, 0, 360, 640);

        private readonly HashSet<Element> hooked = new HashSet<Element>();
        private readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> itemViews =
            new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        private int errorsShown;

        internal HeadlessApp(MainLoop loop, HeadlessPlatformServices services)
        {
            Loop = loop;
            Services = services;
            loop.IsWaitingOnUser = () => OpenDialog != null;
        }

        public Application App { get; private set; }

        public MainLoop Loop { get; }

        public HeadlessPlatformServices Services { get; }

        /// <summary>Alerts, action sheets and prompts not yet answered, oldest first.</summary>
        public List<Dialog> Dialogs { get; } = new List<Dialog>();

        /// <summary>The dialog on screen (the oldest unanswered), or null.</summary>
        public Dialog OpenDialog
        {
            get { return Dialogs.FirstOrDefault(); }
        }

        /// <summary>The innermost page shown (the content page on screen).</summary>
        public Page CurrentPage
        {
            get { return VisiblePages().LastOrDefault(); }
        }

        /// <summary>Exceptions the app's work threw on the UI thread, including async void handlers.</summary>
        public List<Exception> Errors
        {
            get { return Loop.Errors; }
        }

        internal void Launch(Func<Application> createApp)
        {
            // Alerts, action sheets and prompts are only queued here, with nothing drawn. On
            // Android the platform shows each one as a native dialog as soon as its message
            // arrives. The newest is then on top, while this queue treats the oldest as the open
            // one.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Dialogs.Add(new Dialog(args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => Dialogs.Add(new Dialog(args)));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => Dialogs.Add(new Dialog(args)));
            App = createApp();
            App.DescendantAdded += OnDescendantAdded;
            App.ModalPushing += OnModalPushing;
            App.ModalPushed += OnModalPushed;
            App.ModalPopped += OnModalPopped;
            App.PropertyChanging += OnAppPropertyChanging;
            App.PropertyChanged += OnAppPropertyChanged;
            // Android starts the app before its first page is attached (and so appears).
            ShowMainPage(false);
            App.SendStart();
            App.MainPage?.SendAppearing();
            Settle();
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            if (App != null)
            {
                App.DescendantAdded -= OnDescendantAdded;
                App.ModalPushing -= OnModalPushing;
                App.ModalPushed -= OnModalPushed;
                App.ModalPopped -= OnModalPopped;
                App.PropertyChanging -= OnAppPropertyChanging;
                App.PropertyChanged -= OnAppPropertyChanged;
            }

            Services.Stop();
            HeadlessPlatform.Stopped(this);
        }

        // ---- what the user sees ----

        /// <summary>The screen as text (see Screen).</summary>
        public string Screen()
        {
            return Read().ToString();
        }

        /// <summary>The screen as nodes, for finding things on it.</summary>
        public Screen Read()
        {
            return new Screen(this);
        }

        /// <summary>The pages shown, outermost first: the top modal or MainPage, then down through current pages.</summary>
        public IList<Page> VisiblePages()
        {
            var pages = new List<Page>();
            var modals = ModalPages();
            Page page = modals.Count > 0 ? modals[modals.Count - 1] : App?.MainPage;
            while (page != null)
            {
                pages.Add(page);
                if (page is NavigationPage nav)
                {
                    page = nav.CurrentPage;
                }
                else if (page is MultiPage<Page> multi)
                {
                    page = multi.CurrentPage;
                }
                else if (page is FlyoutPage flyout)
                {
                    page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                }
                else
                {
                    page = null;
                }
            }

            return pages;
        }

        public IReadOnlyList<Page> ModalPages()
        {
            if (App?.MainPage == null)
            {
                return new Page[0];
            }

            return App.MainPage.Navigation.ModalStack;
        }

        // ---- touches ----

        /// <summary>Taps the nth (1-based) tappable thing whose text contains text, in screen order.</summary>
        public void Tap(string text, int nth = 1)
        {
            RequireNoDialog();
            var found = Read().Tappable(text);
            if (found.Count < nth)
            {
                throw new InvalidOperationException(found.Count == 0 ? "Nothing to tap with '" + text + "' on the screen." : "Only " + found.Count + " things to tap with '" + text + "'.");
            }

            RunAppCode(found[nth - 1].Tap);
            Settle();
        }

        /// <summary>Types text into the entry or editor found by its placeholder or the label before it, then Completed.</summary>
        public void Type(string field, string text)
        {
            RequireNoDialog();
            var node = Find(field, n => n.Enter != null, "field to type in");
            RunAppCode(() => node.Enter(text));
            Settle();
        }

        /// <summary>Chooses, in the picker or combo box found by its title or the label before it, the item containing item.</summary>
        public void Pick(string field, string item)
        {
            RequireNoDialog();
            var node = Find(field, n => n.Choose != null, "picker");
            int index = node.Choices.ToList().FindIndex(c => string.Equals(c, item, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                index = node.Choices.ToList().FindIndex(c => Dialog.Contains(c, item));
            }

            if (index < 0)
            {
                throw new InvalidOperationException("No item '" + item + "' in " + node.Line);
            }

            RunAppCode(() => node.Choose(index));
            Settle();
        }

        /// <summary>Selects the tab whose title contains title.</summary>
        public void Tab(string title)
        {
            RequireNoDialog();
            var tabs = VisiblePages().OfType<MultiPage<Page>>().LastOrDefault();
            if (tabs == null)
            {
                throw new InvalidOperationException("No tabs on the screen.");
            }

            var tab = tabs.Children.FirstOrDefault(p => Dialog.Contains(p.Title, title));
            if (tab == null)
            {
                throw new InvalidOperationException("No tab '" + title + "': " + string.Join(", ", tabs.Children.Select(p => p.Title)));
            }

            RunAppCode(() => tabs.CurrentPage = tab);
            Settle();
        }

        /// <summary>
        /// The Android back button: dismisses an open dialog; else asks the top modal (popping it
        /// if unhandled) or MainPage, which passes it down and pops its navigation stack.
        /// Returns false when nothing handled it (Android would close the app).
        /// </summary>
        public bool Back()
        {
            bool handled = true;
            var dialog = OpenDialog;
            if (dialog != null)
            {
                Dialogs.Remove(dialog);
                RunAppCode(dialog.Dismiss);
                Settle();
                return true;
            }

            var modals = ModalPages();
            if (modals.Count > 0)
            {
                var modal = modals[modals.Count - 1];
                RunAppCode(() =>
                {
                    if (!modal.SendBackButtonPressed())
                    {
                        App.MainPage.Navigation.PopModalAsync();
                    }
                });
            }
            else if (App.MainPage != null)
            {
                RunAppCode(() => handled = App.MainPage.SendBackButtonPressed());
            }

            Settle();
            return handled;
        }

        /// <summary>Presses a button of the open dialog (see Dialog.Answer).</summary>
        public void Answer(string button)
        {
            var dialog = OpenDialog;
            if (dialog == null)
            {
                throw new InvalidOperationException("No alert or sheet is open.");
            }

            dialog.Choice(button);
            Dialogs.Remove(dialog);
            RunAppCode(() => dialog.Answer(button));
            Settle();
        }

        // ---- letting the app run ----

        /// <summary>Lets the work after a touch finish (short): true if it did within the timeout.</summary>
        public bool Settle(int timeoutMs = TouchTimeoutMs)
        {
            return Loop.RunIdle(30, timeoutMs);
        }

        /// <summary>Lets background work finish, waiting for a longer quiet spell.</summary>
        public bool Wait(int timeoutMs = WaitTimeoutMs)
        {
            return Loop.RunIdle(300, timeoutMs);
        }

        /// <summary>Runs the UI thread until condition holds; false on timeout.</summary>
        public bool RunUntil(Func<bool> condition, int timeoutMs = 10000)
        {
            return Loop.RunUntil(condition, timeoutMs);
        }

        /// <summary>Runs the UI thread until the screen shows text; false on timeout.</summary>
        public bool WaitFor(string text, int timeoutMs = 10000)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            long lastCheck = -100;
            return Loop.RunUntil(() =>
            {
                if (clock.ElapsedMilliseconds - lastCheck < 50)
                {
                    return false;
                }

                lastCheck = clock.ElapsedMilliseconds;
                return Dialog.Contains(Screen(), text);
            }, timeoutMs);
        }

        /// <summary>Runs the UI thread until a dialog is open, and returns it (null on timeout).</summary>
        public Dialog NextDialog(int timeoutMs = 5000)
        {
            Loop.RunUntil(() => OpenDialog != null, timeoutMs);
            return OpenDialog;
        }

        // ---- typed commands ----

        /// <summary>
        /// Runs one typed line (show, tap, type, pick, tab, back, answer, wait, or a host
        /// command) and returns what to print: errors the app threw, then the screen.
        /// </summary>
        public string Do(string line)
        {
            string message = null;
            string command = FirstWord(line ?? string.Empty, out string rest).ToLowerInvariant();
            try
            {
                bool needsText = command == "tap" || command == "type" || command == "pick" || command == "tab" || command == "answer";
                if (needsText && rest.Length == 0)
                {
                    return Help() + "\n";
                }

                switch (command)
                {
                    case "":
                    case "show":
                        Settle();
                        break;
                    case "tap":
                        int nth = 1;
                        var hash = rest.LastIndexOf(" #", StringComparison.Ordinal);
                        if (hash > 0 && int.TryParse(rest.Substring(hash + 2), out int n) && n > 0)
                        {
                            nth = n;
                            rest = rest.Substring(0, hash);
                        }

                        Tap(Unquote(rest), nth);
                        break;
                    case "type":
                        {
                            string field = FirstWord(rest, out string text);
                            Type(field, Unquote(text));
                            break;
                        }

                    case "pick":
                        {
                            string field = FirstWord(rest, out string item);
                            Pick(field, Unquote(item));
                            break;
                        }

                    case "tab":
                        Tab(Unquote(rest));
                        break;
                    case "back":
                        if (!Back())
                        {
                            message = "(back not handled: Android would close the app)";
                        }

                        break;
                    case "answer":
                        Answer(Unquote(rest));
                        break;
                    case "wait":
                        if (!Wait())
                        {
                            message = "(still busy after " + (WaitTimeoutMs / 1000) + " s)";
                        }

                        break;
                    default:
                        HostCommand extra;
                        if (HeadlessPlatform.Commands.TryGetValue(command, out extra))
                        {
                            RunAppCode(() => message = extra.Run(this, rest));
                            Settle();
                            break;
                        }

                        return Help() + "\n";
                }
            }
            catch (Exception e)
            {
                message = "? " + (e.InnerException ?? e).Message;
            }

            var output = new StringBuilder();
            for (; errorsShown < Errors.Count; errorsShown++)
            {
                var error = Errors[errorsShown];
                string where = (error.StackTrace ?? string.Empty).Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0);
                output.Append("! error: ").Append(error.GetType().Name).Append(": ").Append(OneLine(error.Message));
                output.Append(where == null ? string.Empty : " (" + where + ")").Append('\n');
            }

            if (message != null)
            {
                output.Append(message).Append('\n');
            }

            output.Append(Screen());
            return output.ToString();
        }

        /// <summary>The one-line list of commands.</summary>
        public static string Help()
        {
            var usages = new List<string> { "show", "tap TEXT [#N]", "type FIELD TEXT", "pick FIELD ITEM", "tab TITLE", "back", "answer BUTTON", "wait" };
            usages.AddRange(HeadlessPlatform.Commands.Values.Select(c => c.Usage));
            return "commands: " + string.Join(" | ", usages) + "  (quote a FIELD of several words)";
        }

        // ---- the renderers' duties ----

        /// <summary>The item view a CollectionView's renderer would make for item (made once).</summary>
        public View ItemView(ItemsView items, object item)
        {
            // This makes each item's view once and keeps it for as long as the ItemsView lives,
            // keyed by the item, with a null item keyed by the dictionary itself. The Android
            // CollectionView renderer instead recycles a few views and rebinds them to items as
            // they scroll into view.
            var views = itemViews.GetOrCreateValue(items);
            object key = item ?? views;
            if (!views.TryGetValue(key, out View view))
            {
                var template = items.ItemTemplate;
                if (template is DataTemplateSelector selector)
                {
                    template = selector.SelectTemplate(item, items);
                }

                view = template == null ? null : template.CreateContent() as View;
                if (view != null)
                {
                    view.BindingContext = item;
                    Enable(view);
                }

                views[key] = view;
            }

            return view;
        }

        private void ShowMainPage(bool appear)
        {
            if (App.MainPage == null)
            {
                return;
            }

            Enable(App.MainPage);
            App.MainPage.Layout(ScreenBounds);
            if (appear)
            {
                App.MainPage.SendAppearing();
            }
        }

        /// <summary>Sets IsPlatformEnabled on element and all below it, hooking pages and scroll views once.</summary>
        private void Enable(Element element)
        {
            if (element is VisualElement visual)
            {
                // On Android, IsPlatformEnabled is set when a renderer is created for the element.
                // No renderer exists here, so the flag is set directly on the element and
                // everything below it.
                visual.IsPlatformEnabled = true;
            }

            if (hooked.Add(element))
            {
                Hook(element);
            }

            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                Enable(child);
            }
        }

        private void Hook(Element element)
        {
            switch (element)
            {
                case NavigationPage nav:
                    nav.Pushed += OnPushed;
                    nav.Popped += OnPopped;
                    nav.PoppedToRoot += OnPoppedToRoot;
                    break;
                case MultiPage<Page> tabs:
                    tabs.PropertyChanging += OnTabChanging;
                    tabs.PropertyChanged += OnTabChanged;
                    break;
                case ScrollView scroll:
                    ((IScrollViewController)scroll).ScrollToRequested += OnScrollToRequested;
                    break;
            }
        }

        private bool IsShown(Page page)
        {
            return VisiblePages().Contains(page);
        }

        private void OnDescendantAdded(object sender, ElementEventArgs e)
        {
            Enable(e.Element);
        }

        private void OnAppPropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage) && App.MainPage != null)
            {
                App.MainPage.SendDisappearing();
            }
        }

        private void OnAppPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
            {
                ShowMainPage(true);
            }
        }

        private void OnModalPushing(object sender, ModalPushingEventArgs e)
        {
            Enable(e.Modal);
            e.Modal.DescendantAdded += OnDescendantAdded;
        }

        private void OnModalPushed(object sender, ModalPushedEventArgs e)
        {
            var modals = ModalPages();
            Page below = modals.Count > 1 ? modals[modals.Count - 2] : App.MainPage;
            below?.SendDisappearing();
            // A pushed modal is laid out to the same fixed bounds as MainPage, not to the device's
            // screen.
            e.Modal.Layout(ScreenBounds);
            e.Modal.SendAppearing();
        }

        private void OnModalPopped(object sender, ModalPoppedEventArgs e)
        {
            e.Modal.DescendantAdded -= OnDescendantAdded;
            e.Modal.SendDisappearing();
            var modals = ModalPages();
            Page top = modals.Count > 0 ? modals[modals.Count - 1] : App.MainPage;
            top?.SendAppearing();
        }

        private void OnPushed(object sender, NavigationEventArgs e)
        {
            var nav = (NavigationPage)sender;
            Enable(e.Page);
            if (!IsShown(nav))
            {
                return;
            }

            var stack = nav.Navigation.NavigationStack;
            if (stack.Count > 1)
            {
                stack[stack.Count - 2].SendDisappearing();
            }

            e.Page.SendAppearing();
        }

        private void OnPopped(object sender, NavigationEventArgs e)
        {
            var nav = (NavigationPage)sender;
            e.Page.SendDisappearing();
            if (IsShown(nav))
            {
                nav.CurrentPage?.SendAppearing();
            }
        }

        private void OnPoppedToRoot(object sender, NavigationEventArgs e)
        {
            var nav = (NavigationPage)sender;
            if (e is PoppedToRootEventArgs popped)
            {
                foreach (var page in popped.PoppedPages)
                {
                    page.SendDisappearing();
                }
            }

            if (IsShown(nav))
            {
                nav.CurrentPage?.SendAppearing();
            }
        }

        private void OnTabChanging(object sender, PropertyChangingEventArgs e)
        {
            var tabs = (MultiPage<Page>)sender;
            if (e.PropertyName == nameof(MultiPage<Page>.CurrentPage) && tabs.CurrentPage != null && IsShown(tabs))
            {
                tabs.CurrentPage.SendDisappearing();
            }
        }

        private void OnTabChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var tabs = (MultiPage<Page>)sender;
            if (e.PropertyName == nameof(MultiPage<Page>.CurrentPage) && tabs.CurrentPage != null && IsShown(tabs))
            {
                tabs.CurrentPage.SendAppearing();
            }
        }

        private void OnScrollToRequested(object sender, ScrollToRequestedEventArgs e)
        {
            var scroll = (ScrollView)sender;
            var controller = (IScrollViewController)scroll;
            var element = e.Element as VisualElement;
            var to = element != null ? controller.GetScrollPositionForElement(element, e.Position) : new Point(e.ScrollX, e.ScrollY);
            // This jumps straight to the target and reports the scroll finished at once, whatever
            // the request's animation flag says. The Android scroll renderer animates the scroll
            // when asked to and reports it finished only when the animation ends.
            controller.SetScrolledPosition(to.X, to.Y);
            controller.SendScrollFinished();
        }

        // ---- helpers ----

        // Runs the app's own code for a touch on the UI thread: what it throws is the app's error
        // (kept in Errors, as the loop keeps what async handlers throw), not the touch's.
        private void RunAppCode(Action action)
        {
            try
            {
                // An exception thrown here by the app's handler is kept in Errors and the app
                // keeps running. On a real Android device, an exception left unhandled on the UI
                // thread closes the app.
                action();
            }
            catch (Exception e)
            {
                while (e is System.Reflection.TargetInvocationException && e.InnerException != null)
                {
                    e = e.InnerException;
                }

                Errors.Add(e);
            }
        }

        private void RequireNoDialog()
        {
            if (OpenDialog != null)
            {
                throw new InvalidOperationException("The " + OpenDialog.Kind + " is open: answer it (or back) first.");
            }
        }

        // The first node (in screen order) whose placeholder/title/watermark contains field,
        // else the first whose label before it does.
        private ScreenNode Find(string field, Func<ScreenNode, bool> kind, string what)
        {
            var nodes = Read().Nodes.Where(kind).ToList();
            var node = nodes.FirstOrDefault(n => Dialog.Contains(n.Field, field))
                ?? nodes.FirstOrDefault(n => Dialog.Contains(n.Element?.AutomationId, field))
                ?? nodes.FirstOrDefault(n => Dialog.Contains(n.LabelBefore, field));
            if (node == null)
            {
                throw new InvalidOperationException("No " + what + " '" + field + "' on the screen.");
            }

            return node;
        }

        private static string FirstWord(string line, out string rest)
        {
            line = line.Trim();
            if (line.StartsWith("\"", StringComparison.Ordinal))
            {
                int close = line.IndexOf('"', 1);
                if (close > 0)
                {
                    rest = line.Substring(close + 1).Trim();
                    return line.Substring(1, close - 1);
                }
            }

            int space = line.IndexOf(' ');
            if (space < 0)
            {
                rest = string.Empty;
                return line;
            }

            rest = line.Substring(space + 1).Trim();
            return line.Substring(0, space);
        }

        private static string Unquote(string text)
        {
            text = text.Trim();
            if (text.Length >= 2 && text.StartsWith("\"", StringComparison.Ordinal) && text.EndsWith("\"", StringComparison.Ordinal))
            {
                return text.Substring(1, text.Length - 2);
            }

            return text;
        }

        private static string OneLine(string text)
        {
            return Platform.Screen.OneLine(text ?? string.Empty);
        }
    }
}
