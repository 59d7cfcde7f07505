// Stand-in for .NET MAUI's ResourceDictionary, Style, Setter, DataTemplate and the XAML-facing attributes.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Controls
{
    public class ResourceDictionary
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

        public void Add(string key, object value) => _items.Add(key, value);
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
        public DataTemplate(Type type) => LoadTemplate = () => CreateFromServices(type);

        public Func<object> LoadTemplate { get; }

        /// <summary>
        /// A null LoadTemplate gives null in this stub, while MAUI's CreateContent throws
        /// InvalidOperationException.
        /// </summary>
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

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class XmlnsDefinitionAttribute : Attribute
    {
        /// <summary>
        /// This stub drops both namespace arguments, unlike MAUI, whose attribute keeps them as
        /// XmlNamespace and ClrNamespace.
        /// </summary>
        public XmlnsDefinitionAttribute(string xmlNamespace, string clrNamespace) { }
    }
}

namespace Microsoft.Maui.Controls.Xaml
{
    [Flags] public enum XamlCompilationOptions { Compile = 2 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        /// <summary>
        /// This stub drops the option, while MAUI's attribute keeps it as XamlCompilationOptions.
        /// </summary>
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { }
    }
}
