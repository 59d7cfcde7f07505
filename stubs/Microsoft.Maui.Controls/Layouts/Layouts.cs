// Stand-in for .NET MAUI's layouts (Layout, StackLayout, VerticalStackLayout, HorizontalStackLayout, Grid): children only, no measuring.
namespace Microsoft.Maui.Controls;

[ContentProperty(nameof(Children))]
public abstract class Layout : View
{
    public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));
    readonly ElementCollection<View> _children;
    protected Layout() => _children = new ElementCollection<View>(this);
    public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
    public IList<View> Children => _children;
    internal override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(_children);
}

public abstract class StackBase : Layout
{
    public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackBase), 0d);
    public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
}

public class StackLayout : StackBase
{
    public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
    public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
}

public class VerticalStackLayout : StackBase { }
public class HorizontalStackLayout : StackBase { }

public sealed class RowDefinition : BindableObject
{
    public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);
    public RowDefinition() { }
    public RowDefinition(GridLength height) => Height = height;
    public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
}

public sealed class ColumnDefinition : BindableObject
{
    public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);
    public ColumnDefinition() { }
    public ColumnDefinition(GridLength width) => Width = width;
    public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
}

public sealed class RowDefinitionCollection : List<RowDefinition>
{
}

public sealed class ColumnDefinitionCollection : List<ColumnDefinition>
{
}

public class Grid : Layout
{
    /// <summary>
    /// This stub gives no validateValue, so any int is stored. MAUI rejects a negative Row or
    /// Column and a span below 1 with an ArgumentException, and it registers these four as attached
    /// properties.
    /// </summary>
    public static readonly BindableProperty RowProperty = BindableProperty.Create("Row", typeof(int), typeof(Grid), 0);
    public static readonly BindableProperty ColumnProperty = BindableProperty.Create("Column", typeof(int), typeof(Grid), 0);
    public static readonly BindableProperty RowSpanProperty = BindableProperty.Create("RowSpan", typeof(int), typeof(Grid), 1);
    public static readonly BindableProperty ColumnSpanProperty = BindableProperty.Create("ColumnSpan", typeof(int), typeof(Grid), 1);
    public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create(nameof(RowDefinitions), typeof(RowDefinitionCollection), typeof(Grid),
        defaultValueCreator: _ => new RowDefinitionCollection());
    public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create(nameof(ColumnDefinitions), typeof(ColumnDefinitionCollection), typeof(Grid),
        defaultValueCreator: _ => new ColumnDefinitionCollection());
    public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 0d);

    public RowDefinitionCollection RowDefinitions { get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty); set => SetValue(RowDefinitionsProperty, value); }
    public ColumnDefinitionCollection ColumnDefinitions { get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); set => SetValue(ColumnDefinitionsProperty, value); }
    public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }

    public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

    // Instance form, as the app calls it (ButtonGrid.SetColumnSpan(ClearButton, 2)).
    public void SetColumnSpan(IView view, int span) => SetColumnSpan((BindableObject)view, span);
}
