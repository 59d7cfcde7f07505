// Stand-in for .NET MAUI's BindableProperty (property identity, default value, default binding mode, callbacks).
namespace Microsoft.Maui.Controls;

public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
public delegate object CoerceValueDelegate(BindableObject bindable, object value);
public delegate object CreateDefaultValueDelegate(BindableObject bindable);

public sealed class BindableProperty
{
    BindableProperty(string name, Type returnType, Type declaringType, object defaultValue, BindingMode mode,
        ValidateValueDelegate validate, BindingPropertyChangedDelegate changed, BindingPropertyChangingDelegate changing,
        CoerceValueDelegate coerce, CreateDefaultValueDelegate creator)
    {
        PropertyName = name ?? throw new ArgumentNullException(nameof(name));
        ReturnType = returnType; DeclaringType = declaringType;
        if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
            defaultValue = Activator.CreateInstance(returnType);
        // A default value whose type does not match returnType is stored as given here, while
        // MAUI's Create throws ArgumentException for it.
        DefaultValue = defaultValue;
        DefaultBindingMode = mode == BindingMode.Default ? BindingMode.OneWay : mode;
        ValidateValue = validate; PropertyChanged = changed; PropertyChanging = changing; CoerceValue = coerce; DefaultValueCreator = creator;
    }

    public string PropertyName { get; }
    public Type ReturnType { get; }
    public Type DeclaringType { get; }
    public object DefaultValue { get; }
    public BindingMode DefaultBindingMode { get; }
    internal ValidateValueDelegate ValidateValue { get; }
    internal BindingPropertyChangedDelegate PropertyChanged { get; }
    internal BindingPropertyChangingDelegate PropertyChanging { get; }
    internal CoerceValueDelegate CoerceValue { get; }
    internal CreateDefaultValueDelegate DefaultValueCreator { get; }

    public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
        BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
        BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
        CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        => new(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator);

    // The app also names the mode parameter "bindingMode:" (WorkDetailsInputs).
    public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue,
        BindingMode bindingMode)
        => new(propertyName, returnType, declaringType, defaultValue, bindingMode, null, null, null, null, null);

    public override string ToString() => $"{DeclaringType?.Name}.{PropertyName}";
}
