// Stand-in for .NET MAUI's Shell navigation (tabs, registered routes, query properties, back); nothing is shown.
using System.Reflection;

namespace Microsoft.Maui.Controls;

public static class Routing
{
    static readonly Dictionary<string, Type> Routes = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// This stub does not check the route and stores an empty or blank one. MAUI's RegisterRoute
    /// rejects a null or whitespace route with an exception.
    /// </summary>
    public static void RegisterRoute(string route, Type type) { lock (Routes) Routes[route] = type; }
    internal static Type Find(string route) { lock (Routes) return Routes.TryGetValue(route, out var t) ? t : null; }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class QueryPropertyAttribute : Attribute
{
    public QueryPropertyAttribute(string name, string queryId) { Name = name; QueryId = queryId; }
    public string Name { get; }
    public string QueryId { get; }
}

public class BaseShellItem : Element
{
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(BaseShellItem));
    public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public string Route { get; set; }
}

// A page of the shell: made once, from ContentTemplate's type through the app's services.
public class ShellContent : BaseShellItem
{
    Page _page;
    public DataTemplate ContentTemplate { get; set; }
    public Page Page => _page;

    internal Page GetOrCreatePage()
    {
        if (_page != null) return _page;
        _page = ContentTemplate?.CreateContent() as Page
            ?? throw new InvalidOperationException($"ShellContent '{Route ?? Title}' has no page");
        _page.Parent = this;
        return _page;
    }

    internal override IEnumerable<Element> LogicalChildren => _page == null ? base.LogicalChildren : base.LogicalChildren.Append(_page);
}

// Groups of shell items (TabBar); they may hold ShellContent directly.
[ContentProperty(nameof(Items))]
public class ShellGroupItem : BaseShellItem
{
    readonly ElementCollection<BaseShellItem> _items;
    public ShellGroupItem() => _items = new ElementCollection<BaseShellItem>(this);
    public IList<BaseShellItem> Items => _items;
    internal override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(_items);
}

public class ShellItem : ShellGroupItem { }
public class TabBar : ShellItem { }

[ContentProperty(nameof(Items))]
public class Shell : Page
{
    readonly ElementCollection<BaseShellItem> _items;
    readonly List<Page> _stack = new();

    public Shell() => _items = new ElementCollection<BaseShellItem>(this);

    public static Shell Current => Application.Current?.MainPage as Shell;

    public IList<BaseShellItem> Items => _items;

    // Every ShellContent (one per tab) in order.
    public IReadOnlyList<ShellContent> Tabs => _items.SelectMany(Flatten).ToList();
    public ShellContent CurrentContent { get; private set; }
    public Page CurrentPage { get { lock (_stack) return _stack.Count > 0 ? _stack[^1] : CurrentContent?.Page; } }

    static IEnumerable<ShellContent> Flatten(BaseShellItem item) =>
        item is ShellContent c ? new[] { c } : item is ShellGroupItem g ? g.Items.SelectMany(Flatten) : Enumerable.Empty<ShellContent>();

    internal override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(_items).Concat(_stack);

    internal void Start()
    {
        if (CurrentContent != null || Tabs.Count == 0) return;
        CurrentContent = Tabs[0];
        var page = CurrentContent.GetOrCreatePage();
        page.SendAppearing();
        page.SendNavigatedTo(new NavigatedToEventArgs());
    }

    public Task GoToAsync(string state) => GoToAsync(state, null);

    public Task GoToAsync(string state, IDictionary<string, object> parameters)
    {
        try { Navigate(state, parameters); return Task.CompletedTask; }
        catch (Exception e) { return Task.FromException(e); }
    }

    // "//tab[/route...]" and "///tab" switch tab and clear the stack; "route" pushes a registered route's page; ".." goes back.
    void Navigate(string state, IDictionary<string, object> parameters)
    {
        Page previous, target;
        lock (_stack)
        {
            previous = CurrentPage;
            Move(state);
            target = CurrentPage;
        }
        if (target == null) return;
        if (parameters != null) ApplyQueryAttributes(target, parameters);
        if (ReferenceEquals(previous, target)) return;
        // This stub gives the page it leaves no disappearing call and raises no Navigating or
        // Navigated event, unlike MAUI's Shell.
        target.SendAppearing();
        target.SendNavigatedTo(new NavigatedToEventArgs());
    }

    void Move(string state)
    {
        var segments = state.Split('/', StringSplitOptions.RemoveEmptyEntries).ToList();
        if (state.StartsWith("//"))
        {
            var tab = segments.Count == 0 ? null : Tabs.FirstOrDefault(t => string.Equals(t.Route, segments[0], StringComparison.OrdinalIgnoreCase));
            if (tab == null) throw new ArgumentException($"Global routes currently cannot be the only page on the stack: unable to figure out route for: {state}", nameof(state));
            _stack.Clear();
            CurrentContent = tab;
            tab.GetOrCreatePage();
            segments.RemoveAt(0);
        }
        foreach (var segment in segments)
        {
            if (segment == "..")
            {
                if (_stack.Count > 0) _stack.RemoveAt(_stack.Count - 1);
                continue;
            }
            var type = Routing.Find(segment)
                ?? throw new ArgumentException($"unable to figure out route for: {state}", nameof(state));
            var page = (Page)DataTemplate.CreateFromServices(type);
            page.Parent = this;
            _stack.Add(page);
        }
    }

    /// <summary>
    /// This stub fills only [QueryProperty] members. MAUI also calls ApplyQueryAttributes on a page
    /// or binding context that implements IQueryAttributable.
    /// </summary>
    static void ApplyQueryAttributes(Page page, IDictionary<string, object> query)
    {
        ApplyTo(page, query);
        if (page.BindingContext != null && !ReferenceEquals(page.BindingContext, page)) ApplyTo(page.BindingContext, query);
    }

    static void ApplyTo(object target, IDictionary<string, object> query)
    {
        foreach (var attr in target.GetType().GetCustomAttributes<QueryPropertyAttribute>(true))
        {
            if (!query.TryGetValue(attr.QueryId, out var value)) continue;
            var prop = BindingExpression.FindMember(target.GetType(), attr.Name);
            if (prop == null || !prop.CanWrite) continue;
            var type = prop.PropertyType;
            if (value == null || !ValueConversion.TryConvert(value, type, out var converted))
                converted = type.IsValueType ? Activator.CreateInstance(type) : null;
            prop.SetValue(target, converted);
        }
    }
}
