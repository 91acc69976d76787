// Stands in for Xamarin.Forms (headless): Element, VisualElement, View, name scopes, resources and styles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Internals { public interface INameScopeProvider { } } // the app imports the namespace only

namespace Xamarin.Forms
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
        void UnregisterName(string name);
    }

    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);
        readonly Dictionary<string, object> names = new Dictionary<string, object>();
        public object FindByName(string name) => names.TryGetValue(name, out var o) ? o : null;
        public void RegisterName(string name, object scopedElement)
        {
            if (names.ContainsKey(name)) throw new ArgumentException("An element with the name \"" + name + "\" already exists in this NameScope");
            names[name] = scopedElement;
            if (scopedElement is Element e && e.StyleId == null) e.StyleId = name;
        }
        public void UnregisterName(string name) => names.Remove(name);
        public IEnumerable<KeyValuePair<string, object>> Names => names;
        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);
        public static void SetNameScope(BindableObject bindable, INameScope value) => bindable.SetValue(NameScopeProperty, value);
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => (T)element.FindByName(name);
    }

    public class Element : BindableObject
    {
        static readonly List<WeakReference<Element>> withDynamic = new List<WeakReference<Element>>();
        Element parent;
        string styleId;
        bool trackedDynamic;

        public static readonly BindableProperty ClassIdProperty = BindableProperty.Create("ClassId", typeof(string), typeof(Element), null);

        public Guid Id { get; } = Guid.NewGuid();
        public string ClassId { get => (string)GetValue(ClassIdProperty); set => SetValue(ClassIdProperty, value); }
        public string StyleId { get => styleId; set { styleId = value; OnPropertyChanged(); } }

        public Element Parent
        {
            get => parent;
            set
            {
                if (ReferenceEquals(parent, value)) return;
                parent = value;
                if (value != null) SetInheritedContext(value.BindingContext);
                OnParentSet();
                OnPropertyChanged();
            }
        }

        protected virtual void OnParentSet()
        {
            if (parent == null) return;
            ApplyImplicitStyle(); RefreshDynamic();
            foreach (var d in Descendants()) { d.ApplyImplicitStyle(); d.RefreshDynamic(); }
        }

        // The children the headless screen walks (content, layout children, pages, cells, toolbar items...).
        public virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

        public IEnumerable<Element> Descendants()
        {
            foreach (var c in LogicalChildren.ToList())
            {
                if (c == null) continue;
                yield return c;
                foreach (var d in c.Descendants()) yield return d;
            }
        }

        protected internal void AddLogical(Element child)
        {
            if (child == null) return;
            child.Parent = this;
        }

        protected internal void RemoveLogical(Element child)
        {
            if (child == null) return;
            if (ReferenceEquals(child.Parent, this)) child.Parent = null;
        }

        protected override void OnBindingContextChanged()
        {
            foreach (var c in LogicalChildren.ToList()) c?.SetInheritedContext(BindingContext);
            base.OnBindingContextChanged();
        }

        public object FindByName(string name)
        {
            for (Element e = this; e != null; e = e.parent)
            {
                var scope = NameScope.GetNameScope(e);
                if (scope != null) return scope.FindByName(name);
            }
            return null;
        }

        // ---- resources
        internal virtual ResourceDictionary OwnResources => null;

        internal bool TryFindResource(string key, out object value)
        {
            for (Element e = this; e != null; e = e.parent)
            {
                var r = e.OwnResources;
                if (r != null && r.TryGetValue(key, out value)) return true;
                if (e is Application) return Device.Styles.System.TryGetValue(key, out value);
            }
            var app = Application.Current;
            if (app != null && app.OwnResources != null && app.OwnResources.TryGetValue(key, out value)) return true;
            return Device.Styles.System.TryGetValue(key, out value);
        }

        public void SetDynamicResource(BindableProperty property, string key)
        {
            RemoveBinding(property);
            dynamicResources[property] = key;
            if (!trackedDynamic) { trackedDynamic = true; lock (withDynamic) withDynamic.Add(new WeakReference<Element>(this)); }
            ResolveDynamic(property, key);
        }

        public void RemoveDynamicResource(BindableProperty property) => dynamicResources.Remove(property);

        public string GetDynamicResourceKey(BindableProperty property) => dynamicResources.TryGetValue(property, out var k) ? k : null;

        void ResolveDynamic(BindableProperty property, string key)
        {
            if (!TryFindResource(key, out var value)) return;
            if (value is DynamicResourceValue) return;
            SetValueCore(property, value, Origin.Dynamic);
        }

        void RefreshDynamic()
        {
            foreach (var kv in dynamicResources.ToList()) ResolveDynamic(kv.Key, kv.Value);
        }

        internal static void RefreshAllDynamic()
        {
            List<Element> live = new List<Element>();
            lock (withDynamic)
            {
                withDynamic.RemoveAll(w => !w.TryGetTarget(out _));
                foreach (var w in withDynamic) if (w.TryGetTarget(out var e)) live.Add(e);
            }
            foreach (var e in live) e.RefreshDynamic();
        }

        internal virtual void ApplyImplicitStyle() { }

        public IPlatformElementConfiguration<T, Element> On<T>() where T : IConfigPlatform => new PlatformElementConfiguration<T, Element>(this);

        public override string ToString() => GetType().Name + (StyleId != null ? "#" + StyleId : "");
    }

    sealed class DynamicResourceValue { public string Key; }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    public class NavigableElement : Element
    {
        public INavigation Navigation => new NavigationProxy(this);
    }

    public class VisualElement : NavigableElement
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create("IsVisible", typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create("Opacity", typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create("IsEnabled", typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create("BackgroundColor", typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty BackgroundProperty = BindableProperty.Create("Background", typeof(object), typeof(VisualElement), null);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create("HeightRequest", typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create("WidthRequest", typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create("InputTransparent", typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty TranslationXProperty = BindableProperty.Create("TranslationX", typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty TranslationYProperty = BindableProperty.Create("TranslationY", typeof(double), typeof(VisualElement), 0d);
        /// <summary>
        /// Changing Style here only runs the new style's setters, and values from the old style
        /// stay in place. Xamarin.Forms unapplies the old style before it applies the new one.
        /// </summary>
        public static readonly BindableProperty StyleProperty = BindableProperty.Create("Style", typeof(Style), typeof(VisualElement), null,
            propertyChanged: (b, o, n) => ((VisualElement)b).ApplyStyle((Style)n));
        public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create("IsFocused", typeof(bool), typeof(VisualElement), false);

        ResourceDictionary resources;

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public object Background { get => GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
        public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);
        /// <summary>
        /// Width and Height come only from WidthRequest and HeightRequest, or a fixed 360 by 640
        /// when no request is set. In Xamarin.Forms they are set by layout and read -1 until the
        /// element has been laid out.
        /// </summary>
        public double Width => WidthRequest >= 0 ? WidthRequest : 360;
        public double Height => HeightRequest >= 0 ? HeightRequest : 640;

        public ResourceDictionary Resources
        {
            get => resources ?? (resources = new ResourceDictionary());
            set { resources = value; RefreshAllDynamic(); }
        }
        internal override ResourceDictionary OwnResources => resources;

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        public bool Focus()
        {
            if (IsFocused) return true;
            SetValueCore(IsFocusedProperty, true, Origin.Binding);
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        public void Unfocus()
        {
            if (!IsFocused) return;
            SetValueCore(IsFocusedProperty, false, Origin.Binding);
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        void ApplyStyle(Style style)
        {
            if (style == null) return;
            foreach (var s in style.AllSetters()) s.Apply(this);
        }

        Style implicitStyle;
        internal override void ApplyImplicitStyle()
        {
            if (Style != null) return;
            for (var t = GetType(); t != null && t != typeof(VisualElement); t = t.BaseType)
            {
                if (TryFindResource(t.FullName, out var s) && s is Style style && (t == GetType() || style.ApplyToDerivedTypes))
                {
                    if (!ReferenceEquals(style, implicitStyle)) { implicitStyle = style; ApplyStyle(style); }
                    return;
                }
            }
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create("Margin", typeof(Thickness), typeof(View), default(Thickness));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create("HorizontalOptions", typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create("VerticalOptions", typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }

        readonly ObservableCollection<IGestureRecognizer> gestures = new ObservableCollection<IGestureRecognizer>();
        public IList<IGestureRecognizer> GestureRecognizers => gestures;

        public View()
        {
            gestures.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null) foreach (var g in e.NewItems.OfType<Element>()) AddLogical(g);
                if (e.OldItems != null) foreach (var g in e.OldItems.OfType<Element>()) RemoveLogical(g);
            };
        }

        public override IEnumerable<Element> LogicalChildren => gestures.OfType<Element>();
    }

    public class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> inner = new Dictionary<string, object>();
        public ICollection<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();
        /// <summary>
        /// Source only stores the Uri in this stub, and nothing is loaded from it. In
        /// Xamarin.Forms, setting Source fills the dictionary from the XAML resource it names.
        /// </summary>
        public Uri Source { get; set; }
        public event EventHandler ValuesChanged;

        public object this[string key]
        {
            get
            {
                if (TryGetValue(key, out var v)) return v;
                throw new KeyNotFoundException("The resource '" + key + "' is not present in the dictionary.");
            }
            set { inner[key] = value; Changed(); }
        }

        void Changed() { ValuesChanged?.Invoke(this, EventArgs.Empty); Element.RefreshAllDynamic(); }

        public bool TryGetValue(string key, out object value)
        {
            if (inner.TryGetValue(key, out value)) return true;
            foreach (var m in MergedDictionaries.Reverse()) if (m.TryGetValue(key, out value)) return true;
            return false;
        }

        public void Add(string key, object value) { inner.Add(key, value); Changed(); }
        internal ResourceDictionary Seed(string key, object value) { inner.Add(key, value); return this; }
        public void Add(Style style) => Add(style.TargetType.FullName, style);
        public void Add(ResourceDictionary merged) { MergedDictionaries.Add(merged); Changed(); }
        public bool ContainsKey(string key) => inner.ContainsKey(key) || MergedDictionaries.Any(m => m.ContainsKey(key));
        public bool Remove(string key) { var r = inner.Remove(key); Changed(); return r; }
        public void Clear() { inner.Clear(); Changed(); }
        public int Count => inner.Count;
        public ICollection<string> Keys => inner.Keys;
        public ICollection<object> Values => inner.Values;
        public bool IsReadOnly => false;
        public void Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
        public bool Contains(KeyValuePair<string, object> item) => ((IDictionary<string, object>)inner).Contains(item);
        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((IDictionary<string, object>)inner).CopyTo(array, arrayIndex);
        public bool Remove(KeyValuePair<string, object> item) => Remove(item.Key);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => inner.GetEnumerator();
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; }
        public Style BasedOn { get; set; }
        /// <summary>
        /// BaseResourceKey, CanCascade and Class are stored but never read by this stub. In
        /// Xamarin.Forms, BaseResourceKey bases the style on a style found as a dynamic resource
        /// under that key, and Class makes the style a style class chosen through StyleClass.
        /// </summary>
        public string BaseResourceKey { get; set; }
        public bool ApplyToDerivedTypes { get; set; }
        public bool CanCascade { get; set; }
        public string Class { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        internal IEnumerable<Setter> AllSetters() => (BasedOn?.AllSetters() ?? Enumerable.Empty<Setter>()).Concat(Setters);
    }

    [ContentProperty("Value")]
    public class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
        /// <summary>
        /// TargetName is stored but never read by Apply, so the setter always targets the element
        /// it is applied to. In Xamarin.Forms, visual state setters use TargetName to reach a named
        /// element in the name scope.
        /// </summary>
        public string TargetName { get; set; }
        internal void Apply(BindableObject target)
        {
            if (Property == null) return;
            if (target.IsSet(Property) && !target.styled.Contains(Property)) return;
            if (Value is DynamicResourceValue d && target is Element e) { e.SetDynamicResource(Property, d.Key); return; }
            if (Value is BindingBase b) { target.SetBinding(Property, b); return; }
            target.SetValueCore(Property, Value, BindableObject.Origin.Style);
            target.styled.Add(Property);
        }
    }

    public abstract class TriggerAction
    {
        protected internal abstract void Invoke(object sender);
    }

    public abstract class TriggerAction<T> : TriggerAction where T : BindableObject
    {
        protected internal sealed override void Invoke(object sender) => Invoke((T)sender);
        protected abstract void Invoke(T sender);
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) { Implementor = implementorType; }
        public Type Implementor { get; }
    }
}
