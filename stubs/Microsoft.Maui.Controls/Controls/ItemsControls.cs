// Stand-in for .NET MAUI's Picker, ListView, Cell and ViewCell: items kept in step with their sources, no renderer.
using System.Collections;
using System.Collections.Specialized;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

public class Picker : View
{
    public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Picker));
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(Picker),
        propertyChanged: (b, o, n) => ((Picker)b).OnItemsSourceChanged(o as IList, n as IList));
    /// <summary>
    /// This stub does not clamp SelectedIndex to the range -1 through Items.Count - 1 and has no
    /// SelectedIndexChanged event, while MAUI's Picker coerces the index and raises that event.
    /// </summary>
    public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(Picker), -1, BindingMode.TwoWay,
        propertyChanged: (b, o, n) => ((Picker)b).OnSelectedIndexChanged());
    public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(Picker), null, BindingMode.TwoWay,
        propertyChanged: (b, o, n) => ((Picker)b).OnSelectedItemChanged());

    List<string> _items = new();
    BindingBase _display;
    bool _syncing;

    public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
    public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
    public BindingBase ItemDisplayBinding { get => _display; set { _display = value; ResetItems(); } }

    // The texts the picker shows: each item through ItemDisplayBinding (else its ToString()).
    public IList<string> Items => _items;

    string Display(object item) =>
        _display is Binding b && BindingExpression.TryEvaluate(b, item, out var v) ? v?.ToString() : item?.ToString();

    void OnItemsSourceChanged(IList oldList, IList newList)
    {
        if (oldList is INotifyCollectionChanged o) o.CollectionChanged -= OnCollectionChanged;
        if (newList is INotifyCollectionChanged n) n.CollectionChanged += OnCollectionChanged;
        ResetItems();
    }

    void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => ResetItems();

    void ResetItems()
    {
        _items = ItemsSource?.Cast<object>().Select(Display).ToList() ?? new();
        SyncIndexFromItem();
    }

    void OnSelectedItemChanged() => SyncIndexFromItem();

    // An item that is not in ItemsSource stays selected with index -1.
    void SyncIndexFromItem()
    {
        if (_syncing) return;
        int old = SelectedIndex, index = SelectedItem == null || ItemsSource == null ? -1 : ItemsSource.IndexOf(SelectedItem);
        if (old == index) return;
        _syncing = true;
        try { SetValueFromControl(SelectedIndexProperty, index); }
        finally { _syncing = false; }
    }

    void OnSelectedIndexChanged()
    {
        if (_syncing) return;
        var list = ItemsSource;
        int i = SelectedIndex;
        _syncing = true;
        try { SetValueFromControl(SelectedItemProperty, list != null && i >= 0 && i < list.Count ? list[i] : null); }
        finally { _syncing = false; }
    }
}

public abstract class Cell : Element { }

[ContentProperty(nameof(View))]
public class ViewCell : Cell
{
    View _view;
    public View View
    {
        get => _view;
        set { if (_view != null && ReferenceEquals(_view.Parent, this)) _view.Parent = null; _view = value; if (value != null) value.Parent = this; }
    }
    internal override IEnumerable<Element> LogicalChildren => _view == null ? base.LogicalChildren : base.LogicalChildren.Append(_view);
}

public class ListView : View
{
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ListView),
        propertyChanged: (b, o, n) => ((ListView)b).OnItemsSourceChanged(o, n));
    public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ListView),
        propertyChanged: (b, o, n) => ((ListView)b).Rebuild());
    public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
        propertyChanged: (b, o, n) => ((ListView)b).OnSelectedItemChanged(n));
    public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);

    List<Cell> _cells = new();

    public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
    public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
    public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }

    // One cell per item, BindingContext = the item, Parent = this list; rebuilt (a new list) when the collection changes.
    public IReadOnlyList<Cell> TemplatedItems => _cells;
    public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

    internal override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(_cells);

    void OnItemsSourceChanged(object oldValue, object newValue)
    {
        if (oldValue is INotifyCollectionChanged o) o.CollectionChanged -= OnCollectionChanged;
        if (newValue is INotifyCollectionChanged n) n.CollectionChanged += OnCollectionChanged;
        Rebuild();
    }

    void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

    void Rebuild()
    {
        var cells = new List<Cell>();
        foreach (var item in ItemsSource?.Cast<object>().ToList() ?? new())
        {
            // With no ItemTemplate, each item becomes a ViewCell holding a Label here, while
            // MAUI's ListView makes a TextCell whose Text is the item's ToString().
            var content = ItemTemplate?.CreateContent() ?? new Label { Text = item?.ToString() };
            var cell = content as Cell ?? new ViewCell { View = (View)content };
            cell.BindingContext = item;
            cell.Parent = this;
            cells.Add(cell);
        }
        var old = _cells;
        _cells = cells;
        foreach (var c in old) c.Parent = null;
    }

    void OnSelectedItemChanged(object item) => ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item));
}
