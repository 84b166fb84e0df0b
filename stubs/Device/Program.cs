// Stand-in for what Android does to launch the app, and no more: it gives the app its private
// folder ($HOME/Documents), creates MainActivity and runs its OnCreate and OnStart through the
// Android stand-in, lets the app load, then prints the screen: the page shown (with its tabs) and
// its visible texts.
using System;
using System.IO;
using System.Linq;
using Android;
using JalnoTo.Droid;
using Xamarin.Forms;

Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Documents"));
var activity = new MainActivity();
activity.Launch();
var end = DateTime.UtcNow.AddSeconds(args.Length > 0 ? double.Parse(args[0]) : 3);
Phone.PumpUntil(() => DateTime.UtcNow > end, 60000);

var main = Application.Current.MainPage;
Page page = main.Navigation.ModalStack.LastOrDefault() ?? main;
for (var deeper = true; deeper;)
{
    if (page is NavigationPage nav) page = nav.CurrentPage;
    else if (page is TabbedPage tabs)
    {
        Console.WriteLine($"[tabs] {string.Join(" | ", tabs.Children.Select(t => t.Title))}");
        page = tabs.CurrentPage;
    }
    else deeper = false;
}
Console.WriteLine($"[screen] {page.GetType().Name}: {page.Title}");
Print(page);

static void Print(Element element)
{
    if (element is VisualElement { IsVisible: false }) return;
    var text = element switch
    {
        Label l => l.Text,
        Button b => b.Text,
        Entry e => string.IsNullOrEmpty(e.Text) ? e.Placeholder : e.Text,
        SearchBar s => string.IsNullOrEmpty(s.Text) ? s.Placeholder : s.Text,
        _ => null
    };
    if (!string.IsNullOrEmpty(text)) Console.WriteLine($"  {element.GetType().Name}: {text}");
    if (element is ListView list && list.ItemsSource != null)
        foreach (var row in list.ItemsSource)
            Console.WriteLine($"  - {row.GetType().GetProperty("Name")?.GetValue(row) ?? row}");
    foreach (var child in ((IElementController)element).LogicalChildren.ToList())
        Print(child);
}
