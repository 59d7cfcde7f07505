// Does Android's part: starts the RenmeNex app as the Android activity would, waits for the first tab
// to load, and prints the shell's tabs and what the current page shows.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using mivalix.RenmeNex.App;

// Nobody is at the screen: every question is answered with its cancel button (each alert is printed).
Page.AlertHandler = (title, message, accept, cancel) => false;

var mauiApp = MauiProgram.CreateMauiApp();
_ = new mivalix.RenmeNex.App.Platforms.Android.MainActivity();
mauiApp.Services.GetRequiredService<Application>();
var shell = Shell.Current ?? throw new InvalidOperationException("The app did not show a shell.");

// The first page's OnNavigatedTo loads asynchronously: wait until what it shows stops changing.
string shown = "", last = null;
int steady = 0;
for (var end = DateTime.UtcNow.AddSeconds(10); steady < 5 && DateTime.UtcNow < end; Thread.Sleep(100))
{
    shown = string.Join("\n", VisibleTexts(shell.CurrentPage));
    steady = shown == last ? steady + 1 : 0;
    last = shown;
}

Console.WriteLine("Tabs:");
foreach (var tab in shell.GetVisualTreeDescendants().OfType<ShellContent>())
    Console.WriteLine($"  {tab.Title} (//{tab.Route})");
Console.WriteLine($"Current page: {shell.CurrentPage?.Title}");
Console.WriteLine(shown.Length > 0 ? shown : "  (no label or button texts)");

// Label and Button texts of the elements that are visible along with all their ancestors.
static IEnumerable<string> VisibleTexts(Page page) =>
    page == null ? [] : page.GetVisualTreeDescendants()
        .Where(e => IsShown(e, page))
        .Select(e => e switch { Label l => l.Text, Button b => $"[{b.Text}]", _ => null })
        .Where(t => !string.IsNullOrWhiteSpace(t))
        .Select(t => "  " + t);

static bool IsShown(IVisualTreeElement e, Page page)
{
    for (; e != null && e != page; e = e.GetVisualParent())
        if (e is VisualElement { IsVisible: false })
            return false;
    return true;
}
