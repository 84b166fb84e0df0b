// Stand-in for the phone's screen and main thread; not an Android API. The program running the device (tests,
// stubs/Device) reads and decides through it:
// - Alerts and action sheets a page shows are printed and answered at once with the next button queued in
//   Answers, or the first one (accept) when none is queued; each is kept in Shown.
// - Started Intents are printed and kept in Intents.
// - Work posted to the main thread (Device.BeginInvokeOnMainThread, timers, location fixes, the sign-in screen)
//   waits until Pump() runs it on the calling thread, as Android's main looper would.
// - Pages pushed or popped get Appearing/Disappearing; exported renderers are created for the elements shown.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Android
{
    public static class Phone
    {
        public sealed record Screen(string Title, string Message, IReadOnlyList<string> Buttons, string Answer);

        public static readonly Queue<string> Answers = new Queue<string>();
        public static readonly List<Screen> Shown = new List<Screen>();
        public static readonly List<Intent> Intents = new List<Intent>();
        public static TextWriter Out { get; set; } = Console.Out;

        static readonly ConcurrentQueue<Action> _main = new ConcurrentQueue<Action>();
        static readonly ConditionalWeakTable<Element, object> _attached = new ConditionalWeakTable<Element, object>();
        static readonly object _screen = new object();
        static int _mainThread;

        public static bool IsMainThread => Environment.CurrentManagedThreadId == _mainThread;

        public static void Post(Action action) => _main.Enqueue(action);

        /// <summary>Runs what waits for the main thread, this thread becoming the main one.</summary>
        public static void Pump()
        {
            _mainThread = Environment.CurrentManagedThreadId;
            while (_main.TryDequeue(out var action))
                action();
        }

        /// <summary>Pumps until done() holds; false if it still does not after the timeout.</summary>
        public static bool PumpUntil(Func<bool> done, int timeoutMs = 5000)
        {
            for (var end = DateTime.UtcNow.AddMilliseconds(timeoutMs); ; Thread.Sleep(10))
            {
                Pump();
                if (done()) return true;
                if (DateTime.UtcNow > end) return false;
            }
        }

        public static IVisualElementRenderer RendererOf(Element element) =>
            _attached.TryGetValue(element, out var renderer) ? renderer as IVisualElementRenderer : null;

        internal static void Start(Intent intent, int? requestCode)
        {
            lock (Intents) Intents.Add(intent);
            Out.WriteLine($"[intent] {intent}" + (requestCode is int code ? $" (for result {code})" : ""));
            if (intent.Opened != null) Post(intent.Opened);
        }

        internal static void Listen()
        {
            _mainThread = Environment.CurrentManagedThreadId;
            MessagingCenter.Subscribe<Page, AlertArguments>(_screen, Page.AlertSignalName, (page, a) =>
                a.SetResult(Answer(a.Title, a.Message, new[] { a.Accept, a.Cancel }) == a.Accept));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(_screen, Page.ActionSheetSignalName, (page, a) =>
                a.SetResult(Answer(a.Title, null, a.Buttons.Concat(new[] { a.Destruction, a.Cancel }))));
        }

        static string Answer(string title, string message, IEnumerable<string> offered)
        {
            var buttons = offered.Where(b => b != null).ToList();
            string answer;
            lock (Answers) answer = Answers.Count > 0 ? Answers.Dequeue() : buttons.FirstOrDefault();
            Out.WriteLine($"[alert] {title} | {message} | {string.Join(" ", buttons.Select(b => $"[{b}]"))} -> {answer}");
            if (!buttons.Contains(answer))
                throw new InvalidOperationException($"The screen has no button \"{answer}\"");
            lock (Shown) Shown.Add(new Screen(title, message, buttons, answer));
            return answer;
        }

        /// <summary>Puts the application on the screen: its main page appears, then each modal over it.</summary>
        internal static void Show(Application app)
        {
            app.DescendantAdded += (s, e) => Attach(e.Element);
            app.ModalPushed += (s, e) =>
            {
                var stack = app.MainPage.Navigation.ModalStack;
                Attach(e.Modal);
                Disappear(stack.Count > 1 ? stack[stack.Count - 2] : app.MainPage);
                Appear(e.Modal);
            };
            app.ModalPopped += (s, e) =>
            {
                Disappear(e.Modal);
                Appear(app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage);
            };
            Attach(app.MainPage);
            Page shown = app.MainPage;
            Appear(shown);
            foreach (var modal in app.MainPage.Navigation.ModalStack)
            {
                Attach(modal);
                Disappear(shown);
                Appear(shown = modal);
            }
        }

        static void Appear(Page page) => ((IPageController)page)?.SendAppearing();
        static void Disappear(Page page) => ((IPageController)page)?.SendDisappearing();

        static void Attach(Element element)
        {
            if (element == null || _attached.TryGetValue(element, out _)) return;
            _attached.Add(element, _screen);
            if (element is Page page) page.IsPlatformEnabled = true;
            if (element is NavigationPage nav)
            {
                nav.Pushed += (s, e) =>
                {
                    var stack = nav.Navigation.NavigationStack;
                    if (stack.Count > 1) Disappear(stack[stack.Count - 2]);
                    Appear(e.Page);
                };
                nav.Popped += (s, e) => { Disappear(e.Page); Appear(nav.CurrentPage); };
                nav.PoppedToRoot += (s, e) =>
                {
                    Disappear(((PoppedToRootEventArgs)e).PoppedPages.LastOrDefault());
                    Appear(nav.RootPage);
                };
            }
            if (element is TabbedPage tabs)
            {
                Tabs(tabs);
                tabs.CurrentPageChanged += (s, e) => Tabs(tabs);
                tabs.PagesChanged += (s, e) => Tabs(tabs);
            }
            var rendererType = Registrar.Registered.GetHandlerTypeForObject(element);
            if (rendererType != null && element is VisualElement visual)
            {
                var renderer = (IVisualElementRenderer)Activator.CreateInstance(rendererType);
                _attached.AddOrUpdate(element, renderer);
                renderer.SetElement(visual);
                // The screen lays the element out, makes it visible and draws it, as Android does.
                visual.Layout(new Rectangle(0, 0, 360, 640));
                ((Views.View)renderer).DispatchWindowVisibilityChanged(Views.ViewStates.Visible);
                ((Views.View)renderer).Draw(null);
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Attach(child);
        }

        static void Tabs(TabbedPage tabs)
        {
#pragma warning disable CS0618 // Forms.Context: the activity showing the app
            (Forms.Context as App.Activity)?.ActionBar.SetTabs(
                tabs.Children.Select(p => p.Title), tabs.Children.IndexOf(tabs.CurrentPage));
            (RendererOf(tabs) as Views.View)?.Draw(null);
#pragma warning restore CS0618
        }
    }
}
