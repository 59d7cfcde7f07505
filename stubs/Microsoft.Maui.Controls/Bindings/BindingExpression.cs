// Stand-in for .NET MAUI's binding engine: one applied Binding between a target property and a dotted source path.
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Microsoft.Maui.Controls;

internal sealed class BindingExpression
{
    static readonly ConcurrentDictionary<(Type, string), PropertyInfo> Props = new();
    readonly BindableObject _target;
    readonly BindableProperty _property;
    readonly List<(INotifyPropertyChanged Obj, PropertyChangedEventHandler Handler)> _subs = new();
    readonly string[] _parts;
    object _leafOwner;
    PropertyInfo _leafProp;
    bool _applying, _pushing;
    string _lastMiss;

    public BindingExpression(BindableObject target, BindableProperty property, Binding binding)
    {
        _target = target; _property = property; Binding = binding;
        var path = (binding.Path ?? "").Trim();
        // Parts are split only on dots, so an indexer segment such as Items[0], which MAUI binding
        // paths accept, is looked up here as a plain property name and is not found.
        _parts = path is "" or "." ? Array.Empty<string>() : path.Split('.', StringSplitOptions.TrimEntries);
    }

    public Binding Binding { get; }
    public BindingMode Mode => Binding.Mode == BindingMode.Default ? _property.DefaultBindingMode : Binding.Mode;

    object ResolveSource()
    {
        var s = Binding.Source;
        if (s is RelativeBindingSource r) return r.Resolve(_target);
        if (s != null) return s;
        return _property == BindableObject.BindingContextProperty ? _target.InheritedContext : _target.BindingContext;
    }

    internal static PropertyInfo FindMember(Type type, string name) => Props.GetOrAdd((type, name), k =>
        k.Item1.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.Name == k.Item2 && p.GetIndexParameters().Length == 0)
            .OrderBy(p => Depth(k.Item1, p.DeclaringType)).FirstOrDefault());

    static int Depth(Type t, Type declaring) { int d = 0; for (; t != null && t != declaring; t = t.BaseType) d++; return d; }

    internal static void ReportMiss(string member, Type type)
    {
        Console.WriteLine($"Binding: '{member}' property not found on '{type.FullName}'");
    }

    public void Detach()
    {
        foreach (var (o, h) in _subs) o.PropertyChanged -= h;
        _subs.Clear();
    }

    public void Apply()
    {
        Detach();
        _leafOwner = null; _leafProp = null;
        var mode = Mode;
        object value = ResolveSource();
        if (value == null) return;
        for (int i = 0; i < _parts.Length; i++)
        {
            if (value == null)
            {
                if (mode != BindingMode.OneWayToSource) SetTarget(null, true);
                return;
            }
            if (value is INotifyPropertyChanged npc && !(i == _parts.Length - 1 && mode == BindingMode.OneWayToSource))
            {
                var part = _parts[i];
                PropertyChangedEventHandler h = (_, e) =>
                {
                    if (!_pushing && (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == part)) Apply();
                };
                npc.PropertyChanged += h;
                _subs.Add((npc, h));
            }
            var prop = FindMember(value.GetType(), _parts[i]);
            if (prop == null)
            {
                var key = value.GetType().FullName + "." + _parts[i];
                if (_lastMiss != key) { _lastMiss = key; ReportMiss(_parts[i], value.GetType()); }
                return;
            }
            if (i == _parts.Length - 1) { _leafOwner = value; _leafProp = prop; }
            value = prop.GetValue(value);
        }
        _lastMiss = null;
        if (mode == BindingMode.OneWayToSource) PushToSource();
        else SetTarget(value, false);
    }

    void SetTarget(object value, bool unresolved)
    {
        if (unresolved) value = _property.DefaultValue;
        else if (Binding.Converter != null)
            value = Binding.Converter.Convert(value, _property.ReturnType, null, CultureInfo.CurrentUICulture);
        if (!ValueConversion.TryConvert(value, _property.ReturnType, out var converted)) return;
        _applying = true;
        try { _target.SetValueFromBinding(_property, converted); }
        finally { _applying = false; }
    }

    public void PushToSource()
    {
        if (_applying || Mode is not (BindingMode.TwoWay or BindingMode.OneWayToSource)) return;
        if (_leafOwner == null || _leafProp == null || !_leafProp.CanWrite) return;
        var value = _target.GetValue(_property);
        // Convert and ConvertBack here always get a null parameter, while MAUI passes the
        // binding's ConverterParameter, which this Binding does not have.
        if (Binding.Converter != null)
            value = Binding.Converter.ConvertBack(value, _leafProp.PropertyType, null, CultureInfo.CurrentUICulture);
        if (!ValueConversion.TryConvert(value, _leafProp.PropertyType, out var converted)) return;
        _pushing = true;
        try { _leafProp.SetValue(_leafOwner, converted); }
        finally { _pushing = false; }
    }

    // Reads a dotted path from an object once (Picker's ItemDisplayBinding); false when a member is missing.
    internal static bool TryEvaluate(Binding binding, object source, out object value)
    {
        value = binding.Source is null or RelativeBindingSource ? source : binding.Source;
        var path = (binding.Path ?? "").Trim();
        if (path is not ("" or "."))
            foreach (var part in path.Split('.', StringSplitOptions.TrimEntries))
            {
                if (value == null) break;
                var p = FindMember(value.GetType(), part);
                if (p == null) { ReportMiss(part, value.GetType()); return false; }
                value = p.GetValue(value);
            }
        if (binding.Converter != null) value = binding.Converter.Convert(value, typeof(string), null, CultureInfo.CurrentUICulture);
        return true;
    }
}

internal static class ValueConversion
{
    // Converts between the value types that bindings and setters carry; false when it cannot (the target stays).
    public static bool TryConvert(object value, Type type, out object result)
    {
        result = value;
        var under = Nullable.GetUnderlyingType(type);
        if (value == null) return !type.IsValueType || under != null;
        if (type.IsInstanceOfType(value)) return true;
        var t = under ?? type;
        try
        {
            if (type == typeof(string)) { result = Convert.ToString(value, CultureInfo.CurrentCulture); return true; }
            if (value is string s && string.IsNullOrWhiteSpace(s) && under != null) { result = null; return true; }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(t))
            {
                result = Convert.ChangeType(value, t, CultureInfo.CurrentCulture);
                return true;
            }
        }
        catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException or ArgumentException) { }
        result = null;
        return false;
    }
}
