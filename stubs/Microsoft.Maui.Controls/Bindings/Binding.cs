// Stand-in for .NET MAUI's Binding, BindingBase, BindingMode, RelativeBindingSource and IValueConverter.
using System.Globalization;

namespace Microsoft.Maui.Controls;

public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

public enum RelativeBindingSourceMode { TemplatedParent, Self, FindAncestor, FindAncestorBindingContext }

public interface IValueConverter
{
    object Convert(object value, Type targetType, object parameter, CultureInfo culture);
    object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
}

public abstract class BindingBase
{
    public BindingMode Mode { get; set; }
    public string StringFormat { get; set; }

    // Every unresolved binding member is also kept here (the console gets the same line), for hosts and tests.
    public static readonly List<string> Misses = new();
}

public sealed class Binding : BindingBase
{
    public Binding() { }
    public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
        object converterParameter = null, string stringFormat = null, object source = null)
    {
        Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter; StringFormat = stringFormat; Source = source;
    }
    public string Path { get; set; }
    public object Source { get; set; }
    public IValueConverter Converter { get; set; }
    public object ConverterParameter { get; set; }
}

public sealed class RelativeBindingSource
{
    public RelativeBindingSource(RelativeBindingSourceMode mode, Type ancestorType = null) { Mode = mode; AncestorType = ancestorType; }
    public RelativeBindingSourceMode Mode { get; }
    public Type AncestorType { get; }

    // The source for a target: itself, or the nearest ancestor of AncestorType (or that ancestor's
    // BindingContext when the mode asks for it or the type is not an element type).
    internal object Resolve(BindableObject target)
    {
        if (Mode == RelativeBindingSourceMode.Self) return target;
        if (Mode == RelativeBindingSourceMode.TemplatedParent || AncestorType == null) return null;
        bool byContext = Mode == RelativeBindingSourceMode.FindAncestorBindingContext || !typeof(Element).IsAssignableFrom(AncestorType);
        for (var e = (target as Element)?.Parent; e != null; e = e.Parent)
        {
            bool match = byContext && !typeof(Element).IsAssignableFrom(AncestorType) ? AncestorType.IsInstanceOfType(e.BindingContext) : AncestorType.IsInstanceOfType(e);
            if (match) return byContext ? e.BindingContext : e;
        }
        return null;
    }
}
