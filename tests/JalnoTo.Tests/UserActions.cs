using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android;
using Xamarin.Forms;

namespace JalnoTo.Tests
{
    /// <summary>
    /// What a user does with the phone in the tests: reads the screen, types, presses, taps rows,
    /// and waits while the app works (running what waits for the main thread).
    /// </summary>
    public static class UserActions
    {
        /// <summary>The page the user sees: the top modal, else the main page, down through
        /// navigation stacks and selected tabs.</summary>
        public static Page Screen
        {
            get
            {
                var main = Application.Current.MainPage;
                var page = main.Navigation.ModalStack.LastOrDefault() ?? main;
                while (true)
                {
                    if (page is NavigationPage nav) page = nav.CurrentPage;
                    else if (page is TabbedPage tabs) page = tabs.CurrentPage;
                    else return page;
                }
            }
        }

        /// <summary>Every element under root (the screen by default), root first.</summary>
        public static IEnumerable<Element> Tree(Element root = null)
        {
            root = root ?? Screen;
            yield return root;
            foreach (var child in ((IElementController)root).LogicalChildren.ToList())
                foreach (var e in Tree(child))
                    yield return e;
        }

        static bool Shown(Element e)
        {
            for (; e != null; e = e.Parent)
                if (e is VisualElement v && !v.IsVisible) return false;
            return true;
        }

        static string TextOf(Element e) => e switch
        {
            Label l => l.Text ?? l.FormattedText?.ToString(),
            Button b => b.Text,
            Entry en => en.Text,
            Editor ed => ed.Text,
            SearchBar s => s.Text,
            Picker p => p.SelectedItem?.ToString(),
            _ => null
        };

        /// <summary>The texts shown on the screen (or under root), in order.</summary>
        public static List<string> Texts(Element root = null) =>
            Tree(root).Where(Shown).Select(TextOf).Where(t => !string.IsNullOrEmpty(t)).ToList();

        /// <summary>The first shown T whose text, placeholder, title or x:Name is the given one.</summary>
        public static T Find<T>(string text, Element root = null) where T : Element =>
            Tree(root).OfType<T>().Where(Shown).FirstOrDefault(e => TextOf(e) == text || e.StyleId == text ||
                (e as Entry)?.Placeholder == text || (e as Editor)?.Placeholder == text ||
                (e as SearchBar)?.Placeholder == text || (e as Picker)?.Title == text || (e as Page)?.Title == text)
            ?? throw new InvalidOperationException($"No {typeof(T).Name} \"{text}\" on {Describe()}");

        public static string Describe() => $"{Screen.GetType().Name} [{string.Join(" | ", Texts())}]";

        /// <summary>Types into the entry (or editor, or search bar) found by placeholder or name.</summary>
        public static void Type(string field, string text)
        {
            var view = Find<InputView>(field, null) ?? throw new InvalidOperationException(field);
            switch (view)
            {
                case Entry e: e.Text = text; break;
                case Editor e: e.Text = text; break;
            }
            Phone.Pump();
        }

        public static void Search(string bar, string text)
        {
            var search = Find<SearchBar>(bar);
            search.Text = text;
            ((ISearchBarController)search).OnSearchButtonPressed();
            Phone.Pump();
        }

        /// <summary>Presses the button with that text, or taps the view that shows it.</summary>
        public static void Press(string text)
        {
            var element = Tree().Where(Shown).FirstOrDefault(e => e is Button b && (b.Text == text || b.StyleId == text))
                ?? Find<Element>(text);
            if (element is Button button) ((IButtonController)button).SendClicked();
            else Tap(element);
            Phone.Pump();
        }

        /// <summary>Taps the view: the nearest tap recogniser on it or on its parents fires.</summary>
        public static void Tap(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
                if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
                {
                    typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .Invoke(tap, new object[] { view });
                    Phone.Pump();
                    return;
                }
            throw new InvalidOperationException($"Nothing to tap at {element}");
        }

        /// <summary>Taps the table's cell that shows the text, as the table's platform list does.</summary>
        public static void TapCell(string text)
        {
            var table = Tree().OfType<TableView>().Single();
            var cell = table.Root.SelectMany(section => section).OfType<TextCell>().Single(c => c.Text == text);
            ((ITableViewController)table).Model.RowSelected(cell);
            Phone.Pump();
        }

        /// <summary>The back key: the page on top of the navigation stack closes.</summary>
        public static void Back()
        {
            Screen.Navigation.PopAsync();
            Settle();
        }

        /// <summary>The rows a list shows.</summary>
        public static List<object> Rows(ListView list) => (list.ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();

        /// <summary>Scrolls the row into view: the list's ItemAppearing fires for it.</summary>
        public static void ShowRow(ListView list, object item)
        {
            var cell = ((ITemplatedItemsView<Cell>)list).TemplatedItems[Rows(list).IndexOf(item)];
            ((IListViewController)list).SendCellAppearing(cell);
            Phone.Pump();
        }

        public static void TapRow(ListView list, object item)
        {
            list.NotifyRowTapped(Rows(list).IndexOf(item), null);
            Phone.Pump();
        }

        /// <summary>Waits while the app works, running what it posts to the main thread.</summary>
        public static void Wait(Func<bool> done, string what = null, int timeoutMs = 10000)
        {
            if (!Phone.PumpUntil(done, timeoutMs))
                throw new TimeoutException($"Still waiting for {what ?? "the app"} on {Describe()}");
        }

        /// <summary>Lets the app finish what it started (server calls, main-thread work).</summary>
        public static void Settle(int ms = 300)
        {
            var end = DateTime.UtcNow.AddMilliseconds(ms);
            Phone.PumpUntil(() => DateTime.UtcNow > end, ms + 100);
        }

        public static Phone.Screen LastAlert => Phone.Shown.LastOrDefault();
    }
}
