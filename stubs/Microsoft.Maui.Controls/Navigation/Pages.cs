// Stand-in for .NET MAUI's Page, ContentPage and Application (lifecycle calls and alerts are recorded: nothing is shown).
namespace Microsoft.Maui.Controls;

// One DisplayAlert call: what was asked and the answer that the alert handler gave.
public sealed record DisplayedAlert(string Title, string Message, string Accept, string Cancel, bool Answer);

public class Page : VisualElement
{
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page));

    public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

    protected virtual void OnAppearing() { }
    protected virtual void OnNavigatedTo(NavigatedToEventArgs args) { }
    protected virtual void OnApplyTemplate() { }

    public void SendAppearing() => OnAppearing();
    public void SendNavigatedTo(NavigatedToEventArgs args) => OnNavigatedTo(args);

    // Every alert is recorded here and printed; the answer comes from AlertHandler (null: accept).
    public static readonly List<DisplayedAlert> Alerts = new();
    public static Func<string, string, string, string, bool> AlertHandler { get; set; }

    public Task DisplayAlert(string title, string message, string cancel) => Alert(title, message, null, cancel);
    public Task<bool> DisplayAlert(string title, string message, string accept, string cancel) => Alert(title, message, accept, cancel);

    static Task<bool> Alert(string title, string message, string accept, string cancel)
    {
        bool answer = AlertHandler?.Invoke(title, message, accept, cancel) ?? true;
        lock (Alerts) Alerts.Add(new DisplayedAlert(title, message, accept, cancel, accept != null && answer));
        Console.WriteLine($"Alert: {title}: {message} [{(accept == null ? cancel : accept + "/" + cancel)}]" + (accept == null ? "" : $" -> {(answer ? accept : cancel)}"));
        return Task.FromResult(accept != null && answer);
    }
}

[ContentProperty(nameof(Content))]
public class ContentPage : Page
{
    public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage),
        propertyChanged: ContentView.Reparent);
    public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    internal override IEnumerable<Element> LogicalChildren => Content == null ? base.LogicalChildren : base.LogicalChildren.Append(Content);
}

public class Application : Element
{
    ResourceDictionary _resources;
    Page _mainPage;

    public Application() => Current = this;

    public static Application Current { get; set; }
    public ResourceDictionary Resources { get => _resources ??= new ResourceDictionary(); set => _resources = value; }

    // Setting the main page shows it; a Shell shows its first tab (this is the app's start).
    public Page MainPage
    {
        get => _mainPage;
        set
        {
            _mainPage = value;
            if (value == null) return;
            value.Parent = this;
            if (value is Shell shell) shell.Start();
            else { value.SendAppearing(); value.SendNavigatedTo(new NavigatedToEventArgs()); }
        }
    }

    internal override IEnumerable<Element> LogicalChildren => _mainPage == null ? base.LogicalChildren : base.LogicalChildren.Append(_mainPage);
}
