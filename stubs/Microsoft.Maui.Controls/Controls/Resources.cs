// Stand-in for .NET MAUI's ResourceDictionary, Style, Setter, DataTemplate and the XAML-facing attributes.
using System.Collections;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Controls
{
    public class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> _items = new();
        readonly List<ResourceDictionary> _merged = new();

        public ICollection<ResourceDictionary> MergedDictionaries => _merged;

        // Own entries first, then the merged dictionaries (the last merged wins, as in MAUI).
        public bool TryGetValue(string key, out object value)
        {
            if (_items.TryGetValue(key, out value)) return true;
            for (int i = _merged.Count - 1; i >= 0; i--)
                if (_merged[i].TryGetValue(key, out value)) return true;
            return false;
        }

        public object this[string key]
        {
            get => TryGetValue(key, out var v) ? v : throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            set => _items[key] = value;
        }

        public void Add(string key, object value) => _items.Add(key, value);
        public bool ContainsKey(string key) => TryGetValue(key, out _);
        public bool Remove(string key) => _items.Remove(key);
        public ICollection<string> Keys => _items.Keys;
        public ICollection<object> Values => _items.Values;
        public int Count => _items.Count;
        public bool IsReadOnly => false;
        public void Clear() => _items.Clear();
        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_items).Contains(item);
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int index) => ((ICollection<KeyValuePair<string, object>>)_items).CopyTo(array, index);
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_items).Remove(item);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [ContentProperty(nameof(Setters))]
    public sealed class Style
    {
        public Style(Type targetType) => TargetType = targetType;
        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();
    }

    [ContentProperty(nameof(Value))]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    public class DataTemplate
    {
        public DataTemplate(Func<object> loadTemplate) => LoadTemplate = loadTemplate;
        public DataTemplate(Type type) { Type = type; LoadTemplate = () => CreateFromServices(type); }

        public Func<object> LoadTemplate { get; }
        public Type Type { get; }

        public object CreateContent() => LoadTemplate?.Invoke();

        internal static object CreateFromServices(Type type)
        {
            var services = MauiApp.Current?.Services;
            return services != null ? ActivatorUtilities.GetServiceOrCreateInstance(services, type) : Activator.CreateInstance(type);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) => Name = name;
        public string Name { get; }
    }

    // When AssemblyName is set, the CLR namespace's types live in that assembly (Microsoft.Maui.Graphics).
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class XmlnsDefinitionAttribute : Attribute
    {
        public XmlnsDefinitionAttribute(string xmlNamespace, string clrNamespace) { XmlNamespace = xmlNamespace; ClrNamespace = clrNamespace; }
        public string XmlNamespace { get; }
        public string ClrNamespace { get; }
        public string AssemblyName { get; set; }
    }
}

namespace Microsoft.Maui.Controls.Xaml
{
    [Flags] public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) => XamlCompilationOptions = xamlCompilationOptions;
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }
}
