// Stand-in for .NET MAUI's Element, IVisualTreeElement and name scopes (the element tree; nothing is drawn).
using System.Collections.ObjectModel;

namespace Microsoft.Maui
{
    public interface IVisualTreeElement
    {
        IReadOnlyList<IVisualTreeElement> GetVisualChildren();
        IVisualTreeElement GetVisualParent();
    }

    public static class VisualTreeElementExtensions
    {
        // The element itself, then every descendant depth first.
        public static IReadOnlyCollection<IVisualTreeElement> GetVisualTreeDescendants(this IVisualTreeElement element)
        {
            var list = new List<IVisualTreeElement>();
            void Walk(IVisualTreeElement e) { list.Add(e); foreach (var c in e.GetVisualChildren()) Walk(c); }
            Walk(element);
            return list;
        }
    }
}

namespace Microsoft.Maui.Controls
{
    public class Element : BindableObject, IVisualTreeElement
    {
        Element _parent;
        Dictionary<string, object> _names;

        public Element Parent
        {
            get => _parent;
            set
            {
                if (ReferenceEquals(_parent, value)) return;
                _parent = value;
                if (value != null) SetInheritedBindingContext(value.BindingContext);
                ReapplyRelativeBindings(this);
            }
        }

        static void ReapplyRelativeBindings(Element e)
        {
            e.ApplyBindings(true, true);
            foreach (var c in e.LogicalChildren) ReapplyRelativeBindings(c);
        }

        // Children that inherit the BindingContext (views, cells, gesture recognizers, shell items).
        internal virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

        protected override void OnBindingContextChanged()
        {
            var ctx = BindingContext;
            foreach (var c in LogicalChildren.ToArray()) c.SetInheritedBindingContext(ctx);
            base.OnBindingContextChanged();
        }

        // Name scope: the XAML loader registers x:Name entries on the root of each XAML file.
        public void RegisterName(string name, object scopedElement) => (_names ??= new())[name] = scopedElement;

        public object FindByName(string name)
        {
            for (var e = this; e != null; e = e._parent)
                if (e._names != null) return e._names.TryGetValue(name, out var v) ? v : null;
            return null;
        }

        public virtual IReadOnlyList<IVisualTreeElement> GetVisualChildren() => LogicalChildren.Where(c => c is not GestureRecognizer).ToList();
        public IVisualTreeElement GetVisualParent() => Parent;
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => element.FindByName(name) is T t ? t : default;
    }

    // A collection whose items get the owner as Parent (layout children, shell items, gestures).
    internal sealed class ElementCollection<T> : ObservableCollection<T> where T : Element
    {
        readonly Element _owner;
        public ElementCollection(Element owner) => _owner = owner;
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); item.Parent = _owner; }
    }
}
