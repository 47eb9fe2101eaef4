// Stand-in for the part of Android that starts the app's launcher activity, and for the phone's screen: it reads typed commands, one a line, and prints what a person would see.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Activity = Android.App.Activity;
using ActivityAttribute = Android.App.ActivityAttribute;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Launcher
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.InputEncoding = Console.OutputEncoding = new UTF8Encoding(false);
            return Screen.Run(Console.In, Console.Out);
        }
    }

    /// <summary>
    /// The UI thread (the thread that calls Run) and the screen. After each command it runs the
    /// UI queue until the app has settled: nothing queued for a moment, no async void method or
    /// HTTP request under way (an open two-button alert waits for `answer`).
    /// </summary>
    public class Screen : SynchronizationContext, IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        record Node(Element View, string Line, string Text, Action Tap);

        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new();
        readonly string pictures = Path.Combine(Path.GetTempPath(), "ralretix-screen-" + Environment.ProcessId);
        int operations, requests, saved;
        AlertArguments alert;
        bool closed;

        static Shell Shell => Application.Current?.MainPage as Shell;

        /// <summary>
        /// Starts the launcher activity and runs the commands read from input until `quit`, the end
        /// of input or the app closing; what a person sees goes to output (so does Console.Out).
        /// </summary>
        public static int Run(TextReader input, TextWriter output)
        {
            var console = Console.Out;
            var screen = new Screen();
            Console.SetOut(output);
            SetSynchronizationContext(screen);
            try
            {
                using var listening = DiagnosticListener.AllListeners.Subscribe(screen);
                screen.Start();
                for (string line; !screen.closed && (line = input.ReadLine()?.Trim()) != null && line != "quit";)
                {
                    if (line.Length == 0)
                        continue;
                    Console.WriteLine("> " + line);
                    try { screen.Do(line); }
                    catch (Exception e) { Report(e); }
                    screen.Settle();
                }
                return 0;
            }
            catch (Exception e)
            {
                Report(e);
                return 1;
            }
            finally
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(screen, Page.AlertSignalName);
                SetSynchronizationContext(null);
                Console.Out.Flush();
                Console.SetOut(console);
            }
        }

        // Android reads the launcher activity from the manifest, which Xamarin writes from
        // [Activity(MainLauncher = true)].
        void Start()
        {
            var type = typeof(Ralretix.Droid.MainActivity).Assembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var activity = Activator.CreateInstance(type);
            // OnCreate gets a null bundle, as on a first launch, but Android then also calls
            // OnStart and OnResume, which nothing calls here.
            typeof(Activity).GetMethod("OnCreate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(activity, new object[] { null });

            // What the platform renderers do: alerts, pages put on screen, Shell content created.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, a) =>
            {
                Console.WriteLine($"alert {a.Title}: {a.Message} [{string.Join(", ", new[] { a.Accept, a.Cancel }.Where(b => b != null))}]");
                // An alert with no accept button is answered false at once here; on a phone
                // DisplayAlert waits until its single button is tapped.
                if (a.Accept == null)
                    a.SetResult(false);
                else
                    alert = a;
            });
            Application.Current.DescendantAdded += (s, e) => OnScreen(e.Element);
            OnScreen(Application.Current.MainPage);
            Settle();
        }

        void OnScreen(Element element)
        {
            if (element is Page page)
            {
                page.IsPlatformEnabled = true;
                // Each page is laid out once at 360 by 800 when added; a phone lays pages out
                // again on rotation and resize.
                page.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
            }
            if (element is Shell shell)
            {
                shell.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(Shell.CurrentItem) || e.PropertyName == nameof(Shell.CurrentState))
                        CreateContent();
                };
                CreateContent();
            }
        }

        static void CreateContent() => (Shell?.CurrentItem?.CurrentItem?.CurrentItem as IShellContentController)?.GetOrCreateContent();

        void Do(string line)
        {
            var space = line.IndexOf(' ');
            var (verb, arg) = space < 0 ? (line, "") : (line[..space], line[(space + 1)..].Trim());
            var equals = arg.IndexOf(" = ");
            var (name, value) = equals < 0 ? (arg, "") : (arg[..equals], arg[(equals + 3)..]);
            var nodes = Nodes().ToList();
            switch (verb)
            {
                case "show":
                    Console.WriteLine("route " + Shell?.CurrentState?.Location);
                    foreach (var node in nodes.Where(n => n.Line != null))
                        Console.WriteLine(node.View is SKCanvasView canvas ? node.Line + " " + Save(canvas) : node.Line);
                    break;
                case "tap":
                    var tapped = nodes.FirstOrDefault(n => n.Text == arg && n.Tap != null) ?? nodes.FirstOrDefault(n => n.Text == arg);
                    if (tapped == null)
                        Console.WriteLine($"tap: there is no \"{arg}\" on the screen");
                    tapped?.Tap?.Invoke();
                    break;
                case "type":
                    // Sets Text directly, so the entry raises no Focused, Unfocused or Completed
                    // events as typing on a phone would.
                    Find<InputView>(nodes, v => v.Placeholder == name, "entry " + name)?.Text = value;
                    break;
                case "pick":
                    var picker = Find<Picker>(nodes, p => p.Title == name, "picker " + name);
                    if (picker != null && !picker.Items.Contains(value))
                        Console.WriteLine($"pick: {name} has no \"{value}\"");
                    else if (picker != null)
                        picker.SelectedIndex = picker.Items.IndexOf(value);
                    break;
                case "check":
                    var box = Find<CheckBox>(nodes, b => true, "check box");
                    box?.IsChecked = !box.IsChecked;
                    break;
                case "refresh":
                    var refresh = Find<View>(nodes, v => v is RefreshView || v is ListView { IsPullToRefreshEnabled: true }, "list to pull");
                    if (refresh is ListView list)
                        list.BeginRefresh();
                    (refresh as RefreshView)?.IsRefreshing = true;
                    break;
                case "answer":
                    if (alert == null || arg != alert.Accept && arg != alert.Cancel)
                        Console.WriteLine($"answer: there is no \"{arg}\" button on the screen");
                    else
                    {
                        var open = alert;
                        alert = null;
                        open.SetResult(arg == open.Accept);
                    }
                    break;
                case "go":
                    Go(arg);
                    break;
                case "back":
                    Back();
                    break;
                case "wait":
                    for (var until = DateTime.UtcNow.AddSeconds(double.Parse(arg, CultureInfo.InvariantCulture)); DateTime.UtcNow < until;)
                        RunOne(until - DateTime.UtcNow);
                    break;
                default:
                    Console.WriteLine("unknown command: " + line);
                    break;
            }
        }

        static T Find<T>(List<Node> nodes, Func<T, bool> match, string what) where T : Element
        {
            var found = nodes.Select(n => n.View).OfType<T>().FirstOrDefault(match);
            if (found == null)
                Console.WriteLine($"there is no {what} on the screen");
            return found;
        }

        async void Go(string route) => await Shell.GoToAsync(route);

        // Android's back key: the page, then Shell's stack; with nothing left Android closes the app.
        async void Back()
        {
            var navigation = Application.Current.MainPage.Navigation;
            if (navigation.ModalStack.Count > 0)
                await navigation.PopModalAsync();
            else if (!Application.Current.MainPage.SendBackButtonPressed())
            {
                Console.WriteLine("app closed");
                closed = true;
            }
        }

        static Page CurrentPage()
        {
            var main = Application.Current.MainPage;
            return main.Navigation.ModalStack.LastOrDefault() ?? (main as Shell)?.CurrentPage ?? main;
        }

        // The current page's visible elements in order, then the flyout where the page shows it.
        IEnumerable<Node> Nodes()
        {
            var page = CurrentPage();
            if (page == null)
                yield break;
            if (Shell.GetNavBarIsVisible(page) && !string.IsNullOrEmpty(page.Title))
                yield return new Node(page, "title " + page.Title, null, null);
            foreach (var node in Walk(page, null))
                yield return node;
            var shell = Shell;
            if (shell == null || (page.IsSet(Shell.FlyoutBehaviorProperty) ? Shell.GetFlyoutBehavior(page) : shell.FlyoutBehavior) == FlyoutBehavior.Disabled)
                yield break;
            foreach (var element in ((IShellController)shell).GenerateFlyoutGrouping().SelectMany(g => g))
            {
                var menu = element as MenuItem ?? (element.GetType().GetProperty("MenuItem")?.GetValue(element) as MenuItem);
                var text = menu?.Text ?? ((BaseShellItem)element).Title;
                yield return new Node(element, (menu != null ? "menu " : "flyout ") + text, text, () => ((IShellController)shell).OnFlyoutItemSelected(element));
            }
        }

        IEnumerable<Node> Walk(Element element, Action tap)
        {
            if (element is VisualElement { IsVisible: false })
                yield break;
            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } gesture)
                tap = () => gesture.SendTapped(view);
            var source = element.GetType().GetProperty("Source")?.GetValue(element) as ImageSource;
            switch (element)
            {
                case Label label:
                    var text = (label.FormattedText == null ? label.Text : string.Concat(label.FormattedText.Spans.Select(s => s.Text)))?.Trim();
                    yield return new Node(label, "label " + text, text, tap);
                    yield break;
                case Button button:
                    var caption = button.Text?.Trim();
                    // A tap here calls SendClicked only, so the button raises Clicked without the
                    // Pressed and Released events a real touch gives.
                    yield return new Node(button, "button " + caption + (button.IsEnabled ? "" : " (disabled)"), caption, button.IsEnabled ? button.SendClicked : null);
                    yield break;
                case InputView input:
                    var shown = input is Entry { IsPassword: true } ? new string('•', input.Text?.Length ?? 0) : input.Text;
                    yield return new Node(input, $"entry [{input.Placeholder}] {shown}", input.Placeholder, null);
                    yield break;
                case CheckBox box:
                    yield return new Node(box, "check " + (box.IsChecked ? "[x]" : "[ ]"), null, null);
                    yield break;
                case Picker picker:
                    yield return new Node(picker, $"picker {picker.Title}:{(picker.SelectedIndex < 0 ? "" : " " + picker.Items[picker.SelectedIndex])} ({string.Join(", ", picker.Items)})", picker.Title, null);
                    yield break;
                case SKCanvasView canvas:
                    yield return new Node(canvas, "canvas", null, tap);
                    yield break;
                case ItemsView or ListView:
                    foreach (var node in Items(element))
                        yield return node;
                    yield break;
            }
            if (source != null)
                yield return new Node(element, "image " + Describe(source), Describe(source), tap);
            else
                yield return new Node(element, element is RefreshView { IsRefreshing: true } ? "refreshing" : null, null, null);
            foreach (var child in ((IElementController)element).LogicalChildren)
                foreach (var node in Walk(child, tap))
                    yield return node;
        }

        // Each item as its template shows it, on one line; tapping it (or a text in it) selects it.
        IEnumerable<Node> Items(Element list)
        {
            var (items, template, selected) = list is ListView listView
                ? (listView.ItemsSource, listView.ItemTemplate, listView.SelectedItem)
                : (((ItemsView)list).ItemsSource, ((ItemsView)list).ItemTemplate, (list as SelectableItemsView)?.SelectedItem);
            var index = 0;
            foreach (var item in items?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                var row = index++;
                var content = (template as DataTemplateSelector)?.SelectTemplate(item, list).CreateContent() ?? template?.CreateContent() ?? new Label { Text = item?.ToString() };
                var cell = content as Cell;
                if (cell != null)
                {
                    cell.BindingContext = item;
                    content = (cell as ViewCell)?.View ?? new Label { Text = (cell as TextCell)?.Text };
                }
                var view = (View)content;
                view.BindingContext = item;
                Action select = list switch
                {
                    ListView l => () => l.NotifyRowTapped(row, cell ?? new ViewCell { View = view }),
                    SelectableItemsView { SelectionMode: SelectionMode.Single } s => () => s.SelectedItem = item,
                    _ => null,
                };
                var inner = Walk(view, select).Where(n => n.Text != null).ToList();
                var text = string.Join(" | ", inner.Select(n => n.Text));
                yield return new Node(list, "item " + text + (Equals(item, selected) ? " (selected)" : ""), text, select);
                foreach (var node in inner)
                    yield return node with { Line = null };
            }
        }

        static string Describe(ImageSource source) => source switch
        {
            FileImageSource file => file.File,
            UriImageSource uri => uri.Uri?.OriginalString,
            _ => source?.ToString(),
        };

        string Save(SKCanvasView canvas)
        {
            if (canvas.Snapshot == null)
                canvas.InvalidateSurface();
            Directory.CreateDirectory(pictures);
            var path = Path.Combine(pictures, $"canvas-{++saved}.png");
            using (var png = canvas.Snapshot.Encode(SKEncodedImageFormat.Png, 100))
                File.WriteAllBytes(path, png.ToArray());
            return path;
        }

        void Settle()
        {
            var quiet = Stopwatch.StartNew();
            for (var total = Stopwatch.StartNew(); total.Elapsed < TimeSpan.FromSeconds(20);)
            {
                if (RunOne(TimeSpan.FromMilliseconds(10)))
                    quiet.Restart();
                else if (quiet.ElapsedMilliseconds > 150 && (operations == 0 || alert != null) && requests == 0 && ThreadPool.PendingWorkItemCount == 0)
                    return;
            }
        }

        bool RunOne(TimeSpan timeout)
        {
            if (!queue.TryTake(out var work, timeout))
                return false;
            try { work.Item1(work.Item2); }
            catch (Exception e) { Report(e); }
            return true;
        }

        // A crash on a phone; here the screen says so, the trace goes to standard error, and it goes on.
        static void Report(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            Console.WriteLine($"error: {e.GetType().Name}: {e.Message}");
            Console.Error.WriteLine(e);
        }

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));
        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        // HttpClient's diagnostics: how many requests are under way.
        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key.EndsWith("Out.Start"))
                Interlocked.Increment(ref requests);
            else if (e.Key.EndsWith("Out.Stop"))
                Interlocked.Decrement(ref requests);
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }
}
