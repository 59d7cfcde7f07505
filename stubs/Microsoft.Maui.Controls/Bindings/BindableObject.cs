// Stand-in for .NET MAUI's BindableObject: value store, change callbacks, bindings and the inherited BindingContext.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Microsoft.Maui.Controls;

public abstract class BindableObject : INotifyPropertyChanged
{
    sealed class Slot { public object Value; public bool IsSet, FromStyle, HasDefault; public BindingExpression Binding; }

    public static readonly BindableProperty BindingContextProperty =
        BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject));

    readonly Dictionary<BindableProperty, Slot> _slots = new();
    internal object InheritedContext;

    public event PropertyChangedEventHandler PropertyChanged;

    public object BindingContext
    {
        get => GetValue(BindingContextProperty);
        set => SetValue(BindingContextProperty, value);
    }

    Slot GetSlot(BindableProperty p, bool create)
    {
        if (!_slots.TryGetValue(p, out var s) && create) _slots[p] = s = new Slot();
        return s;
    }

    public object GetValue(BindableProperty property)
    {
        var s = GetSlot(property, false);
        if (s != null && (s.IsSet || s.HasDefault)) return s.Value;
        if (property == BindingContextProperty) return InheritedContext;
        if (property.DefaultValueCreator == null) return property.DefaultValue;
        s = GetSlot(property, true);
        s.Value = property.DefaultValueCreator(this); s.HasDefault = true;
        return s.Value;
    }

    // A value set from code clears a OneWay binding, as MAUI does; TwoWay bindings stay and write back.
    public void SetValue(BindableProperty property, object value) => SetValueCore(property, value, false, false, true);

    // Used by the controls for the values they keep in step themselves (keeps every binding).
    internal void SetValueFromControl(BindableProperty property, object value) => SetValueCore(property, value, false, false, false);
    internal void SetValueFromBinding(BindableProperty property, object value) => SetValueCore(property, value, true, false, false);

    void SetValueCore(BindableProperty p, object value, bool fromBinding, bool fromStyle, bool clearOneWay)
    {
        if (value != null && !p.ReturnType.IsInstanceOfType(value))
        {
            if (!ValueConversion.TryConvert(value, p.ReturnType, out var converted))
                throw new ArgumentException($"Value of type {value.GetType()} is not valid for {p}");
            value = converted;
        }
        if (p.ValidateValue != null && !p.ValidateValue(this, value))
            throw new ArgumentException($"Value is an invalid value for {p.PropertyName}", nameof(value));
        if (p.CoerceValue != null) value = p.CoerceValue(this, value);
        var slot = GetSlot(p, true);
        if (fromStyle && slot.IsSet && !slot.FromStyle) return;
        if (clearOneWay && slot.Binding != null && slot.Binding.Mode is BindingMode.OneWay)
        {
            slot.Binding.Detach(); slot.Binding = null;
        }
        var old = GetValue(p);
        bool changed = !Equals(old, value);
        // Only the BindableProperty's own PropertyChanging callback runs here. MAUI's
        // BindableObject also raises its PropertyChanging event through OnPropertyChanging.
        if (changed) p.PropertyChanging?.Invoke(this, old, value);
        slot.Value = value; slot.IsSet = true; slot.FromStyle = fromStyle;
        if (!changed) return;
        if (!fromBinding) slot.Binding?.PushToSource();
        OnPropertyChanged(p.PropertyName);
        p.PropertyChanged?.Invoke(this, old, value);
        if (p == BindingContextProperty) ContextChanged();
    }

    public void SetBinding(BindableProperty targetProperty, BindingBase binding)
    {
        // MultiBinding and other BindingBase kinds throw in this stub, where MAUI accepts them.
        if (binding is not Binding b) throw new NotSupportedException("Only Binding is supported");
        RemoveBinding(targetProperty);
        var expr = new BindingExpression(this, targetProperty, b);
        GetSlot(targetProperty, true).Binding = expr;
        expr.Apply();
    }

    public void RemoveBinding(BindableProperty property)
    {
        var slot = GetSlot(property, false);
        if (slot?.Binding == null) return;
        slot.Binding.Detach(); slot.Binding = null;
    }

    // Re-reads every binding of this object (the BindingContext's own binding only when asked).
    internal void ApplyBindings(bool includeContext, bool relativeOnly)
    {
        foreach (var (p, s) in _slots.ToArray())
            if (s.Binding != null && (includeContext || p != BindingContextProperty) && (!relativeOnly || s.Binding.Binding.Source is RelativeBindingSource))
                s.Binding.Apply();
    }

    internal void SetInheritedBindingContext(object context)
    {
        if (ReferenceEquals(InheritedContext, context)) return;
        var old = BindingContext;
        InheritedContext = context;
        var slot = GetSlot(BindingContextProperty, false);
        if (slot?.Binding != null) { slot.Binding.Apply(); return; }
        if (slot?.IsSet == true || ReferenceEquals(old, context)) return;
        OnPropertyChanged(nameof(BindingContext));
        ContextChanged();
    }

    void ContextChanged()
    {
        ApplyBindings(false, false);
        OnBindingContextChanged();
    }

    protected virtual void OnBindingContextChanged() { }

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    // Style support: setters apply where no local value is set.
    internal void ApplyStyle(Style newStyle)
    {
        if (newStyle == null) return;
        foreach (var setter in newStyle.Setters)
        {
            var p = setter.Property;
            if (!p.DeclaringType.IsInstanceOfType(this))
            {
                p = FindProperty(GetType(), p.PropertyName);
                if (p == null) continue;
            }
            if (setter.Value == null || ValueConversion.TryConvert(setter.Value, p.ReturnType, out _))
                SetValueCore(p, setter.Value, false, true, false);
        }
    }

    internal static BindableProperty FindProperty(Type type, string name)
    {
        for (var t = type; t != null; t = t.BaseType)
            if (t.GetField(name + "Property", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.DeclaredOnly)?.GetValue(null) is BindableProperty bp)
                return bp;
        return null;
    }
}
