// Stand-in for MAUI's run-time XAML loader (LoadFromXaml): builds the element tree of a XAML text on its root object.
using System.Collections;
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls.Xaml;

public class XamlParseException : Exception
{
    public XamlParseException(string message, Exception innerException = null) : base(message, innerException) { }
}

public static class Extensions
{
    // path: the XAML file's path under the app's src/ (its embedded resource name), for ResourceDictionary Source.
    public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml, string path)
    {
        new XamlLoader(view, path).Load(xaml);
        return view;
    }
}

sealed class XamlLoader
{
    const string X = "http://schemas.microsoft.com/winfx/2009/xaml", Maui = "http://schemas.microsoft.com/dotnet/2021/maui";
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly string[] MauiNamespaces = ["Microsoft.Maui.Controls", "Microsoft.Maui.Controls.Shapes", "Microsoft.Maui", "Microsoft.Maui.Graphics"];
    [ThreadStatic] static List<object> ambient; // resource context of a ResourceDictionary Source being loaded

    sealed class Scope(Scope parent)
    {
        public readonly Dictionary<string, object> Names = [];
        public readonly Scope Parent = parent;
    }
    sealed class ForwardRef : Exception { }

    readonly object root;
    readonly string path;
    List<object> stack;
    Scope scope;
    readonly List<Action> fixups = [];
    bool finishing;

    public XamlLoader(object root, string path)
    {
        this.root = root; this.path = path;
        stack = ambient?.ToList() ?? [];
        scope = new Scope(null);
    }

    public void Load(string xaml)
    {
        XElement el;
        try { el = XDocument.Parse(xaml, LoadOptions.SetLineInfo).Root; }
        catch (XmlException e) { throw new XamlParseException($"{path ?? "XAML"}: {e.Message}", e); }
        Populate(root, el);
        Finish();
        if (root is Element r) foreach (var (n, o) in scope.Names) r.RegisterName(n, o);
    }

    void Finish()
    {
        finishing = true;
        foreach (var f in fixups.ToList()) f();
        fixups.Clear();
    }

    XamlParseException Error(XObject pos, string msg, Exception inner = null)
    {
        var li = (IXmlLineInfo)pos;
        return new XamlParseException($"{path ?? "XAML"}({li?.LineNumber},{li?.LinePosition}): {msg}", inner);
    }

    // ---- elements ----

    object Create(XElement c)
    {
        var t = ResolveType(c.Name.NamespaceName, c.Name.LocalName, c);
        object o;
        try
        {
            if (t == typeof(DataTemplate)) return Template(c);
            var cp = ContentProperty(t);
            if (!c.HasElements && !string.IsNullOrWhiteSpace(c.Value) && cp == null) return Convert(c.Value, t, c);
            if (t == typeof(Style))
                o = new Style(ResolveTypeName((string)c.Attribute("TargetType") ?? throw Error(c, "Style without TargetType"), c));
            else if (typeof(ResourceDictionary).IsAssignableFrom(t) && c.Attribute("Source") is { } src) o = LoadSource(src.Value, src);
            else o = Activator.CreateInstance(t);
        }
        catch (TargetInvocationException e) { throw Error(c, $"creating {t.Name}: {e.InnerException?.Message}", e.InnerException); }
        catch (Exception e) when (e is not XamlParseException) { throw Error(c, $"creating {t.Name}: {e.Message}", e); }
        Populate(o, c);
        return o;
    }

    void Populate(object obj, XElement el)
    {
        stack.Add(obj);
        try
        {
            if ((string)el.Attribute(XName.Get("Name", X)) is { } name)
            {
                if (scope.Names.ContainsKey(name)) throw Error(el, $"x:Name '{name}' used twice");
                scope.Names[name] = obj;
            }
            foreach (var a in el.Attributes().OrderBy(a => a.Name.LocalName == "Value"))
            {
                if (a.IsNamespaceDeclaration || a.Name.NamespaceName == X) continue;
                try { Apply(obj, el, a.Name, a.Value, a); }
                catch (Exception e) when (e is not XamlParseException) { throw Error(a, $"{a.Name.LocalName}=\"{a.Value}\": {e.Message}", e); }
            }
            var cp = ContentProperty(obj.GetType());
            foreach (var c in el.Elements())
            {
                int d = c.Name.LocalName.IndexOf('.');
                if (d > 0)
                {
                    foreach (var pc in c.Elements()) AssignChild(obj, c.Name.LocalName[(d + 1)..], Create(pc), Key(pc), pc);
                    continue;
                }
                var child = Create(c);
                if (obj is ResourceDictionary rd) AddResource(rd, Key(c), child, c);
                else if (cp != null) AssignChild(obj, cp, child, Key(c), c);
                else throw Error(c, $"{obj.GetType().Name} takes no child element <{c.Name.LocalName}>");
            }
        }
        finally { stack.RemoveAt(stack.Count - 1); }
    }

    static string Key(XElement c) => (string)c.Attribute(XName.Get("Key", X));

    static string ContentProperty(Type t) => t.GetCustomAttributes(true).OfType<ContentPropertyAttribute>().FirstOrDefault()?.Name;

    void AssignChild(object obj, string prop, object child, string key, XElement pos)
    {
        var (type, bp, p) = Member(obj, obj.GetType(), prop, pos);
        if (child == null || type.IsInstanceOfType(child)) { SetMember(obj, obj.GetType(), prop, child, pos); return; }
        var cur = bp != null && obj is BindableObject bo ? bo.GetValue(bp) : p?.GetValue(obj);
        if (cur is ResourceDictionary rd) AddResource(rd, key, child, pos);
        else if (cur is IList l) l.Add(child);
        else throw Error(pos, $"<{pos.Name.LocalName}> does not fit {obj.GetType().Name}.{prop}");
    }

    void AddResource(ResourceDictionary rd, string key, object value, XElement pos)
    {
        if (key == null && value is ResourceDictionary m) { rd.MergedDictionaries.Add(m); return; }
        key ??= (value as Style)?.TargetType.FullName ?? throw Error(pos, $"resource <{pos.Name.LocalName}> has no x:Key");
        rd.Add(key, value);
    }

    DataTemplate Template(XElement c)
    {
        var body = c.Elements().Where(e => !e.Name.LocalName.Contains('.')).ToList();
        if (body.Count != 1) throw Error(c, "a DataTemplate holds exactly one element");
        var snap = stack.ToList();
        var outer = scope;
        return new DataTemplate(() =>
        {
            var l = new XamlLoader(root, path) { stack = snap.ToList(), scope = new Scope(outer) };
            var o = l.Create(body[0]);
            l.Finish();
            if (o is Element e) foreach (var (n, v) in l.scope.Names) e.RegisterName(n, v);
            return o;
        });
    }

    // ---- members ----

    static BindableProperty FindBp(Type t, string name) =>
        t.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty;

    static PropertyInfo FindProp(Type t, string name)
    {
        for (; t != null; t = t.BaseType)
            if (t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly) is { } p) return p;
        return null;
    }

    (Type type, BindableProperty bp, PropertyInfo p) Member(object obj, Type owner, string name, XObject pos)
    {
        var bp = FindBp(owner, name);
        var p = owner.IsInstanceOfType(obj) ? FindProp(obj.GetType(), name) : null;
        var type = p?.PropertyType ?? bp?.ReturnType ?? throw Error(pos, $"'{name}' is not a property of {owner.Name}");
        return (type, bp, p);
    }

    void SetMember(object obj, Type owner, string name, object value, XObject pos)
    {
        var (type, bp, p) = Member(obj, owner, name, pos);
        if (value is BindingBase b && (type == typeof(object) || !type.IsAssignableFrom(typeof(BindingBase))))
        {
            if (bp == null || obj is not BindableObject bo) throw Error(pos, $"{owner.Name}.{name} is not bindable");
            bo.SetBinding(bp, b);
            return;
        }
        if (obj is Setter s && name == "Value" && s.Property != null) type = s.Property.ReturnType;
        value = Convert(value, type, pos);
        if (bp != null && obj is BindableObject bo2) bo2.SetValue(bp, value);
        else if (p?.CanWrite == true) p.SetValue(obj, value);
        else throw Error(pos, $"{owner.Name}.{name} cannot be set");
    }

    void Apply(object obj, XElement el, XName attr, string raw, XObject pos)
    {
        var owner = obj.GetType();
        var name = attr.LocalName;
        int d = name.LastIndexOf('.');
        if (d > 0)
        {
            var ns = attr.NamespaceName == "" ? el.GetDefaultNamespace().NamespaceName : attr.NamespaceName;
            owner = ResolveType(ns, name[..d], pos);
            name = name[(d + 1)..];
        }
        else if (attr.NamespaceName != "") throw Error(pos, $"unknown attribute {attr}");
        if (obj is Style && name == "TargetType" || obj is ResourceDictionary && name == "Source") return;
        if (d < 0 && owner.GetEvent(name) is { } ev) { Wire(obj, ev, raw, pos); return; }
        if (obj is Setter st && name == "Property") { st.Property = SetterProperty(raw, el, pos); return; }
        object value;
        try { value = Value(raw, el, pos); }
        catch (ForwardRef)
        {
            var snap = stack.ToList();
            fixups.Add(() => { var old = stack; stack = snap; try { Apply(obj, el, attr, raw, pos); } finally { stack = old; } });
            return;
        }
        SetMember(obj, owner, name, value, pos);
    }

    void Wire(object obj, EventInfo ev, string handler, XObject pos)
    {
        int n = ev.EventHandlerType.GetMethod("Invoke").GetParameters().Length;
        MethodInfo m = null;
        for (var t = root.GetType(); t != null && m == null; t = t.BaseType)
            m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .FirstOrDefault(x => x.Name == handler && x.GetParameters().Length == n);
        if (m == null) throw Error(pos, $"handler '{handler}' for {ev.Name} not found on {root.GetType().Name}");
        ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, root, m));
    }

    BindableProperty SetterProperty(string raw, XElement el, XObject pos)
    {
        var t = stack.OfType<Style>().LastOrDefault()?.TargetType;
        return (t == null ? null : FindBp(t, raw)) ?? throw Error(pos, $"Setter: no bindable property '{raw}' on {t?.Name ?? "(no Style TargetType)"}");
    }

    // ---- types ----

    static readonly ConcurrentDictionary<string, Type> typeCache = new();
    static readonly Dictionary<string, List<string>> xmlns = [];
    static readonly HashSet<Assembly> scanned = [], referencesLoaded = [];

    // Types are looked up in the loaded assemblies; on a miss the references of the app and of Controls are loaded first.
    Type FindType(string full)
    {
        if (typeCache.TryGetValue(full, out var t)) return t;
        for (int pass = 0; pass < 2 && t == null; pass++)
        {
            if (pass == 1) LoadReferences();
            t = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).Select(a => a.GetType(full)).FirstOrDefault(t => t != null);
        }
        return t == null ? null : typeCache[full] = t;
    }

    void LoadReferences()
    {
        foreach (var a in new[] { root.GetType().Assembly, typeof(Element).Assembly })
            lock (referencesLoaded)
                if (referencesLoaded.Add(a))
                    foreach (var r in a.GetReferencedAssemblies().Append(new AssemblyName("CommunityToolkit.Maui")))
                        try { Assembly.Load(r); } catch { }
    }

    List<string> ClrNamespaces(string uri)
    {
        lock (xmlns)
        {
            for (int pass = 0; pass < 2 && !xmlns.ContainsKey(uri); pass++)
            {
                if (pass == 1) LoadReferences();
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (a.IsDynamic || !scanned.Add(a)) continue;
                    foreach (var d in a.GetCustomAttributesData().Where(d => d.AttributeType.Name == "XmlnsDefinitionAttribute" && d.ConstructorArguments.Count >= 2))
                    {
                        var (u, ns) = ((string)d.ConstructorArguments[0].Value, (string)d.ConstructorArguments[1].Value);
                        if (!xmlns.TryGetValue(u, out var l)) xmlns[u] = l = [];
                        if (!l.Contains(ns)) l.Add(ns);
                    }
                }
            }
            var r = xmlns.GetValueOrDefault(uri) ?? [];
            return uri == Maui ? r.Union(MauiNamespaces).ToList() : r;
        }
    }

    Type ResolveType(string uri, string name, XObject pos)
    {
        Type t = null;
        // Of the x: language types, only x:Double resolves in this stub; MAUI's XAML also accepts
        // x:String, x:Int32, x:Boolean and the other x: primitives.
        if (uri == X)
            t = name == "Double" ? typeof(double) : null;
        else if (uri.StartsWith("clr-namespace:"))
        {
            var parts = uri[14..].Split(';', StringSplitOptions.TrimEntries);
            var full = parts[0] + "." + name;
            var asm = parts.FirstOrDefault(p => p.StartsWith("assembly="))?[9..];
            if (asm != null) try { t = Assembly.Load(asm).GetType(full); } catch { }
            t ??= root.GetType().Assembly.GetType(full) ?? FindType(full);
        }
        else
        {
            foreach (var ns in ClrNamespaces(uri))
                if ((t = FindType(ns + "." + name)) != null) break;
        }
        return t ?? throw Error(pos, $"type '{name}' not found in XAML namespace '{uri}'");
    }

    Type ResolveTypeName(string qname, XElement el)
    {
        qname = qname.Trim();
        int c = qname.IndexOf(':');
        var ns = c < 0 ? el.GetDefaultNamespace() : el.GetNamespaceOfPrefix(qname[..c]);
        if (ns == null) throw Error(el, $"unknown XAML prefix in '{qname}'");
        return ResolveType(ns.NamespaceName, qname[(c + 1)..], el);
    }

    // ---- markup extensions ----

    object Value(string raw, XElement el, XObject pos) =>
        raw.TrimStart().StartsWith('{') ? Markup(raw.Trim(), el, pos) : raw;

    object Markup(string s, XElement el, XObject pos)
    {
        if (!s.EndsWith('}')) throw Error(pos, $"unclosed markup extension '{s}'");
        var body = s[1..^1].Trim();
        int sp = body.IndexOfAny([' ', '\t', '\r', '\n']);
        var ext = sp < 0 ? body : body[..sp];
        var args = new List<string>();
        var named = new Dictionary<string, string>();
        if (sp >= 0)
            foreach (var part in Split(body[(sp + 1)..]))
            {
                int eq = TopLevelIndex(part, '=');
                if (eq < 0) args.Add(Unquote(part)); else named[part[..eq].Trim()] = Unquote(part[(eq + 1)..]);
            }
        object Arg(string key, int i = -1) =>
            named.TryGetValue(key, out var v) || (i >= 0 && i < args.Count && (v = args[i]) != null) ? Value(v, el, pos) : null;
        string Str(string key) => (string)Arg(key, 0) ?? throw Error(pos, $"{ext} needs a {key}");

        int c = ext.IndexOf(':');
        var uri = (c < 0 ? el.GetDefaultNamespace() : el.GetNamespaceOfPrefix(ext[..c]))?.NamespaceName;
        switch (c < 0 ? ext : ext[(c + 1)..])
        {
            case "Null" when uri == X: return null;
            case "Type" when uri == X: return ResolveTypeName(Str("TypeName"), el);
            case "Reference": return Reference(Str("Name"), pos);
            case "StaticResource": return Lookup(Str("Key"), pos);
            // The stub returns only the Light value, fixed at load time. MAUI's AppThemeBinding
            // follows the app's current theme and switches when the theme changes.
            case "AppThemeBinding": return Arg("Light");
            case "DataTemplate": return new DataTemplate(ResolveTypeName(Str("TypeName"), el));
            // Only AncestorType is read here, so a Mode such as Self or TemplatedParent has no
            // effect. With no Mode given, MAUI also picks FindAncestor for Element ancestor types
            // and FindAncestorBindingContext for others.
            case "RelativeSource":
                var at = (Type)Arg("AncestorType");
                var mode = typeof(Element).IsAssignableFrom(at) ? RelativeBindingSourceMode.FindAncestor : RelativeBindingSourceMode.FindAncestorBindingContext;
                return new RelativeBindingSource(mode, at);
            case "Binding":
                var b = new Binding(args.Count > 0 ? args[0] : ".");
                foreach (var (k, v) in named)
                    if (!k.StartsWith("x:")) SetMember(b, typeof(Binding), k, Value(v, el, pos), pos);
                return b;
        }
        // x:Static, DynamicResource, OnPlatform and OnIdiom all end in this error in the stub,
        // whereas MAUI's XAML supports them.
        throw Error(pos, $"unknown markup extension {{{ext}}}");
    }

    static IEnumerable<string> Split(string s)
    {
        int depth = 0, start = 0;
        bool q = false;
        for (int i = 0; i < s.Length; i++)
        {
            char ch = s[i];
            if (ch == '\'') q = !q;
            else if (!q && ch == '{') depth++;
            else if (!q && ch == '}') depth--;
            else if (!q && depth == 0 && ch == ',') { yield return s[start..i].Trim(); start = i + 1; }
        }
        if (s[start..].Trim() is { Length: > 0 } last) yield return last;
    }

    static int TopLevelIndex(string s, char c)
    {
        int depth = 0;
        for (int i = 0; i < s.Length; i++)
            if (s[i] == '{') depth++;
            else if (s[i] == '}') depth--;
            else if (s[i] == c && depth == 0) return i;
        return -1;
    }

    static string Unquote(string s) => (s = s.Trim()).Length >= 2 && s[0] == '\'' && s[^1] == '\'' ? s[1..^1] : s;

    object Reference(string name, XObject pos)
    {
        for (var sc = scope; sc != null; sc = sc.Parent)
            if (sc.Names.TryGetValue(name, out var o)) return o;
        if (root is Element r && r.FindByName(name) is { } found) return found;
        if (!finishing) throw new ForwardRef();
        throw Error(pos, $"x:Reference: no element named '{name}'");
    }

    object Lookup(string key, XObject pos)
    {
        for (int i = stack.Count - 1; i >= 0; i--)
            if (Find(ResourcesOf(stack[i]), key, out var v)) return v;
        for (var e = (stack.FirstOrDefault() as Element)?.Parent; e != null; e = e.Parent)
            if (Find(ResourcesOf(e), key, out var v)) return v;
        if (Find(Application.Current?.Resources, key, out var av)) return av;
        throw Error(pos, $"StaticResource '{key}' not found");
    }

    static ResourceDictionary ResourcesOf(object o) => o switch { ResourceDictionary r => r, VisualElement v => v.Resources, Application a => a.Resources, _ => null };

    // ResourceDictionary.TryGetValue searches its merged dictionaries too.
    static bool Find(ResourceDictionary rd, string key, out object v)
    {
        v = null;
        return rd != null && rd.TryGetValue(key, out v);
    }

    // ---- ResourceDictionary Source: another XAML file of the app, embedded under its path relative to src/ ----

    ResourceDictionary LoadSource(string src, XObject pos)
    {
        var want = src.StartsWith('/') ? Normalize(src) : Normalize((path == null ? "" : path[..(path.LastIndexOf('/') + 1)]) + src);
        var tail = Normalize(src).TrimStart('.', '/');
        var asms = new[] { root.GetType().Assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)).Distinct();
        var hits = asms.SelectMany(a => a.GetManifestResourceNames().Select(n => (a, n))).ToList();
        var found = hits.Where(h => h.n == want).Take(1).ToList();
        if (found.Count == 0) found = hits.Where(h => h.n == tail || h.n.EndsWith("/" + tail)).ToList();
        if (found.Count != 1) throw Error(pos, $"ResourceDictionary Source '{src}': {(found.Count == 0 ? "no" : "more than one")} embedded XAML matches");
        var (asm, name) = found[0];
        string text;
        using (var r = new StreamReader(asm.GetManifestResourceStream(name))) text = r.ReadToEnd();
        var prev = ambient;
        ambient = stack.ToList();
        try
        {
            var rd = new ResourceDictionary();
            new XamlLoader(rd, name).Load(text);
            return rd;
        }
        finally { ambient = prev; }
    }

    static string Normalize(string p)
    {
        var parts = new List<string>();
        foreach (var s in p.Replace('\\', '/').Split('/'))
            if (s == "..") { if (parts.Count > 0) parts.RemoveAt(parts.Count - 1); }
            else if (s != "." && s != "") parts.Add(s);
        return string.Join('/', parts);
    }

    // ---- value conversion (attribute text and binding-free values) ----

    object Convert(object v, Type t, XObject pos)
    {
        if (v == null || t.IsInstanceOfType(v)) return v;
        t = Nullable.GetUnderlyingType(t) ?? t;
        if (t.IsInstanceOfType(v)) return v;
        if (v is not string s) throw Error(pos, $"cannot use a {v.GetType().Name} as {t.Name}");
        s = s.Trim();
        try
        {
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(Color)) return typeof(Colors).GetField(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase)?.GetValue(null) ?? Color.Parse(s);
            // Only one or four numbers are accepted here. MAUI's Thickness converter also takes
            // two, for horizontal and vertical, so "10,5" fails in this stub but not in MAUI.
            if (t == typeof(Thickness))
                return Nums(s) switch { [var u] => new Thickness(u), [var l, var tp, var r, var b] => new Thickness(l, tp, r, b), _ => throw Bad() };
            if (t == typeof(CornerRadius))
                return Nums(s) switch { [var u] => new CornerRadius(u), [var a, var b, var c, var d] => new CornerRadius(a, b, c, d), _ => throw Bad() };
            if (t == typeof(GridLength)) return Length(s);
            if (t == typeof(RowDefinitionCollection))
            {
                var rows = new RowDefinitionCollection();
                foreach (var p in s.Split(',')) rows.Add(new RowDefinition(Length(p)));
                return rows;
            }
            if (t == typeof(ColumnDefinitionCollection))
            {
                var cols = new ColumnDefinitionCollection();
                foreach (var p in s.Split(',')) cols.Add(new ColumnDefinition(Length(p)));
                return cols;
            }
            if (typeof(IConvertible).IsAssignableFrom(t)) return System.Convert.ChangeType(s, t, Inv);
            if (t.GetProperty(s, BindingFlags.Public | BindingFlags.Static) is { } sp) return sp.GetValue(null);
            if (t.GetField(s, BindingFlags.Public | BindingFlags.Static) is { } sf) return sf.GetValue(null);
            if (Implicit(s, t) is { } i) return i;
        }
        catch (Exception e) when (e is not XamlParseException) { throw Error(pos, $"cannot convert '{s}' to {t.Name}: {e.Message}", e); }
        throw Bad();
        XamlParseException Bad() => Error(pos, $"cannot convert '{s}' to {t.Name}");
    }

    static object Implicit(object v, Type t) =>
        t.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(v.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static))
            .FirstOrDefault(m => m.Name == "op_Implicit" && t.IsAssignableFrom(m.ReturnType) && m.GetParameters()[0].ParameterType.IsInstanceOfType(v))
            ?.Invoke(null, [v]);

    static double[] Nums(string s) => s.Split(',', StringSplitOptions.TrimEntries).Select(n => double.Parse(n, Inv)).ToArray();

    static GridLength Length(string s)
    {
        s = s.Trim();
        if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
        if (s.EndsWith('*')) return new GridLength(s.Length == 1 ? 1 : double.Parse(s[..^1], Inv), GridUnitType.Star);
        return new GridLength(double.Parse(s, Inv));
    }
}
