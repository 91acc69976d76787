// Stands in for Xamarin.Forms (headless): the XAML loader (builds the element tree from the embedded XAML at run time).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace Xamarin.Forms
{
    [ContentProperty("Value")]
    public class On
    {
        public IList<string> Platform { get; set; } = new List<string>();
        public object Value { get; set; }
    }

    [ContentProperty("Platforms")]
    public class OnPlatform<T>
    {
        public IList<On> Platforms { get; } = new List<On>();
        public T Default { get; set; }
        internal bool HasDefault;
        public T iOS { get; set; }
        public T Android { get; set; }
        public static implicit operator T(OnPlatform<T> onPlatform)
        {
            foreach (var on in onPlatform.Platforms)
                if (on.Platform.Contains(Device.RuntimePlatform)) return (T)BindableObject.ConvertTo(on.Value, typeof(T), "Value");
            return onPlatform.Default;
        }
    }
}

namespace Xamarin.Forms.Xaml
{
    [Flags] public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute([System.Runtime.CompilerServices.CallerFilePath] string filePath = "") { FilePath = filePath; }
        public string FilePath { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class XamlResourceIdAttribute : Attribute
    {
        public XamlResourceIdAttribute(string resourceId, string path, Type type) { ResourceId = resourceId; Path = path; Type = type; }
        public string ResourceId { get; } public string Path { get; } public Type Type { get; }
    }

    /// <summary>
    /// Line information reaches only the message text, as the " (line N)" suffix the loader
    /// appends. The Xamarin.Forms exception also takes an IXmlLineInfo and exposes it as XmlInfo.
    /// </summary>
    public class XamlParseException : Exception
    {
        public XamlParseException(string message, Exception inner = null) : base(message, inner) { }
    }

    public interface IMarkupExtension { object ProvideValue(IServiceProvider serviceProvider); }
    public interface IMarkupExtension<out T> : IMarkupExtension { new T ProvideValue(IServiceProvider serviceProvider); }

    public static class Extensions
    {
        static readonly Dictionary<Type, string> sources = new Dictionary<Type, string>();

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            new XamlLoader(view, callingType).Load(FindXaml(callingType));
            return view;
        }

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
        {
            new XamlLoader(view, view.GetType()).Load(xaml);
            return view;
        }

        /// <summary>
        /// Reads every embedded .xaml resource of the calling type's assembly and matches each root
        /// x:Class against a type in that assembly. Xamarin.Forms finds the resource through the
        /// assembly's XamlResourceId attributes instead. A resource that is not well-formed XML is
        /// skipped. When two resources name the same class, the first one read wins. Every match is
        /// cached in sources on the first search, so later loads do not read the resources again.
        /// </summary>
        static string FindXaml(Type callingType)
        {
            lock (sources)
            {
                if (sources.TryGetValue(callingType, out var cached)) return cached;
                var asm = callingType.Assembly;
                foreach (var name in asm.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
                {
                    string text;
                    using (var s = asm.GetManifestResourceStream(name)) using (var r = new StreamReader(s)) text = r.ReadToEnd();
                    string cls = null;
                    try
                    {
                        using (var xr = XmlReader.Create(new StringReader(text)))
                        {
                            xr.MoveToContent();
                            cls = xr.GetAttribute("Class", XamlLoader.X2009) ?? xr.GetAttribute("Class", XamlLoader.X2006);
                        }
                    }
                    catch (XmlException) { continue; }
                    if (cls == null) continue;
                    var type = asm.GetType(cls);
                    if (type != null && !sources.ContainsKey(type)) sources[type] = text;
                }
                if (sources.TryGetValue(callingType, out cached)) return cached;
                throw new XamlParseException("No embedded XAML resource with x:Class=\"" + callingType.FullName + "\" in " + asm.GetName().Name);
            }
        }
    }

    sealed class XamlLoader
    {
        public const string X2009 = "http://schemas.microsoft.com/winfx/2009/xaml", X2006 = "http://schemas.microsoft.com/winfx/2006/xaml";
        const string Forms = "http://xamarin.com/schemas/2014/forms";
        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        readonly object root;
        readonly Type callingType;
        readonly List<object> ancestors;
        INameScope scope;
        readonly List<Action> deferred = new List<Action>();
        HashSet<string> ignorable = new HashSet<string>();

        public XamlLoader(object root, Type callingType, List<object> ancestors = null, INameScope scope = null)
        {
            this.root = root; this.callingType = callingType; this.ancestors = ancestors ?? new List<object>(); this.scope = scope;
        }

        public void Load(string xaml)
        {
            try { LoadCore(xaml); }
            catch (XamlParseException e) { throw new XamlParseException(callingType.FullName + ".xaml: " + e.Message, e.InnerException ?? e); }
        }

        void LoadCore(string xaml)
        {
            var doc = XDocument.Parse(xaml, LoadOptions.SetLineInfo);
            var el = doc.Root;
            ReadIgnorable(el);
            if (scope == null) { scope = new NameScope(); if (root is BindableObject b) NameScope.SetNameScope(b, scope); }
            var rootType = ResolveType(el.Name, el);
            if (!rootType.IsInstanceOfType(root))
                throw new XamlParseException("XAML root <" + el.Name.LocalName + "> does not match " + root.GetType().FullName);
            Populate(root, el);
            RunDeferred();
        }

        void RunDeferred()
        {
            var pending = deferred.ToList();
            deferred.Clear();
            foreach (var a in pending) a();
            if (deferred.Count > 0) { deferred.Clear(); throw new XamlParseException(lastMissing); }
        }

        object FindName(string name)
        {
            var found = scope.FindByName(name);
            if (found != null) return found;
            foreach (var s in outerScopes) { found = s.FindByName(name); if (found != null) return found; }
            return null;
        }
        List<INameScope> outerScopes = new List<INameScope>();
        string lastMissing;

        void ReadIgnorable(XElement el)
        {
            var ig = el.Attributes().FirstOrDefault(a => a.Name.LocalName == "Ignorable" && a.Name.NamespaceName.Contains("markup-compatibility"));
            if (ig == null) return;
            foreach (var prefix in ig.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var ns = el.GetNamespaceOfPrefix(prefix);
                if (ns != null) ignorable.Add(ns.NamespaceName);
            }
        }

        bool IsIgnored(XNamespace ns) => ns.NamespaceName.Contains("markup-compatibility") || ignorable.Contains(ns.NamespaceName) || ns.NamespaceName == "http://xamarin.com/schemas/2014/forms/design";

        static string Where(XObject o) => o is IXmlLineInfo li && li.HasLineInfo() ? " (line " + li.LineNumber + ")" : "";

        // ---------------- types
        Type ResolveType(XName name, XObject where) => ResolveType(name.NamespaceName, name.LocalName, where);

        Type ResolveType(string ns, string localName, XObject where, bool throwIfMissing = true)
        {
            var t = TryResolveType(ns, localName);
            if (t == null && throwIfMissing) throw new XamlParseException("Type " + localName + " not found in xmlns " + ns + Where(where));
            return t;
        }

        static Type TryResolveType(string ns, string localName)
        {
            var key = ns + "|" + localName;
            lock (typeCache) if (typeCache.TryGetValue(key, out var cached)) return cached;
            Type found = null;
            if (ns == X2009 || ns == X2006)
            {
                // The x namespace maps only these primitive names to types. Elements such as
                // x:Array, or x:Static and x:Type in element form, which Xamarin.Forms accepts,
                // therefore fail with a type-not-found error here. x:Null is the only other
                // exception, handled in Build.
                switch (localName)
                {
                    case "String": found = typeof(string); break;
                    case "Int32": found = typeof(int); break;
                    case "Int64": found = typeof(long); break;
                    case "Int16": found = typeof(short); break;
                    case "Double": found = typeof(double); break;
                    case "Single": found = typeof(float); break;
                    case "Decimal": found = typeof(decimal); break;
                    case "Boolean": found = typeof(bool); break;
                    case "Char": found = typeof(char); break;
                    case "Byte": found = typeof(byte); break;
                    case "TimeSpan": found = typeof(TimeSpan); break;
                    case "DateTime": found = typeof(DateTime); break;
                    case "Object": found = typeof(object); break;
                    case "Uri": found = typeof(Uri); break;
                }
            }
            else
            {
                // Only the Forms URI, the empty namespace and clr-namespace:/using: values map to
                // CLR namespaces. For clr-namespace, the ;assembly= part is dropped and every
                // loaded non-dynamic assembly is searched. Any other xmlns URI resolves to no
                // type. Xamarin.Forms, by contrast, loads the named assembly and also maps URIs
                // declared through XmlnsDefinition attributes.
                var namespaces = new List<string>();
                if (ns == Forms || ns == "") namespaces.AddRange(new[] { "Xamarin.Forms", "Xamarin.Forms.Xaml" });
                else if (ns.StartsWith("clr-namespace:") || ns.StartsWith("using:"))
                    namespaces.Add(ns.Substring(ns.IndexOf(':') + 1).Split(';')[0].Trim());
                var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToList();
                foreach (var n in namespaces)
                {
                    foreach (var candidate in new[] { localName, localName + "Extension" })
                    {
                        foreach (var a in assemblies)
                        {
                            found = a.GetType(n + "." + candidate);
                            if (found == null && !localName.Contains("`")) found = a.GetType(n + "." + candidate + "`1");
                            if (found != null) break;
                        }
                        if (found != null) break;
                    }
                    if (found != null) break;
                }
            }
            lock (typeCache) typeCache[key] = found;
            return found;
        }

        Type ResolveTypeName(string qualified, XElement context)
        {
            qualified = qualified.Trim();
            string prefix = "", local = qualified;
            int colon = qualified.IndexOf(':');
            if (colon > 0) { prefix = qualified.Substring(0, colon); local = qualified.Substring(colon + 1); }
            var ns = prefix == "" ? context.GetDefaultNamespace() : context.GetNamespaceOfPrefix(prefix);
            if (ns == null) throw new XamlParseException("Undeclared xmlns prefix " + prefix + Where(context));
            return ResolveType(ns.NamespaceName, local, context);
        }

        // ---------------- elements
        object Build(XElement el, out string key)
        {
            key = (string)el.Attribute(XName.Get("Key", X2009)) ?? (string)el.Attribute(XName.Get("Key", X2006));
            var ns = el.Name.NamespaceName;
            if ((ns == X2009 || ns == X2006) && el.Name.LocalName == "Null") return null;
            var type = ResolveType(el.Name, el);
            var targs = (string)el.Attribute(XName.Get("TypeArguments", X2009));
            if (type.IsGenericTypeDefinition)
            {
                if (targs == null) throw new XamlParseException("<" + el.Name.LocalName + "> needs x:TypeArguments" + Where(el));
                type = type.MakeGenericType(targs.Split(',').Select(a => ResolveTypeName(a, el)).ToArray());
            }

            if (type == typeof(DataTemplate)) return MakeTemplate(el);

            object instance = Create(type, el, out bool fromText);
            if (fromText) RegisterName(el, instance); else Populate(instance, el);

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(OnPlatform<>)) instance = ResolveOnPlatform(instance, type.GetGenericArguments()[0]);
            if (instance is Style style && key == null) key = style.TargetType.FullName;
            return instance;
        }

        static bool IsConvertible(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || t == typeof(Keyboard) || typeof(ImageSource).IsAssignableFrom(t) || t == typeof(Uri) || t == typeof(decimal);

        object ResolveOnPlatform(object onPlatform, Type valueType)
        {
            foreach (On on in (IList<On>)onPlatform.GetType().GetProperty("Platforms").GetValue(onPlatform))
                if (on.Platform.Contains(Device.RuntimePlatform)) return Conv(on.Value, valueType, "Value", null);
            var t = onPlatform.GetType();
            var specific = t.GetProperty(Device.RuntimePlatform == Device.iOS ? "iOS" : "Android");
            if (explicitPlatforms.TryGetValue(onPlatform, out var set))
            {
                if (set.Contains(specific.Name)) return specific.GetValue(onPlatform);
                if (set.Contains("Default")) return t.GetProperty("Default").GetValue(onPlatform);
            }
            return BindableProperty.UnsetValue;
        }
        readonly Dictionary<object, HashSet<string>> explicitPlatforms = new Dictionary<object, HashSet<string>>();

        object Create(Type type, XElement el, out bool fromText)
        {
            fromText = false;
            var argsEl = el.Element(XName.Get("Arguments", X2009));
            var factory = (string)el.Attribute(XName.Get("FactoryMethod", X2009));
            object[] args = argsEl?.Elements().Select(a => Build(a, out _)).ToArray() ?? new object[0];
            if (factory != null)
            {
                var m = type.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(x => x.Name == factory && x.GetParameters().Length == args.Length)
                    ?? throw new XamlParseException("No factory method " + type.Name + "." + factory + Where(el));
                return m.Invoke(null, m.GetParameters().Select((p, i) => Conv(args[i], p.ParameterType, p.Name, el)).ToArray());
            }
            if (args.Length > 0)
            {
                foreach (var c in type.GetConstructors().Where(c => c.GetParameters().Length == args.Length))
                {
                    try { return c.Invoke(c.GetParameters().Select((p, i) => Conv(args[i], p.ParameterType, p.Name, el)).ToArray()); }
                    catch (InvalidCastException) { }
                }
                throw new XamlParseException("No constructor of " + type.Name + " takes x:Arguments" + Where(el));
            }
            if (type == typeof(Style))
            {
                var tt = (string)el.Attribute("TargetType") ?? throw new XamlParseException("Style needs TargetType" + Where(el));
                return new Style(ResolveTypeName(tt, el));
            }
            var text = el.Nodes().OfType<XText>().Select(t => t.Value).FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));
            if (!el.HasElements && text != null && IsConvertible(type)) { fromText = true; return Conv(text.Trim(), type, type.Name, el); }
            if (type == typeof(string)) { fromText = true; return text ?? ""; }
            if (type.IsValueType && type.GetConstructor(Type.EmptyTypes) == null) return Activator.CreateInstance(type);
            try { return Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { throw new XamlParseException("Type " + type.Name + " has no parameterless constructor" + Where(el)); }
            catch (TargetInvocationException e) when (e.InnerException != null) { throw new XamlParseException("Creating " + type.Name + " failed: " + e.InnerException.Message + Where(el), e.InnerException); }
        }

        DataTemplate MakeTemplate(XElement el)
        {
            var content = el.Elements().FirstOrDefault(e => !e.Name.LocalName.Contains("."));
            var snapshot = ancestors.ToList();
            var outer = new List<INameScope> { scope }.Concat(outerScopes).ToList();
            var template = new DataTemplate();
            if (content != null)
                template.LoadTemplate = () =>
                {
                    var templateScope = new NameScope();
                    var loader = new XamlLoader(root, callingType, snapshot.ToList(), templateScope) { ignorable = ignorable, outerScopes = outer };
                    var result = loader.Build(content, out _);
                    if (result is BindableObject b) NameScope.SetNameScope(b, templateScope);
                    loader.RunDeferred();
                    return result;
                };
            return template;
        }

        void RegisterName(XElement el, object instance)
        {
            var name = (string)el.Attribute(XName.Get("Name", X2009)) ?? (string)el.Attribute(XName.Get("Name", X2006));
            if (name == null) return;
            scope.RegisterName(name, instance);
            if (instance is Element e && e.StyleId == null) e.StyleId = name;
        }

        void Populate(object instance, XElement el)
        {
            RegisterName(el, instance);
            ancestors.Add(instance);
            try
            {
                var attrs = el.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList();
                if (instance is Setter) attrs = attrs.OrderBy(a => a.Name.LocalName == "Property" ? 0 : 1).ToList();
                foreach (var a in attrs)
                {
                    var ans = a.Name.Namespace;
                    if (ans == X2009 || ans == X2006 || IsIgnored(ans)) continue;
                    if (instance is Style && a.Name.LocalName == "TargetType") continue;
                    SetAttribute(instance, el, a);
                }
                var content = new List<(object value, string key, XElement from)>();
                foreach (var node in el.Nodes())
                {
                    if (node is XElement child)
                    {
                        var cns = child.Name.Namespace;
                        if ((cns == X2009 || cns == X2006) && child.Name.LocalName == "Arguments") continue;
                        if (IsIgnored(cns)) continue;
                        if (child.Name.LocalName.Contains(".")) SetPropertyElement(instance, el, child);
                        else { var v = Build(child, out var k); content.Add((v, k, child)); }
                    }
                    else if (node is XText text && !string.IsNullOrWhiteSpace(text.Value) && !(node is XComment))
                        content.Add((text.Value.Trim(), null, el));
                }
                if (content.Count > 0) SetContent(instance, el, content);
            }
            finally { ancestors.RemoveAt(ancestors.Count - 1); }
        }

        void SetContent(object instance, XElement el, List<(object value, string key, XElement from)> content)
        {
            var type = instance.GetType();
            var cp = type.GetCustomAttributes(typeof(ContentPropertyAttribute), true).Cast<ContentPropertyAttribute>().FirstOrDefault();
            if (cp == null)
            {
                if (AddToCollection(instance, content, el)) return;
                throw new XamlParseException("<" + el.Name.LocalName + "> has no content property for its children" + Where(el));
            }
            AssignMember(instance, el, cp.Name, content);
        }

        void SetPropertyElement(object instance, XElement el, XElement propEl)
        {
            var parts = propEl.Name.LocalName.Split('.');
            var ownerType = ResolveType(propEl.Name.NamespaceName, parts[0], propEl);
            var name = parts[1];
            var values = new List<(object value, string key, XElement from)>();
            ancestors.Add(new PropertyMarker());
            try
            {
                foreach (var node in propEl.Nodes())
                {
                    if (node is XElement c) { if (!IsIgnored(c.Name.Namespace)) { var v = Build(c, out var k); values.Add((v, k, c)); } }
                    else if (node is XText t && !(node is XComment) && !string.IsNullOrWhiteSpace(t.Value)) values.Add((t.Value.Trim(), null, propEl));
                }
            }
            finally { ancestors.RemoveAt(ancestors.Count - 1); }
            if (name == "Resources" && ownerType.IsInstanceOfType(instance))
            {
                var dict = (ResourceDictionary)TypeConversion.Property(instance.GetType(), "Resources").GetValue(instance);
                foreach (var (value, key, from) in values)
                {
                    if (value is ResourceDictionary rd) { foreach (var kv in rd) dict[kv.Key] = kv.Value; foreach (var m in rd.MergedDictionaries) dict.MergedDictionaries.Add(m); }
                    else dict[key ?? throw new XamlParseException("Resource without x:Key" + Where(from))] = value;
                }
                return;
            }
            if (!ownerType.IsInstanceOfType(instance))
            {
                var bp = FindBindableProperty(ownerType, name) ?? throw new XamlParseException("No attached property " + ownerType.Name + "." + name + Where(propEl));
                SetValueOn(instance, bp, null, values.Single().value, propEl, name);
                return;
            }
            AssignMember(instance, propEl, name, values);
        }

        void AssignMember(object instance, XElement el, string name, List<(object value, string key, XElement from)> values)
        {
            var type = instance.GetType();
            var bp = instance is BindableObject ? FindBindableProperty(type, name) : null;
            var pi = TypeConversion.Property(type, name);
            if (bp == null && pi == null) throw new XamlParseException("No property \"" + name + "\" on " + type.Name + Where(el));
            var propType = bp?.ReturnType ?? pi.PropertyType;
            if (values.Count == 1 && (pi == null || pi.CanWrite || bp != null))
            {
                var v = values[0].value;
                bool fits = v == null || v is string || propType.IsInstanceOfType(v) || v == BindableProperty.UnsetValue || HasImplicit(v.GetType(), propType) || propType.IsValueType;
                var current = pi?.GetValue(instance);
                if (fits && !(current != null && !(current is string) && IsCollection(current) && !propType.IsInstanceOfType(v)))
                { SetValueOn(instance, bp, pi, v, values[0].from, name); return; }
            }
            var collection = pi?.GetValue(instance) ?? (bp != null ? ((BindableObject)instance).GetValue(bp) : null);
            if (collection == null || !AddToCollection(collection, values, el))
                throw new XamlParseException("Cannot put " + values.Count + " value(s) into " + type.Name + "." + name + Where(el));
        }

        static bool IsCollection(object o) => o is IList || o is IDictionary<string, object> || o.GetType().GetMethods().Any(m => m.Name == "Add" && m.GetParameters().Length == 1) && o is IEnumerable;

        static bool HasImplicit(Type from, Type to) =>
            to.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(from.GetMethods(BindingFlags.Public | BindingFlags.Static))
              .Any(m => m.Name == "op_Implicit" && m.ReturnType == to && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));

        bool AddToCollection(object collection, List<(object value, string key, XElement from)> values, XElement el)
        {
            if (collection is ResourceDictionary rd)
            {
                foreach (var (value, key, from) in values)
                {
                    if (value is ResourceDictionary merged && key == null) rd.MergedDictionaries.Add(merged);
                    else rd[key ?? throw new XamlParseException("Resource without x:Key" + Where(from))] = value;
                }
                return true;
            }
            var add = collection.GetType().GetMethods().Where(m => m.Name == "Add" && m.GetParameters().Length == 1).ToList();
            if (add.Count == 0 && collection is IList list0) { foreach (var v in values) list0.Add(v.value); return true; }
            if (add.Count == 0) return false;
            foreach (var (value, key, from) in values)
            {
                if (value == BindableProperty.UnsetValue) continue;
                var m = add.FirstOrDefault(x => value == null || x.GetParameters()[0].ParameterType.IsInstanceOfType(value)) ?? add[0];
                m.Invoke(collection, new[] { Conv(value, m.GetParameters()[0].ParameterType, "item", from) });
            }
            return true;
        }

        // ---------------- attributes
        void SetAttribute(object instance, XElement el, XAttribute a)
        {
            var local = a.Name.LocalName;
            var value = a.Value;
            var type = instance.GetType();
            try
            {
                if (local.Contains("."))
                {
                    var parts = local.Split('.');
                    var ns = a.Name.Namespace == XNamespace.None ? el.GetDefaultNamespace() : a.Name.Namespace;
                    var owner = ResolveType(ns.NamespaceName, parts[0], a);
                    var bp = FindBindableProperty(owner, parts[1]) ?? throw new XamlParseException("No attached property " + owner.Name + "." + parts[1]);
                    SetValueOn(instance, bp, null, Evaluate(value, el, bp.ReturnType), a, local);
                    return;
                }
                var ev = type.GetEvent(local, BindingFlags.Public | BindingFlags.Instance);
                if (ev != null) { HookEvent(instance, ev, value, a); return; }
                if (instance is Setter setter && local == "Property")
                {
                    var style = ancestors.OfType<Style>().LastOrDefault() ?? throw new XamlParseException("Setter outside a Style");
                    setter.Property = FindBindableProperty(style.TargetType, value) ?? throw new XamlParseException("No property " + value + " on " + style.TargetType.Name);
                    return;
                }
                var bpm = instance is BindableObject ? FindBindableProperty(type, local) : null;
                var pi = TypeConversion.Property(type, local);
                if (bpm == null && pi == null) throw new XamlParseException("No property, bindable property, or event found for '" + local + "'");
                if (IsOnPlatform(type))
                {
                    if (!explicitPlatforms.TryGetValue(instance, out var set)) explicitPlatforms[instance] = set = new HashSet<string>();
                    set.Add(local);
                }
                if (instance is On on && local == "Platform") { on.Platform = value.Split(',').Select(s => s.Trim()).ToList(); return; }
                if (local == "TargetType" && pi != null && pi.PropertyType == typeof(Type)) { pi.SetValue(instance, ResolveTypeName(value, el)); return; }
                var targetType = bpm?.ReturnType ?? pi.PropertyType;
                if (instance is Setter s2 && local == "Value" && s2.Property != null) targetType = s2.Property.ReturnType;
                var v = Evaluate(value, el, targetType);
                SetValueOn(instance, bpm, pi, v, a, local);
            }
            catch (DeferException d)
            {
                deferred.Add(() => SetAttribute(instance, el, a));
                lastMissing = d.Message + Where(a);
            }
            catch (XamlParseException e) when (!e.Message.StartsWith("<"))
            {
                throw new XamlParseException("<" + el.Name.LocalName + "> attribute " + local + "=\"" + value + "\": " + e.Message + (e.Message.Contains("(line ") ? "" : Where(a)), e);
            }
            catch (Exception e) when (!(e is XamlParseException) && !(e is DeferException))
            {
                throw new XamlParseException("<" + el.Name.LocalName + "> attribute " + local + "=\"" + value + "\": " + e.Message + Where(a), e);
            }
        }

        static bool IsOnPlatform(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(OnPlatform<>);

        void HookEvent(object instance, EventInfo ev, string methodName, XObject where)
        {
            var handlerType = ev.EventHandlerType;
            for (var t = root.GetType(); t != null; t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(m => m.Name == methodName))
                {
                    var d = m.IsStatic ? Delegate.CreateDelegate(handlerType, m, false) : Delegate.CreateDelegate(handlerType, root, m, false);
                    if (d != null) { ev.AddEventHandler(instance, d); return; }
                }
            }
            throw new XamlParseException("No method " + methodName + " with a signature compatible with " + ev.Name + " (" + handlerType.Name + ") on " + root.GetType().FullName + Where(where));
        }

        void SetValueOn(object instance, BindableProperty bp, PropertyInfo pi, object value, XObject where, string name)
        {
            if (value == BindableProperty.UnsetValue) return;
            if (value is BindingBase binding && (bp != null || !(pi != null && typeof(BindingBase).IsAssignableFrom(pi.PropertyType))))
            {
                if (instance is Setter s) { s.Value = binding; return; }
                if (bp == null || !(instance is BindableObject bo)) throw new XamlParseException("Cannot bind " + name + ": not a bindable property" + Where(where));
                bo.SetBinding(bp, binding);
                return;
            }
            if (value is DynamicResourceValue dyn)
            {
                if (instance is Setter s) { s.Value = dyn; return; }
                if (bp == null || !(instance is Element e)) throw new XamlParseException("Cannot use DynamicResource on " + name + ": not a bindable property of an Element" + Where(where));
                e.SetDynamicResource(bp, dyn.Key);
                return;
            }
            if (bp != null && instance is BindableObject b)
            {
                if (bp.IsReadOnly) throw new XamlParseException("Property " + name + " is read-only" + Where(where));
                b.SetValue(bp, Conv(value, bp.ReturnType, name, where));
                return;
            }
            if (pi == null || !pi.CanWrite) throw new XamlParseException("Property " + name + " is read-only" + Where(where));
            pi.SetValue(instance, Conv(value, pi.PropertyType, name, where));
        }

        static object Conv(object value, Type type, string name, XObject where)
        {
            try { return BindableObject.ConvertTo(value, type, name); }
            catch (Exception e) when (!(e is XamlParseException)) { throw new XamlParseException("Cannot convert \"" + value + "\" to " + type.Name + " for " + name + ": " + e.Message + Where(where), e); }
        }

        internal static BindableProperty FindBindableProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (f != null && f.FieldType == typeof(BindableProperty)) return (BindableProperty)f.GetValue(null);
            }
            return null;
        }

        // ---------------- markup extensions
        sealed class DeferException : Exception { public DeferException(string name) : base("Can not find the object referenced by `" + name + "`") { } }
        sealed class PropertyMarker { }

        object Evaluate(string value, XElement el, Type targetType)
        {
            if (value.StartsWith("{}")) return value.Substring(2);
            if (!value.StartsWith("{")) return value;
            return Markup(value.Trim(), el, targetType);
        }

        object Markup(string text, XElement el, Type targetType)
        {
            if (!text.EndsWith("}")) throw new XamlParseException("Unterminated markup extension " + text);
            var body = text.Substring(1, text.Length - 2).Trim();
            int sp = 0;
            while (sp < body.Length && !char.IsWhiteSpace(body[sp]) && body[sp] != ',') sp++;
            var name = body.Substring(0, sp);
            var args = SplitArgs(body.Substring(sp).Trim());
            var positional = args.Where(a => a.name == null).Select(a => a.value).ToList();
            var named = args.Where(a => a.name != null).ToDictionary(a => a.name, a => a.value);
            object Val(string s, Type t) => s.StartsWith("{") && !s.StartsWith("{}") ? Markup(s, el, t) : s.StartsWith("{}") ? s.Substring(2) : s;

            switch (name)
            {
                case "Binding":
                {
                    var b = new Binding(positional.FirstOrDefault() ?? ".");
                    foreach (var kv in named)
                    {
                        switch (kv.Key)
                        {
                            case "Path": b.Path = kv.Value; break;
                            case "Mode": b.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), kv.Value); break;
                            case "StringFormat": b.StringFormat = (string)Val(kv.Value, typeof(string)); break;
                            case "Converter": b.Converter = (IValueConverter)Val(kv.Value, typeof(IValueConverter)); break;
                            case "ConverterParameter": b.ConverterParameter = Val(kv.Value, typeof(object)); break;
                            case "Source": b.Source = Val(kv.Value, typeof(object)); break;
                            case "FallbackValue": b.FallbackValue = Val(kv.Value, typeof(object)); break;
                            case "TargetNullValue": b.TargetNullValue = Val(kv.Value, typeof(object)); break;
                            // Accepted and then dropped, while Xamarin.Forms' Binding keeps it in
                            // its UpdateSourceEventName property.
                            case "UpdateSourceEventName": break;
                            default: throw new XamlParseException("Unknown Binding parameter " + kv.Key);
                        }
                    }
                    return b;
                }
                // Becomes an ordinary Binding against the BindingContext. Xamarin.Forms builds a
                // TemplateBinding whose source is the templated parent of a ControlTemplate.
                case "TemplateBinding": return new Binding(positional.FirstOrDefault() ?? ".");
                case "DynamicResource": return new DynamicResourceValue { Key = positional.FirstOrDefault() ?? named["Key"] };
                case "StaticResource": return FindStatic(positional.FirstOrDefault() ?? named["Key"]);
                case "x:Static":
                {
                    var member = positional.FirstOrDefault() ?? named["Member"];
                    int dot = member.LastIndexOf('.');
                    var t = ResolveTypeName(member.Substring(0, dot), el);
                    var mname = member.Substring(dot + 1);
                    var f = t.GetField(mname, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                    if (f != null) return f.GetValue(null);
                    var p = t.GetProperty(mname, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                    if (p != null) return p.GetValue(null);
                    throw new XamlParseException("x:Static: no static member " + member);
                }
                case "x:Reference":
                {
                    var n = positional.FirstOrDefault() ?? named["Name"];
                    var found = FindName(n);
                    if (found == null) throw new DeferException(n);
                    return found;
                }
                case "x:Type": return ResolveTypeName(positional.FirstOrDefault() ?? named["TypeName"], el);
                case "x:Null": return null;
                // Only platform-named arguments and Default are read. Converter and
                // ConverterParameter, which Xamarin.Forms' OnPlatformExtension applies to the
                // chosen value, have no effect here.
                case "OnPlatform":
                {
                    string pick = named.TryGetValue(Device.RuntimePlatform, out var v) ? v : named.TryGetValue("Default", out var d) ? d : null;
                    return pick == null ? BindableProperty.UnsetValue : Val(pick, targetType);
                }
                default:
                {
                    var t = ResolveTypeName(name, el);
                    var ext = Activator.CreateInstance(t);
                    foreach (var kv in named) t.GetProperty(kv.Key).SetValue(ext, Conv(Val(kv.Value, typeof(object)), t.GetProperty(kv.Key).PropertyType, kv.Key, el));
                    // The extension receives a null service provider. Xamarin.Forms passes one
                    // that supplies IProvideValueTarget, IXamlTypeResolver and the root object, so
                    // an extension that asks for a service cannot get one here.
                    if (ext is Xaml.IMarkupExtension me) return me.ProvideValue(null);
                    throw new XamlParseException("Unknown markup extension " + name);
                }
            }
        }

        object FindStatic(string key)
        {
            for (int i = ancestors.Count - 1; i >= 0; i--)
            {
                var a = ancestors[i];
                if (a is ResourceDictionary rd && rd.TryGetValue(key, out var v1)) return v1;
                if (a is Element e && e.TryFindResource(key, out var v2)) return v2;
            }
            var app = Application.Current;
            if (app != null && app.TryFindResource(key, out var v3)) return v3;
            if (Device.Styles.System.TryGetValue(key, out var v4)) return v4;
            throw new XamlParseException("StaticResource not found for key " + key);
        }

        static List<(string name, string value)> SplitArgs(string s)
        {
            var result = new List<(string, string)>();
            if (string.IsNullOrWhiteSpace(s)) return result;
            var parts = new List<string>();
            int depth = 0; bool quote = false; var cur = new System.Text.StringBuilder();
            foreach (var ch in s)
            {
                if (ch == '\'' && depth == 0) { quote = !quote; cur.Append(ch); continue; }
                if (!quote) { if (ch == '{') depth++; else if (ch == '}') depth--; else if (ch == ',' && depth == 0) { parts.Add(cur.ToString()); cur.Clear(); continue; } }
                cur.Append(ch);
            }
            parts.Add(cur.ToString());
            foreach (var p in parts.Select(x => x.Trim()).Where(x => x.Length > 0))
            {
                int eq = -1; depth = 0; quote = false;
                for (int i = 0; i < p.Length; i++)
                {
                    var ch = p[i];
                    if (ch == '\'') quote = !quote;
                    else if (!quote && ch == '{') depth++;
                    else if (!quote && ch == '}') depth--;
                    else if (!quote && depth == 0 && ch == '=') { eq = i; break; }
                }
                string Unquote(string v)
                {
                    v = v.Trim();
                    if (!(v.Length >= 2 && v[0] == '\'' && v[v.Length - 1] == '\'')) return v;
                    v = v.Substring(1, v.Length - 2);
                    return v.StartsWith("{") && !v.StartsWith("{}") ? "{}" + v : v;
                }
                if (eq < 0) result.Add((null, Unquote(p)));
                else result.Add((p.Substring(0, eq).Trim(), Unquote(p.Substring(eq + 1))));
            }
            return result;
        }
    }
}
