// Stand-in for .NET MAUI's Binding, BindingBase, BindingMode, RelativeBindingSource and IValueConverter.
using System.Globalization;

namespace Microsoft.Maui.Controls;

public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource }

public enum RelativeBindingSourceMode { FindAncestor, FindAncestorBindingContext }

public interface IValueConverter
{
    object Convert(object value, Type targetType, object parameter, CultureInfo culture);
    object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
}

public abstract class BindingBase
{
    public BindingMode Mode { get; set; }
}

public sealed class Binding : BindingBase
{
    public Binding(string path) => Path = path;
    public string Path { get; set; }
    public object Source { get; set; }
    public IValueConverter Converter { get; set; }
}

public sealed class RelativeBindingSource
{
    public RelativeBindingSource(RelativeBindingSourceMode mode, Type ancestorType) { Mode = mode; AncestorType = ancestorType; }
    public RelativeBindingSourceMode Mode { get; }
    public Type AncestorType { get; }

    // The source for a target: the nearest ancestor of AncestorType (or that ancestor's
    // BindingContext when the mode asks for it or the type is not an element type).
    internal object Resolve(BindableObject target)
    {
        bool byContext = Mode == RelativeBindingSourceMode.FindAncestorBindingContext || !typeof(Element).IsAssignableFrom(AncestorType);
        for (var e = (target as Element)?.Parent; e != null; e = e.Parent)
        {
            bool match = byContext && !typeof(Element).IsAssignableFrom(AncestorType) ? AncestorType.IsInstanceOfType(e.BindingContext) : AncestorType.IsInstanceOfType(e);
            if (match) return byContext ? e.BindingContext : e;
        }
        return null;
    }
}
